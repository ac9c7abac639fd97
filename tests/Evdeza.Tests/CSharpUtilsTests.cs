using System;
using System.IO;
using System.Linq;
using System.Text;
using CSharpUtils.FileUtils;
using CSharpUtils.HTTPClientUtils.HTTPClient;
using CSharpUtils.JsonUtils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evdeza.Tests
{
    public class HttpClientWrapperTests : IDisposable
    {
        private readonly LoopbackHttpServer server = new LoopbackHttpServer();
        private readonly HttpClientWrapper client = new HttpClientWrapper();

        public HttpClientWrapperTests()
        {
            client.InitSession(ClientType.DIRECT);
            client.AddHeader("x-session", "s1");
        }

        public void Dispose() => server.Dispose();

        [Fact]
        public void GetReturnsTheAnswerWithItsHeaders()
        {
            server.BodyToAnswer = "{\"gateway\":\"gw1\"}";
            int status = 0; string response = "";

            client.SendRequestForGet(server.BaseUrl + "api/v2/session_config", ref status, ref response);

            Assert.Equal(200, status);
            Assert.Equal("{\"gateway\":\"gw1\"}", response);
            var request = server.NextRequest();
            Assert.Equal("GET", request.Method);
            Assert.Equal("s1", request.Headers["x-session"]);
        }

        [Fact]
        public void JsonIsPostedAsJson()
        {
            int status = 0; string response = "";

            client.SendRequestForPost(server.BaseUrl + "send_feedback", "{\"rating\":5}", ref status, ref response, POST_TYPE.JSON);

            Assert.Equal(200, status);
            var request = server.NextRequest();
            Assert.Equal("POST", request.Method);
            Assert.StartsWith("application/json", request.ContentType);
            Assert.Equal("{\"rating\":5}", Encoding.UTF8.GetString(request.Body));
        }

        [Fact]
        public void AFileUploadSendsTheFileBytesWithTheTypeOfItsExtension()
        {
            string file = Path.GetTempFileName() + ".txt";
            byte[] content = Encoding.UTF8.GetBytes("line one\nline two\n");
            File.WriteAllBytes(file, content);
            int status = 0; string response = "";

            client.SendRequestForPost(server.BaseUrl + "upload", file, ref status, ref response, POST_TYPE.FILE_UPLOAD);

            var request = server.NextRequest();
            Assert.Equal(content, request.Body);
            Assert.Equal("text/plain", request.ContentType);
            File.Delete(file);
        }

        [Fact]
        public void ANon200AnswerIsReturnedOnceWithoutRetry()
        {
            server.StatusToAnswer = 404;
            server.BodyToAnswer = "no such session";
            int status = 0; string response = "";

            client.SendRequestForPut(server.BaseUrl + "session_notes", "notes", ref status, ref response, POST_TYPE.PLAINTEXT);

            Assert.Equal(404, status);
            Assert.Equal("no such session", response);
            Assert.NotNull(server.NextRequest());
            Assert.Null(server.NextRequest(500));
        }

        [Fact]
        public void ADownloadWithoutANameIsSavedUnderTheLastSegmentOfItsPath()
        {
            string folder = Path.Combine(Path.GetTempPath(), "downloads-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            server.BodyToAnswer = "installer bytes";
            int status = 0;

            client.DownloadFile(server.BaseUrl + "agent/Setup.exe?version=2", ref status, IntPtr.Zero, folder);

            Assert.Equal(200, status);
            Assert.Equal(new[] { "Setup.exe" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            Assert.Equal("installer bytes", File.ReadAllText(Path.Combine(folder, "Setup.exe")));
            Directory.Delete(folder, true);
        }
    }

    public class JsonUtilsTests
    {
        [Fact]
        public void ReadsFallBackToTheirDefaultWhenTheKeyIsMissingOrOfAnotherType()
        {
            JObject data = JObject.Parse("{\"name\":\"agent\",\"port\":443,\"secure\":true,\"details\":{\"os\":\"win\"},\"count\":\"many\"}");

            Assert.Equal("agent", JsonUtils.ReadJsonStringValue(data, "name", "none"));
            Assert.Equal("none", JsonUtils.ReadJsonStringValue(data, "missing", "none"));
            Assert.Equal(443, JsonUtils.ReadJsonIntValue(data, "port", -1));
            Assert.Equal(-1, JsonUtils.ReadJsonIntValue(data, "count", -1));
            Assert.True(JsonUtils.ReadJsonBoolValue(data, "secure", false));
            Assert.Equal("win", JsonUtils.ReadJsonObjectValue(data, "details", null)["os"].ToString());
            Assert.Null(JsonUtils.ReadJsonObjectValue(data, "name", null));
        }
    }

    public class FileHandlerTests
    {
        [Fact]
        public void DeleteOlderFilesKeepsTheNewestOfThePattern()
        {
            string folder = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            for (int i = 0; i < 5; i++)
            {
                string log = Path.Combine(folder, "QuaneVik_" + i + ".log");
                File.WriteAllText(log, "log " + i);
                File.SetCreationTime(log, DateTime.Now.AddHours(i - 10));
            }
            File.WriteAllText(Path.Combine(folder, "other.txt"), "kept");

            FileHandler.DeleteOlderFiles(folder, 2, "QuaneVik_*");

            var left = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal);
            Assert.Equal(new[] { "QuaneVik_3.log", "QuaneVik_4.log", "other.txt" }.OrderBy(n => n, StringComparer.Ordinal), left);
            Directory.Delete(folder, true);
        }
    }
}
