using System;
using System.IO;
using System.Text;
using PelveTix;
using Xunit;

namespace Evdeza.Tests
{
    public class PelveTixTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "pelvetix-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly LoopbackHttpServer server = new LoopbackHttpServer();

        public PelveTixTests() => Directory.CreateDirectory(folder);

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        // Set up as ErrorMonitorApp.InitReportProcess does, with the URL pointed at the loopback endpoint.
        private ReportHandler NewReport(string module)
        {
            var report = new ReportHandler { AppDataPath = folder, Module = module, AuthToken = "Evdeza-enczapikey token-1" };
            report.ReportToolLogPath = folder + ReportHandler.reportlog;
            report.Log.SetFileName(report.ReportToolLogPath, true);
            report.URL = server.BaseUrl + "external/logupload?appid=YOUR_APP_ID_COM&logtype=assistagent&service=assist&file-name=";
            return report;
        }

        [Fact]
        public void ReportIsUploadedWithItsHeadersAndTheTempCopyIsRemoved()
        {
            byte[] content = Encoding.UTF8.GetBytes("{\"errors\":[\"crash in module\"]}");
            File.WriteAllBytes(folder + "Native_Tool_Report.json", content);
            ReportHandler report = NewReport("Native_Tool");

            Assert.True(report.parseReport(ref report));

            var request = server.NextRequest();
            Assert.Equal("POST", request.Method);
            Assert.Equal("/external/logupload", request.Path);
            Assert.EndsWith("file-name=Native_Tool_ReportTemp.json", request.Query);
            Assert.Equal(content, request.Body);
            Assert.Equal("application/json", request.ContentType);
            Assert.Equal("Evdeza-enczapikey token-1", request.Headers["authorization"]);
            Assert.Equal("1", request.Headers["x-streammode"]);
            Assert.Equal("AssistAgentLogsDep", request.Headers["x-service"]);
            Assert.Equal("authorization", request.Headers["x-filter-headers"]);
            Assert.Equal("UTF-8", request.Headers["charset"]);
            Assert.StartsWith("Native_Tool", request.Headers["upload-id"]);
            Assert.Equal(200, report.Statuscode);
            Assert.False(File.Exists(folder + "Native_Tool_ReportTemp.json"));
            Assert.True(File.Exists(folder + "Native_Tool_Report.json"));
        }

        [Theory]
        [InlineData("Native_Tool", false)] // no report file
        [InlineData("Distributor", true)]  // a module the tool does not report for
        public void NothingIsUploadedWithoutAReportOfAKnownModule(string module, bool writeReport)
        {
            if (writeReport) File.WriteAllText(folder + module + "_Report.json", "{}");
            ReportHandler report = NewReport(module);

            Assert.False(report.parseReport(ref report));
            Assert.Null(server.NextRequest(500));
        }

        [Fact]
        public void AFailedUploadIsReportedAndStillRemovesTheTempCopy()
        {
            File.WriteAllText(folder + "LanroLix_Report.json", "{}");
            server.StatusToAnswer = 403;
            ReportHandler report = NewReport("LanroLix");

            Assert.False(report.parseReport(ref report));
            Assert.Equal(403, report.Statuscode);
            Assert.False(File.Exists(folder + "LanroLix_ReportTemp.json"));
        }
    }
}
