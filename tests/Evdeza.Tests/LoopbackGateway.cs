using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Evdeza.Tests
{
    // A web-socket gateway on 127.0.0.1 over TLS (WebSocketHandler always connects to wss://<gateway>/<path>).
    // It records the text lines it receives (and the body of a plain HTTPS request, which it answers 200), sends text or binary frames, and can drop its connection and come back.
    // Its certificate (embedded loopback-gateway.pfx, CN and IP 127.0.0.1) is trusted in this process only: through Mono's
    // default TLS settings under Mono, through ServicePointManager on .NET Framework.
    public sealed class LoopbackGateway : IDisposable
    {
        private static readonly X509Certificate2 Certificate = LoadCertificate();
        private readonly object tlsSettings;
        private readonly PropertyInfo trustAnchors;
        private readonly object previousAnchors;
        private TcpListener listener;
        private TcpClient connection;
        private Stream stream;

        public int Port { get; }
        public BlockingCollection<string> Received { get; } = new BlockingCollection<string>();
        public BlockingCollection<string> RequestedPaths { get; } = new BlockingCollection<string>();

        public LoopbackGateway()
        {
            var settingsType = Type.GetType("Mono.Security.Interface.MonoTlsSettings, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (settingsType != null)
            {
                tlsSettings = settingsType.GetProperty("DefaultSettings").GetValue(null);
                trustAnchors = settingsType.GetProperty("TrustAnchors");
                previousAnchors = trustAnchors.GetValue(tlsSettings);
                trustAnchors.SetValue(tlsSettings, new X509CertificateCollection { new X509Certificate2(Certificate.RawData) });
            }
            else
                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => cert.GetCertHashString() == Certificate.GetCertHashString();

            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Serve);
        }

        public string Name => "127.0.0.1:" + Port;

        private static X509Certificate2 LoadCertificate()
        {
            var pfx = new MemoryStream();
            typeof(LoopbackGateway).Assembly.GetManifestResourceStream("loopback-gateway.pfx").CopyTo(pfx);
            return new X509Certificate2(pfx.ToArray(), "");
        }

        private async Task Serve()
        {
            TcpListener current = listener;
            while (true)
            {
                try
                {
                    connection = await current.AcceptTcpClientAsync();
                    var ssl = new SslStream(connection.GetStream());
                    await ssl.AuthenticateAsServerAsync(Certificate);
                    if (!Handshake(ssl))
                    {
                        connection.Close();
                        continue;
                    }
                    stream = ssl;
                    while (ReadFrame(ssl, out int opcode, out byte[] payload) && opcode != 8)
                        if (opcode == 1)
                            Received.Add(Encoding.UTF8.GetString(payload));
                }
                catch (Exception) when (current != listener) { return; }
                catch (Exception) { }
            }
        }

        private bool Handshake(Stream ssl)
        {
            var request = new StringBuilder();
            while (!request.ToString().EndsWith("\r\n\r\n"))
                request.Append((char)ssl.ReadByte());
            string[] lines = request.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            RequestedPaths.Add(lines[0].Split(' ')[1]);
            string key = Array.Find(lines, line => line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))?.Substring(18).Trim();
            if (key == null)
            {
                string length = Array.Find(lines, line => line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))?.Substring(15).Trim();
                Received.Add(Encoding.UTF8.GetString(ReadExactly(ssl, int.Parse(length ?? "0"))));
                byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                ssl.Write(ok, 0, ok.Length);
                return false;
            }
            string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            ssl.Write(answer, 0, answer.Length);
            return true;
        }

        // One client frame (always masked; the client sends each message in one frame).
        private static bool ReadFrame(Stream ssl, out int opcode, out byte[] payload)
        {
            opcode = 0;
            payload = null;
            byte[] head = ReadExactly(ssl, 2);
            if (head == null)
                return false;
            opcode = head[0] & 0x0F;
            long length = head[1] & 0x7F;
            if (length >= 126)
            {
                byte[] extended = ReadExactly(ssl, length == 126 ? 2 : 8);
                length = 0;
                foreach (byte b in extended)
                    length = (length << 8) | b;
            }
            byte[] mask = ReadExactly(ssl, 4);
            payload = ReadExactly(ssl, (int)length);
            for (int i = 0; i < payload.Length; i++)
                payload[i] ^= mask[i % 4];
            return true;
        }

        private static byte[] ReadExactly(Stream ssl, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = ssl.Read(buffer, read, count - read)) == 0)
                    return null;
            return buffer;
        }

        public void SendText(string message) => Send(0x81, Encoding.UTF8.GetBytes(message));

        public void SendBinary(byte[] message) => Send(0x82, message);

        private void Send(byte first, byte[] payload)
        {
            var frame = new MemoryStream();
            frame.WriteByte(first);
            if (payload.Length < 126)
                frame.WriteByte((byte)payload.Length);
            else
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            frame.Write(payload, 0, payload.Length);
            stream.Write(frame.ToArray(), 0, (int)frame.Length);
        }

        // The gateway goes away without a close handshake, stays away for DownMs, then listens again on its port.
        public void DropAndComeBack(int DownMs)
        {
            TcpListener old = listener;
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            old.Stop();
            connection?.Close();
            System.Threading.Thread.Sleep(DownMs);
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            TcpListener old = listener;
            listener = null;
            old.Stop();
            connection?.Close();
            if (trustAnchors != null)
                trustAnchors.SetValue(tlsSettings, previousAnchors);
        }
    }
}
