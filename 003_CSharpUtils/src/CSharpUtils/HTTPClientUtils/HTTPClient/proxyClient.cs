/*
 * Builds an HttpClient that sends every request through a WebProxy, with optional credentials. It
 * sets the same User-Agent as the direct client, except that it is tagged Proxy. The constructor
 * creates the proxy, then the handler that uses it, then the client around that handler, and
 * getClient returns the client. Any error during construction is logged and rethrown, so no
 * half-built client is handed out.
 */
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using CSharpUtils.Utils;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using CSharpUtils.Logger;

namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    class proxyClient:IClient

    {
        private HttpClient _httpClient;
        /// <summary>
        /// Holds the proxy settings. It is kept alongside the client because the client was built
        /// on it and sends every request through it.
        /// </summary>
        private HttpClientHandler httpClientHandler;
        /// <summary>
        /// Shared by all instances and replaced only when a User-Agent string is built
        /// successfully, so the placeholder is sent otherwise.
        /// </summary>
        static string userAgentStr = "Default user agent";
        /// <summary>
        /// Uses the assembly file's creation time as a dd-MM-yyyy build date, falling back to the
        /// entry assembly when this assembly has no file location. Returns an empty string on
        /// error.
        /// </summary>
        private static string GetBuildDate()
        {
            try
            {
                DateTime buildDate;
                if (!string.IsNullOrEmpty(Assembly.GetExecutingAssembly().Location))
                {
                    buildDate = new FileInfo(Assembly.GetExecutingAssembly().Location).CreationTime;
                    return buildDate.ToString("dd-MM-yyyy");
                }
                else
                {
                    buildDate = new FileInfo(Assembly.GetEntryAssembly().Location).CreationTime;
                    return buildDate.ToString("dd-MM-yyyy");
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Error($"{ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                return "";
            }

        }
        public static string buildUserAgentStr()
        {
            try
            {
                // If the PROCESSOR_ARCHITECTURE variable is missing, ToString on null throws, and
                // the empty string comes back.
                return $"{(Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName)).Replace(".exe", "")}/{Assembly.GetExecutingAssembly().GetName().Version.ToString()} ({RuntimeInformation.OSDescription}; {Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToString()}) Proxy | {GetBuildDate()}";
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Error($"{ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                return "";
            }
        }

        public proxyClient(string hostName, int port, string uName, string pwd)
        {
            try
            {
                WebProxy webProxy;
                // A port of 0 means none was given, so only the host string is passed and WebProxy
                // takes it as the whole proxy address.
                if (port != 0)
                {
                    webProxy = new WebProxy(hostName, port);
                }
                else
                {
                    webProxy = new WebProxy(hostName);
                }

                // Credentials are attached only when both user name and password are non-empty.
                // With just one of them the proxy is used without authentication.
                if (!string.IsNullOrEmpty(uName) && !string.IsNullOrEmpty(pwd))
                {
                    webProxy.Credentials = new NetworkCredential(userName: uName, password: pwd);
                }
                // UseProxy must be true for the handler to send requests through Proxy.
                this.httpClientHandler = new HttpClientHandler()
                {
                    UseProxy = true,
                    Proxy = webProxy
                };
                this._httpClient = new HttpClient(this.httpClientHandler);
                if (!string.IsNullOrEmpty(buildUserAgentStr()))
                {
                    userAgentStr = buildUserAgentStr();
                }
                // ConnectionClose sends "Connection: close", so a new connection to the proxy is
                // opened for each request.
                this._httpClient.DefaultRequestHeaders.ConnectionClose = true;
                this._httpClient.DefaultRequestHeaders.Add("User-Agent", userAgentStr);
            }
            catch(Exception ex)
            {
                Logger.Logger.Instance?.Error($"{ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                throw ex;
            }
        }

        public HttpClient getClient()
        {
            return this._httpClient;
        }

    }
}
