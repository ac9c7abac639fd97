using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Evdeza.Tests
{
    // An HTTP endpoint on 127.0.0.1 that records each request and answers with StatusToAnswer.
    public sealed class LoopbackHttpServer : IDisposable
    {
        public sealed class Request
        {
            public string Method, Path, Query, ContentType;
            public NameValueCollection Headers;
            public byte[] Body;
        }

        private readonly HttpListener listener = new HttpListener();
        public BlockingCollection<Request> Requests { get; } = new BlockingCollection<Request>();
        public int StatusToAnswer { get; set; } = 200;
        public string BodyToAnswer { get; set; } = "ok";
        public string BaseUrl { get; }

        public LoopbackHttpServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                Requests.Add(new Request
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.Url.Query,
                    ContentType = context.Request.ContentType,
                    Headers = context.Request.Headers,
                    Body = body.ToArray(),
                });
                byte[] answer = Encoding.UTF8.GetBytes(BodyToAnswer);
                context.Response.StatusCode = StatusToAnswer;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public Request NextRequest(int timeoutMs = 15000)
        {
            Requests.TryTake(out Request request, timeoutMs);
            return request;
        }

        public void Dispose() => listener.Close();
    }
}
