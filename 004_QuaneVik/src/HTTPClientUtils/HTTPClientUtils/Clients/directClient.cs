/*
 * Creates an HttpClient that connects without a proxy and hands it out through the IClient
 * getClient method. The constructor puts two default headers on the client. One is Connection:
 * close. The other is a User-Agent built from the running process name, this assembly's version,
 * the OS description, the processor architecture, the word Direct and the build date. Any failure
 * while building the client is logged and rethrown to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;

using CSharpUtils.HTTPClientUtils.HTTPClient;
using CSharpUtils.Logger;

namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    class directClient : IClient
    {
        private HttpClient _httpClient;
        private static string userAgentStr = "Default user agent";

        /// <summary>
        /// Uses the creation time of this assembly's file as the build date, formatted dd-MM-yyyy.
        /// When this assembly has no file location, it falls back to the entry assembly's file.
        /// Errors are logged and give an empty string.
        /// </summary>
        private static string GetBuildDate()
        {
            try {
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
            catch (Exception e) {
                Logger.Logger.Instance?.Error(e.Message);               
                return "";
            }
           
        }

        /// <summary>
        /// The result has the shape name/version (OS; arch) Direct | date, where name is the main
        /// module's file name with .exe removed. If any piece throws, for example when
        /// PROCESSOR_ARCHITECTURE is unset and ToString is called on null, the error is logged and
        /// an empty string is returned.
        /// </summary>
        public static string buildUserAgentStr() {           
            try {
                return $"{Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName).Replace(".exe", "")}/{Assembly.GetExecutingAssembly().GetName().Version.ToString()} ({RuntimeInformation.OSDescription}; {Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToString()}) Direct | {GetBuildDate()}";
            }
            catch (Exception e) {
                Logger.Logger.Instance?.Error(e.Message);              
                return "";
            }            
        }

        public directClient()
        {
            try
            {               
                _httpClient = new HttpClient();

                // userAgentStr is static, so all instances share it. An empty build result leaves
                // the default or the last built value in place.
                if (!string.IsNullOrEmpty(buildUserAgentStr()))
                {
                    userAgentStr = buildUserAgentStr();
                }

                // ConnectionClose sends Connection: close, asking the server to close the
                // connection after each response instead of keeping it alive for reuse.
                _httpClient.DefaultRequestHeaders.ConnectionClose = true;
                _httpClient.DefaultRequestHeaders.Add("User-Agent", userAgentStr);
            }
            catch (Exception e)
            {
                Logger.Logger.Instance?.Error(e.Message);                
                throw e;
            }
        }

        public HttpClient getClient()
        {
            return _httpClient;
        }
    }
}
