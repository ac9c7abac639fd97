/*
 * Works out from the system proxy configuration whether connections to a given web server go
 * direct or through a proxy, and records the answer as an immutable ProxySettings value.
 * DetectProxy stores the server name and asks the system proxy for the route to https on that
 * host. It then sets ProxySettings either to direct or to the proxy host, port and any
 * credentials. GetSystemProxyAsync reruns the detection on the thread pool for the stored server
 * name and returns the new value.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using CSharpUtils.Logger;

namespace CSharpUtils.WebSocketUtils.ProxyDetector
{
    /// <summary>
    /// WebSocketHandler applies Username and Password only when IsProxyProtected is true and the
    /// connection is not direct.
    /// </summary>
    public readonly struct ProxySettings
    {
        public string Host { get; }
        public int PortNumber { get; }
        public bool IsDirectConnection { get; }
        public string Username { get; }
        public string Password { get; }
        public bool IsProxyProtected { get; }

        /// <summary>
        /// Direct settings carry an empty host and the default port 443; the constructor logs each
        /// time a value is built.
        /// </summary>
        public ProxySettings(bool isDirectConnection,
                             string host = "",
                             int portNumber = 443,
                             string username = "",
                             string password = "",
                             bool isProxyProtected = false)
        {
            IsDirectConnection = isDirectConnection;
            Host = host;
            PortNumber = portNumber;
            Username = username;
            Password = password;
            IsProxyProtected = isProxyProtected;

            if (IsDirectConnection) Logger.Logger.Instance?.Info("Direct connection detected");
            else Logger.Logger.Instance?.Info("Proxy connection detected");
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (ProxySettings)obj;
            // Equality covers all six fields, and the string fields compare ordinally through
            // String.Equals.
            return Host.Equals(other.Host) &&
                   PortNumber == other.PortNumber &&
                   IsDirectConnection == other.IsDirectConnection &&
                   IsProxyProtected == other.IsProxyProtected &&
                   Username.Equals(other.Username) &&
                   Password.Equals(other.Password);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same six fields as Equals, so equal values hash alike; unchecked
                // lets the multiply-and-add wrap on overflow instead of throwing.
                int hash = 17;
                hash = hash * 23 + Host.GetHashCode();
                hash = hash * 23 + PortNumber.GetHashCode();
                hash = hash * 23 + IsDirectConnection.GetHashCode();
                hash = hash * 23 + Username.GetHashCode();
                hash = hash * 23 + Password.GetHashCode();
                hash = hash * 23 + IsProxyProtected.GetHashCode();
                return hash;
            }
        }
    }

    public class ProxyDetector
    {
        public ProxySettings ProxySettings { get; private set; }
        private string WebServer { get; set; }

        public void DetectProxy(string WebServer)
        {
            try
            {
                this.WebServer = WebServer;
                IWebProxy Proxy = WebRequest.GetSystemWebProxy();

                if (Proxy != null)
                {
                    // When the server is bypassed, GetProxy returns the server's own URI, so a
                    // host equal to WebServer below means a direct connection.
                    Uri ProxyUri = Proxy.GetProxy(new Uri("https://" + WebServer));

                    if (ProxyUri != null)
                    {
                        if (ProxyUri.Host.Equals(WebServer, StringComparison.OrdinalIgnoreCase))
                        {
                            ProxySettings = new ProxySettings(true);
                        }
                        else
                        {
                            string ProxyHost = ProxyUri.Host;
                            int ProxyPort = ProxyUri.Port;
                            // Credentials count only when the proxy holds a NetworkCredential with
                            // both a user name and a password; otherwise an unauthenticated proxy
                            // is recorded.
                            string Username = (Proxy.Credentials as NetworkCredential)?.UserName;
                            string Password = (Proxy.Credentials as NetworkCredential)?.Password;
                            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                            {
                                ProxySettings = new ProxySettings(false, ProxyHost, ProxyPort);
                            }
                            else
                            {
                                ProxySettings = new ProxySettings(false, ProxyHost, ProxyPort, Username, Password, true);
                            }
                        }
                    }
                    else
                    {
                        // Proxy not in use
                        ProxySettings = new ProxySettings(true);
                    }
                }
                // Proxy configuration not found
                else
                {
                    ProxySettings = new ProxySettings(true);
                }
            }
            catch (Exception Ex)
            {
                // On an exception, ProxySettings keeps its previous value.
                Logger.Logger.Instance?.Fatal($"Fatal Error: {Ex.StackTrace}\nErrorMessage: {Ex.Message}");
            }
        }

        /// <summary>
        /// Detects the system proxy again for the web server of the last detection.
        /// </summary>
        public async Task<ProxySettings> GetSystemProxyAsync()
        {
            // Before any DetectProxy call WebServer is null, so the URI cannot be built; the error
            // is logged and the default ProxySettings is returned.
            await Task.Run(() => DetectProxy(WebServer));
            return ProxySettings;
        }
    }
}
