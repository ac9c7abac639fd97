/*
 * Builds an HttpClient with no proxy, identified by a User-Agent. The User-Agent names the running
 * executable, the assembly version, the operating system, the processor architecture, the word
 * Direct and the creation date of the assembly file. The constructor does all the setup and
 * getClient hands out the client. Constructor errors are logged and rethrown, so whoever creates
 * this client sees the failure.
 */
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using CSharpUtils.Utils;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using CSharpUtils.Logger;

namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    class directClient : IClient
    {
        private HttpClient _httpClient;
        /// <summary>
        /// Shared by all instances and overwritten only when buildUserAgentStr succeeds, so the
        /// placeholder text is sent if the string cannot be built.
        /// </summary>
        static string userAgentStr = "Default user agent";
        /// <summary>
        /// Uses the creation time of the assembly file as a build date in dd-MM-yyyy form. It falls
        /// back to the entry assembly when this assembly has no file location, and returns an empty
        /// string on any error.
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
                // The executable name loses its ".exe" suffix. If the PROCESSOR_ARCHITECTURE
                // variable is missing, ToString on null throws, and the empty string comes back
                // instead.
                return $"{(Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName)).Replace(".exe", "")}/{Assembly.GetExecutingAssembly().GetName().Version.ToString()} ({RuntimeInformation.OSDescription}; {Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToString()}) Direct | {GetBuildDate()}";
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Error($"{ex.Message}",CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                return "";
            }
        }

        public directClient()
        {
            try
            {
                this._httpClient = new HttpClient();
                // Builds the string twice, once to test it and once to store it; an empty result
                // keeps whatever value the shared field already holds.
                if (!string.IsNullOrEmpty(buildUserAgentStr()))
                {
                    userAgentStr = buildUserAgentStr();
                }
                // ConnectionClose sends "Connection: close", so each request uses a new connection
                // instead of keeping one open.
                this._httpClient.DefaultRequestHeaders.ConnectionClose = true;
                this._httpClient.DefaultRequestHeaders.Add("User-Agent", userAgentStr);
            }
            catch (Exception ex)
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
