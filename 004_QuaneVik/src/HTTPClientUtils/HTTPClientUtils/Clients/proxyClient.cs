/*
 * Creates an HttpClient whose requests go through a configured web proxy and hands it out through
 * the IClient getClient method. The constructor builds a WebProxy from a host, an optional port
 * and optional credentials, then wraps it in an HttpClientHandler with UseProxy on. The handler is
 * kept as a field beside the client built on it. The client then gets Connection: close and a
 * User-Agent laid out like the direct client's but tagged Proxy. Any failure while building is
 * logged and rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;

using CSharpUtils.HTTPClientUtils.HTTPClient;
using CSharpUtils.Logger;

namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    class proxyClient : IClient
    {
        private HttpClient _httpClient;
        private HttpClientHandler httpClientHandler;
        /// <summary>
        /// Static to this class, so it is separate from the direct client's value but shared by
        /// every proxy client instance.
        /// </summary>
        private static string userAgentStr = "Default user agent";

        private static string GetBuildDate()
        {
            try
            {
                DateTime dt;
                if (!string.IsNullOrEmpty(Assembly.GetExecutingAssembly().Location))
                {
                    dt = new FileInfo(Assembly.GetExecutingAssembly().Location).CreationTime;
                    return dt.ToString("dd-MM-yyyy");
                }
                else
                {
                    dt = new FileInfo(Assembly.GetEntryAssembly().Location).CreationTime;
                    return dt.ToString("dd-MM-yyyy");
                }
            }
            catch (Exception e)
            {
                Logger.Logger.Instance?.Error(e.Message);
                return "";
            }

        }

        /// <summary>
        /// Same layout as the direct client's User-Agent, with Proxy in place of Direct. An
        /// exception anywhere, such as calling ToString on an unset PROCESSOR_ARCHITECTURE, is
        /// logged and yields an empty string.
        /// </summary>
        public static string buildUserAgentStr()
        {
            try
            {
                return $"{Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName).Replace(".exe", "")}/{Assembly.GetExecutingAssembly().GetName().Version.ToString()} ({RuntimeInformation.OSDescription}; {Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToString()}) Proxy | {GetBuildDate()}";
            }
            catch (Exception e)
            {
                Logger.Logger.Instance?.Error(e.Message);
                return "";
            }
        }

        public proxyClient(string hostName, int port, string uName, string pwd)
        {
            try
            {
                // build web proxy object with conditional information
                WebProxy proxy;
                // A port of 0 stands for no port given, so the host string alone becomes the proxy
                // address. Otherwise host and port are combined into the address.
                if (port != 0)
                {
                    proxy = new WebProxy(hostName, port);
                }
                else
                {
                    proxy = new WebProxy(hostName);
                }

                // check and add credentials, if required
                if (!string.IsNullOrEmpty(uName) && !string.IsNullOrEmpty(pwd))
                {
                    // Credentials are attached only when both user name and password are
                    // non-empty; if either is missing, no credentials are set on the proxy.
                    proxy.Credentials = new NetworkCredential(uName, pwd);
                }

                httpClientHandler = new HttpClientHandler()
                {
                    UseProxy = true,
                    Proxy = proxy
                };

                _httpClient = new HttpClient(httpClientHandler);

                // An empty build result keeps the previous static value, which at first is the
                // default string.
                if (!string.IsNullOrEmpty(buildUserAgentStr()))
                {
                    userAgentStr = buildUserAgentStr();
                }

                _httpClient.DefaultRequestHeaders.ConnectionClose = true;
                _httpClient.DefaultRequestHeaders.Add("User-Agent", userAgentStr);
            }
            catch (Exception e)
            {
                Logger.Logger.Instance?.Error(e.Message);
                throw e;
            }
        }

        public HttpClient getClient() { return _httpClient; }
    }
}
