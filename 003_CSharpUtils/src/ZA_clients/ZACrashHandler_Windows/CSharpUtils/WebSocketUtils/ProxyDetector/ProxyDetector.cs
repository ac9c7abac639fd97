using System;
using System.Net;
using CSharpUtils.Logger;

namespace CSharpUtils.WebSocketUtils.ProxyDetector
{
    public class ProxyDetector
    {
        #region Public Properties

        public ProxySettings ProxySettings { get; private set; }

        #endregion

        /// <summary>
        /// Detect proxy for web client
        /// </summary>
        public void DetectProxy(string WebServer)
        {
            try
            {
                IWebProxy proxy = WebRequest.GetSystemWebProxy();
                if (proxy == null)
                {
                    ProxySettings = new ProxySettings(true);
                    return;
                }
                // WebServer is joined to a scheme, so it must be a bare host name. When the server
                // is bypassed, GetProxy returns the destination URI itself, which the host
                // comparison below detects.
                Uri globalProxyUri = proxy.GetProxy(new Uri("https://" + WebServer));
                if (globalProxyUri == null)
                {
                    ProxySettings = new ProxySettings(true);
                    return;
                }

                // Example: with WebServer "example.com", a bypass returns host example.com and
                // gives a direct connection, while a proxy at proxy.local:8080 gives Host
                // "proxy.local" and Port 8080.
                if (!globalProxyUri.Host.Equals(WebServer, StringComparison.OrdinalIgnoreCase))
                {
                    string Host = globalProxyUri.Host;
                    int Port = globalProxyUri.Port;
                    // Credentials of any other ICredentials type make the cast yield null, which
                    // is handled the same as having no user name.
                    NetworkCredential NWcreds = proxy.Credentials as NetworkCredential;
                    string Username = NWcreds?.UserName;
                    string Password = NWcreds?.Password;
                    if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                    {
                        // An unauthenticated proxy stores empty strings rather than nulls and
                        // marks itself as not protected.
                        ProxySettings = new ProxySettings(false, Host, Port, string.Empty, string.Empty, false);
                    }
                    else
                    {
                        ProxySettings = new ProxySettings(false, Host, Port, Username, Password, true);
                    }
                }
                else
                {
                    ProxySettings = new ProxySettings(true);
                }
            }
            catch (Exception Ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message);
            }
        }
    }
}
