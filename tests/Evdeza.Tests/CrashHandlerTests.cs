using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using Xunit;
using CrashHandlerUtil = CSharpUtils.CrashHandlerUtil.CrashHandlerUtil;

namespace Evdeza.Tests
{
    public class CrashHandlerTests
    {
        [Fact]
        public void TheAppIsMonitoredAndItsExceptionReportIsPostedByTheCrashHandler()
        {
            string key = Guid.NewGuid().ToString("N");
            string log = Path.Combine(Path.GetTempPath(), "crashhandler-" + key + ".log");
            CSharpUtils.Logger.Logger.Instance.InitializeLogger(log);
            using (var server = new LoopbackHttpServer())
            {
                // The crash handler's side, as its Program.Main starts it.
                var proxy = new ProxyDetector();
                proxy.DetectProxy("127.0.0.1");
                new CrashHandler.CrashHandler(key, proxy);

                // The app's side, as App.OnStartup drives it.
                Assert.True(CrashHandlerUtil.CreateInstance(key, "127.0.0.1", "-k " + key));
                CrashHandlerUtil.Instance.ConnectToPipe();
                CrashHandlerUtil.Instance.InitiateAppMonitoring(true, false, 10);
                Assert.True(SpinWait.SpinUntil(() => ReadShared(log).Contains("Started monitoring ack recieved"), 15000));

                string report = "{\"exception\":\"NullReferenceException\",\"module\":\"QuaneVik\"}";
                CrashHandlerUtil.Instance.RequestReportException(server.BaseUrl + "api/crash", report);
                var request = server.NextRequest();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/api/crash", request.Path);
                Assert.StartsWith("application/json", request.ContentType);
                Assert.Equal(report, Encoding.UTF8.GetString(request.Body));

                // A report longer than one read of the pipe, and a report sent right after it.
                string longReport = "{\"stack\":\"" + new string('x', 3000) + "\"}";
                CrashHandlerUtil.Instance.RequestReportException(server.BaseUrl + "api/crash", longReport);
                CrashHandlerUtil.Instance.RequestReportException(server.BaseUrl + "api/crash", report);
                var posted = new[] { server.NextRequest(), server.NextRequest() }.Select(next => next == null ? null : Encoding.UTF8.GetString(next.Body));
                Assert.Equal(new[] { longReport, report }.OrderBy(body => body), posted.OrderBy(body => body));

                CrashHandlerUtil.Instance.NotifyProperEnd();
                CrashHandlerUtil.Instance.ClosePipe();
            }
            CSharpUtils.Logger.Logger.Instance.DestroyLogger();
        }

        [Fact]
        public async Task WithoutACrashHandlerTheAppStopsWaitingForItsPipe()
        {
            Assert.True(CrashHandlerUtil.CreateInstance(Guid.NewGuid().ToString("N"), "127.0.0.1", ""));

            Task connect = Task.Run(() => CrashHandlerUtil.Instance.ConnectToPipe());
            Assert.Same(connect, await Task.WhenAny(connect, Task.Delay(30000)));
        }

        private static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
