using System.IO;
using System.Runtime.Serialization;
using CSharpUtils.FileUtils;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Models.ZBHandlers;
using QuaneVik.Services.HttpClient;
using Xunit;

namespace Evdeza.Tests
{
    // Mono has no WPF and refuses to compile any method whose body names a WPF type,
    // so the ZB data paths (HandleFileZB of the three handlers read Application.Current.Resources) cannot run here; the print permit can.
    public class RemotePrintZBHandlerTests
    {
        [Fact]
        public void APrintPermitRegistersTheDocumentUnderItsFileId()
        {
            var Handler = new RemotePrintZBHandler(null);
            long FileID = 5000000000; // beyond int

            // FT PERMIT PRN <requester> <file id> <size> <name> (tokens 7-9 unread) <print configuration>
            Handler.HandlePermitProtocol($"FT PERMIT PRN 77 {FileID} 2048 Quarterly%20report.xps - - - %7B%22orientation%22%3A2%7D");

            var Details = Handler.PrintFileDictionary[FileID];
            Assert.Equal("Quarterly report.xps", Details.FileName);
            Assert.Equal(2048, Details.TotalSize);
            Assert.Equal("{\"orientation\":2}", Details.PrintConfiguration);
            Assert.Equal(Path.Combine(FileHandler.DownloadsDirectoryPath, FileID + ".xps"), Details.FullWritePath);
        }
    }

    // HttpClientService as MainViewModel makes it: on the session's web server (over HTTPS), with the proxy settings found for it.
    public class HttpClientServiceTests
    {
        [Fact]
        public void AUrlEncodedBodyReachesTheServerAsFormFieldsWithTheirValuesEscaped()
        {
            using (var server = new LoopbackGateway())
            {
                var session = (SessionDetails)FormatterServices.GetUninitializedObject(typeof(SessionDetails));
                session.WebServer = server.Name;
                var service = new HttpClientService(session);
                service.InitHTTPWrapper(new ProxySettings(true));

                service.MakeHttpRequestForNonFileContentType(APIType.InviteCustomer, null, "email=jo doe@example.com&name=Jo", ContentType.URLEncoded, HttpMethodType.Post, out int status, out string _);

                Assert.Equal(200, status);
                server.Received.TryTake(out string body, 15000);
                Assert.Equal("email=jo%20doe%40example.com&name=Jo", body);
            }
        }
    }
}
