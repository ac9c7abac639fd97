/*
 * Exposes an HttpClient to COM callers as a blocking, retrying API for GET, POST, PUT and file
 * downloads. InitSession must run first. It takes an IClient from the client factory and keeps its
 * HttpClient, and until then every request fails with only a stored error message. Each public
 * request method loops over SendRequestTask, waits for its task and passes status and body back
 * through ref parameters. Status 429 and status 500, 503 and 504 are retried after a delay from
 * GetDelayTime. The public methods catch every exception and store its message in
 * HttpReqExceptionMessageString, which getHttpExceptionMsgStr returns.
 */
using System;
using System.Net.Http;
using System.Net;
using CSharpUtils.Utils;
using System.Threading.Tasks;
using System.IO;
using System.Web;
using System.Runtime.InteropServices;
using System.Collections;
using CSharpUtils.Logger;

namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    /// <summary>
    /// COM registration: the fixed Guid becomes the class id. ClassInterfaceType.None stops COM
    /// from generating a class interface, so callers go through HttpClientComInterface, and the
    /// ProgId lets them create the object by name.
    /// </summary>
    [Guid("FDCE65DA-E977-4907-9A2E-B68CEBDFC76C")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("HttpClientComInterface.HttpClientWrapper")]
    public class HttpClientWrapper : HttpClientComInterface
    {
        /// <summary>
        /// Set only by InitSession and null until then. Every request and every AddHeader or
        /// RemoveHeader call uses this one client, so default headers apply to all later requests.
        /// </summary>
        private HttpClient httpClient;
        /// <summary>
        /// The native progress callback wrapped by SetCallback. It stays null when no function
        /// pointer has been given, and DownloadProgress then reports nothing.
        /// </summary>
        private DownloadPercentageHandler downloadPercentage;

        /// <summary>
        /// Signature the native callback must match: it receives the percentage downloaded as a
        /// double, normally from 0 to 100.
        /// </summary>
        public delegate void DownloadPercentageHandler(double percentage);

        public HttpClientWrapper()
        {
            this.HttpReqExceptionMessageString = "Exception unknown";
        }

        /// <summary>
        /// The last error message caught by any method, starting as "Exception unknown". It is
        /// written only in the constructor and in catch blocks, so after a later successful call it
        /// still holds the previous error.
        /// </summary>
        public string HttpReqExceptionMessageString { get; private set; }

        /// <summary>
        /// True once InitSession has stored a client. It stays false when the factory call threw.
        /// </summary>
        public bool isHttpClientInstanceCreated
        {
            get
            {
                if (httpClient != null)
                {
                    return true;
                }
                else
                    return false;
            }
        }
        public bool IsHttpClientInitialized()
        {
            return isHttpClientInstanceCreated;
        }
        public string getHttpExceptionMsgStr()
        {
            return this.HttpReqExceptionMessageString;
        }
        /// <summary>
        /// Attempt limit for GET, POST and PUT. The loop tests it only after an attempt, so the
        /// default of 5 means at most five requests.
        /// </summary>
        int HttpreqMaxRetries = 5;
        /// <summary>
        /// Attempt limit for DownloadFile, counted the same way, so by default at most two
        /// downloads are tried.
        /// </summary>
        int DownloadMaxRetries = 2;
        /// <summary>
        /// Server errors that are retried with a growing delay. Status 429 is retried too, but the
        /// loops test for it separately.
        /// </summary>
        ArrayList retryStatusCodes = new ArrayList { (int)HttpStatusCode.InternalServerError, (int)HttpStatusCode.ServiceUnavailable, (int)HttpStatusCode.GatewayTimeout };

        /// <summary>
        /// One value sets the limit for both requests and downloads. Because the do-while loops
        /// check the limit only after the first attempt, 0 or a negative count still sends exactly
        /// one request.
        /// </summary>
        public void setRetryCount(int retryCount)
        {
            HttpreqMaxRetries = DownloadMaxRetries = retryCount;
        }

        private string CheckvalidHostname(string urladdress)
        {
            string hostnamestr = "";
            try
            {

                if (!string.IsNullOrWhiteSpace(urladdress))
                {
                    if (Uri.CheckHostName(urladdress) != UriHostNameType.Unknown)
                    {
                        hostnamestr = urladdress;
                    }
                    else
                    {
                        Uri uri1 = new Uri(urladdress);
                        hostnamestr = uri1.Host;
                    }

                }

            }
            catch (Exception ex)
            {
                this.HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error($"{ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
            return hostnamestr;
        }
        /// <summary>
        /// The default arguments mean no proxy, because an empty host stays empty after
        /// CheckvalidHostname. Calling this again replaces httpClient, so headers added to the
        /// earlier client do not carry over. If the factory throws, the previous client, or null,
        /// stays in place.
        /// </summary>
        public void InitSession(ClientType clientType, string proxyhostname = "", int proxyport = 0, string proxyusername = "", string proxypassword = "")
        {
            try
            {
                ClientFactory clientFactory = new ClientFactory();
                IClient iClient = clientFactory.CreateClient(clientType, CheckvalidHostname(proxyhostname), proxyport, proxyusername, proxypassword);
                this.httpClient = iClient.getClient();
                Logger.Logger.Instance?.Info("Http client created successfully", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
            catch (Exception ex)
            {
                // When the exception wraps another one, the inner message is stored, because it
                // describes the underlying cause.
                if(ex.InnerException != null)
                {
                    this.HttpReqExceptionMessageString = ex.InnerException.Message;
                }
                else
                    this.HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error($"Exception occured while getting Client from client factory :: Exception Message : {this.HttpReqExceptionMessageString}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
        }

        /// <summary>
        /// Converts an unmanaged function pointer into a callable delegate. The native function
        /// must match DownloadPercentageHandler and stay valid for as long as downloads may report
        /// progress.
        /// </summary>
        private void SetCallback(IntPtr funcPtr)
        {
            this.downloadPercentage = (DownloadPercentageHandler)Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(DownloadPercentageHandler));
        }
        /// <summary>
        /// Copies the response stream to outputPath in 8192-byte chunks and reports progress. After
        /// each chunk, percentage = bytes so far / total size * 100, and the callback runs whenever
        /// the truncated percentage is a multiple of 10. Example: for 81920 bytes the first chunk
        /// gives 10.0 and the tenth gives 100.0, and each of these calls the callback. Chunks below
        /// 10 percent truncate to 0 and also call it, and several chunks in one band can each call
        /// it. totalDownloadSize must be non-null and non-zero, which SendRequestTask checks before
        /// calling.
        /// </summary>
        private async Task DownloadProgress(long? totalDownloadSize, Stream contentStream, string outputPath)
        {
            long totalBytesRead = 0;
            int bytesRead;
            byte[] buffer = new byte[8192];
            bool isMoreToRead = true;
            double percentage = 0;
            Logger.Logger.Instance?.Info($"Total file size : {totalDownloadSize}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());

            try
            {
                // FileShare.None keeps other processes from opening the file until it is complete.
                // The useAsync flag makes the awaited writes truly asynchronous, and
                // FileMode.Create truncates a partial file left by an earlier attempt.
                using (FileStream fileStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    do
                    {
                        bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                        // A zero-byte read marks the end of the stream. The continue jumps to the
                        // loop test, which then exits.
                        if (bytesRead == 0)
                        {
                            isMoreToRead = false;
                            continue;
                        }

                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;
                        percentage = ((double)totalBytesRead / totalDownloadSize.Value) * 100;
                        if ((int)percentage % 10 == 0)
                            if (downloadPercentage != null)
                                downloadPercentage(percentage);
                    } while (isMoreToRead);
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Error($"Exception while download file in DownloadProcess() :: Exception Message : {ex.Message}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                // Rethrown so that SendRequestTask, and through it the caller's retry loop, treats
                // the download as failed. The partly written file stays on disk.
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the extension in System.Web's MIME table, so "report.pdf" maps to
        /// "application/pdf" and unknown extensions map to "application/octet-stream".
        /// </summary>
        private string GetContentType(string filenameWithExtension)
        {
            return MimeMapping.GetMimeMapping(filenameWithExtension);
        }

        /// <summary>
        /// Delay before the next attempt: 1 second for 429, 5 seconds for 500, 503 and 504, and
        /// zero for any other status. The retry loops add the 5-second value to the previous delay
        /// but use the 1-second value on its own.
        /// </summary>
        private TimeSpan GetDelayTime(int statusCode)
        {
            TimeSpan retryAfter = TimeSpan.FromSeconds(0);

            if (statusCode == 429)
            {
                retryAfter = TimeSpan.FromSeconds(1);
            }
            else if (retryStatusCodes.Contains(statusCode))
            {
                retryAfter = TimeSpan.FromSeconds(5);
            }


            return retryAfter;
        }

        /// <summary>
        /// Sends a single request and returns its status code and body text. For POST with
        /// MULTIPART_FORMDATA or FILE_UPLOAD, content is the path of the file to send; otherwise it
        /// is the body text. DownloadFileFullPath is used only by DOWNLOAD. Exceptions are not
        /// handled here but thrown on to the caller, unwrapped to their inner exception where there
        /// is one.
        /// </summary>
        private async Task<HttpResponse> SendRequestTask(string urlAdd, HTTP_METHODS http_method = HTTP_METHODS.HTTP_GET, string content = "", POST_TYPE post_type = POST_TYPE.URL_ENCODED, string DownloadFileFullPath = "")
        {
            HttpResponseMessage reqResponse = new HttpResponseMessage();
            // Status 0 means no response was recorded, and the public callers then keep the values
            // they already held.
            HttpResponse httpResponseObj = new HttpResponse { statusCode = 0, response = "Http request failed - Unknown" };

            try
            {
                // Sets TLS 1.2 on the process-wide ServicePointManager before every request. The
                // setting is global, not tied to this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                switch (http_method)
                {
                    case HTTP_METHODS.HTTP_GET:
                    case HTTP_METHODS.HTTP_PUT:

                        // The content type matters only for PUT, because GET sends no body. Any
                        // post_type other than URL_ENCODED or JSON falls back to text/plain here.
                        string _ContentType = post_type == POST_TYPE.URL_ENCODED ? "application/x-www-form-urlencoded" : post_type == POST_TYPE.JSON ? "application/json" : "text/plain";
                        if (http_method == HTTP_METHODS.HTTP_GET)
                            reqResponse = await httpClient.GetAsync(urlAdd).ConfigureAwait(false);
                        else if (http_method == HTTP_METHODS.HTTP_PUT)
                            reqResponse = await httpClient.PutAsync(urlAdd, new StringContent(content, System.Text.Encoding.UTF8, _ContentType)).ConfigureAwait(false);
                        else reqResponse = await httpClient.GetAsync(urlAdd).ConfigureAwait(false);
                        // Disposes the response once its body has been read. The break sits inside
                        // the using block, so the response is released before the case is left.
                        using (reqResponse)
                        {
                            httpResponseObj.response = await reqResponse.Content.ReadAsStringAsync();
                            httpResponseObj.statusCode = (int)reqResponse.StatusCode;
                            Logger.Logger.Instance?.Debug($"{http_method.ToString()} Request Send : Status Code : {httpResponseObj.statusCode} \n Response : {httpResponseObj.response}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                            GC.Collect();
                            break;
                        }
                    case HTTP_METHODS.HTTP_POST:

                        // Here MULTIPART_FORMDATA gets its own media type. FILE_UPLOAD falls back
                        // to text/plain in this chain but sets its own type below.
                        string postTypeStr = post_type == POST_TYPE.URL_ENCODED ? "application/x-www-form-urlencoded" : post_type == POST_TYPE.JSON ? "application/json" : post_type == POST_TYPE.MULTIPART_FORMDATA ? "multipart/form-data" : "text/plain";

                        // content is a file path. The file is read whole into memory and added as
                        // a single form part named after the file without its extension, with the
                        // full name as the file name, so a path ending in "log.zip" gives part
                        // "log" with file name "log.zip".
                        if (post_type == POST_TYPE.MULTIPART_FORMDATA)
                        {
                            using (MultipartFormDataContent multipartFormData = new MultipartFormDataContent())
                            {
                                using (StreamContent streamContent = new StreamContent(File.OpenRead(content)))
                                {
                                    byte[] byteData = await streamContent.ReadAsByteArrayAsync().ConfigureAwait(false);
                                    using (ByteArrayContent fileContent = new ByteArrayContent(byteData))
                                    {
                                        fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(postTypeStr);
                                        multipartFormData.Add(fileContent, Path.GetFileNameWithoutExtension(content), Path.GetFileName(content));

                                        reqResponse = await httpClient.PostAsync(urlAdd, multipartFormData).ConfigureAwait(false);
                                    }
                                }
                            }
                        }
                        else if (post_type == POST_TYPE.FILE_UPLOAD)
                        {
                            // The file becomes the entire request body, and its Content-Type comes
                            // from the file extension through GetContentType.
                            using (StreamContent streamContent = new StreamContent(File.OpenRead(content)))
                            {
                                byte[] byteData = await streamContent.ReadAsByteArrayAsync().ConfigureAwait(false);
                                using (ByteArrayContent fileContent = new ByteArrayContent(byteData))
                                {
                                    string fileContentType = GetContentType(Path.GetFileName(content));
                                    fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(fileContentType);
                                    reqResponse = await httpClient.PostAsync(urlAdd, fileContent).ConfigureAwait(false);
                                }
                            }
                        }
                        else if ((post_type == POST_TYPE.JSON || post_type == POST_TYPE.PLAINTEXT || post_type == POST_TYPE.URL_ENCODED))
                        {
                            // JSON, plain text and URL-encoded bodies are sent as UTF-8 strings
                            // exactly as given, so for URL_ENCODED the caller must pass text that
                            // is already encoded.
                            reqResponse = await httpClient.PostAsync(urlAdd, new StringContent(content, System.Text.Encoding.UTF8, postTypeStr)).ConfigureAwait(false);
                        }


                        httpResponseObj.response = await reqResponse.Content.ReadAsStringAsync();
                        httpResponseObj.statusCode = (int)reqResponse.StatusCode;
                        Logger.Logger.Instance?.Debug($"{http_method.ToString()} Request Send : Status Code : {httpResponseObj.statusCode} \n Response : {httpResponseObj.response}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                        GC.Collect();
                        break;
                    case HTTP_METHODS.DOWNLOAD:

                        // ResponseHeadersRead returns as soon as the headers arrive, so the body
                        // is streamed to disk instead of being buffered in memory first.
                        using (HttpResponseMessage response = await httpClient.GetAsync(urlAdd, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                        {
                            var contentLength = response.Content.Headers.ContentLength;
                            httpResponseObj.statusCode = (int)response.StatusCode;
                            // Only a 200 response writes a file. Any other status is returned for
                            // the caller's retry check, with the response text left at its failure
                            // default.
                            if (httpResponseObj.statusCode == (int)HttpStatusCode.OK)
                            {
                                using (Stream stream = await response.Content.ReadAsStreamAsync())
                                {
                                    // Progress needs a known, non-zero Content-Length. Without one
                                    // the body is copied straight to the file and the callback is
                                    // not called.
                                    if (contentLength != 0 && contentLength != null)
                                    {
                                        await DownloadProgress(contentLength, stream, DownloadFileFullPath);
                                    }
                                    else
                                    {
                                        using (FileStream fileStream = File.Create(DownloadFileFullPath))
                                        {
                                            await stream.CopyToAsync(fileStream);
                                        }
                                    }
                                }
                                Logger.Logger.Instance?.Debug($"Response : {response.ToString()} \n File Downloaded Successfully | Path : {DownloadFileFullPath}", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                            }
                            break;
                        }
                }
            }
            catch (HttpRequestException he)
            {
                // Throws the inner exception when there is one, so callers see the underlying
                // error rather than the HttpRequestException that wraps it.
                if (he.InnerException != null)
                    throw he.InnerException;
                else
                    throw he;
            }
            catch (Exception e)
            {
                // The same unwrapping applies to every other exception, such as the null reference
                // from a client that was never initialised, or file errors from uploads and
                // downloads.
                if (e.InnerException != null)
                    throw e.InnerException;
                else
                    throw e;
            }
            // Disposes whatever message reqResponse still holds. For GET and PUT it was already
            // disposed in its case, and disposing it again does nothing.
            reqResponse?.Dispose();
            return httpResponseObj;
        }


        /// <summary>
        /// Sends a GET and retries it while the status is 429, 500, 503 or 504, up to
        /// HttpreqMaxRetries attempts. Status and body are written to the ref parameters only when
        /// a response was recorded. Example with the default limit and a server that keeps
        /// answering 503: five requests are sent, the waits after them are 5, 10, 15, 20 and 25
        /// seconds, and statusCode ends as 503.
        /// </summary>
        public void SendRequestForGet(string url, ref int statusCode, ref string response)
        {
            try
            {
                int retryCount = 0;
                TimeSpan retryAfter = TimeSpan.FromSeconds(0);
                do
                {
                    using (Task<HttpResponse> task = this.SendRequestTask(url))
                    {
                        HttpResponse httpResponseObj = new HttpResponse();
                        // Blocks the calling thread until the request finishes. An exception
                        // thrown inside the task comes out here and ends the loop in the catch
                        // blocks below.
                        httpResponseObj = task.GetAwaiter().GetResult();
                        if (httpResponseObj.statusCode != 0)
                        {
                            statusCode = httpResponseObj.statusCode;
                            response = httpResponseObj.response;
                        }
                    }
                    // Stops at once on 200 or on any status that is not retried, such as 404, so
                    // such a status is returned after one attempt.
                    if (statusCode == (int)HttpStatusCode.OK || (!retryStatusCodes.Contains(statusCode) && statusCode != 429))
                        break;
                    // A 429 resets the wait to 1 second, while server errors add 5 seconds to the
                    // running total. So statuses 503, 503, 429, 503 give waits of 5, 10, 1 and 6
                    // seconds.
                    if (statusCode == 429)
                    {
                        retryAfter = GetDelayTime(statusCode);
                        System.Threading.Thread.Sleep(retryAfter);
                    }
                    else
                    {
                        retryAfter += GetDelayTime(statusCode);
                        System.Threading.Thread.Sleep(retryAfter);
                    }
                    retryCount++;
                    Logger.Logger.Instance?.Info($"Retry Attempt  : {retryCount} | Waiting for {retryAfter} seconds..", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                } while (statusCode != (int)HttpStatusCode.OK && retryCount < this.HttpreqMaxRetries);
            }
            catch (HttpRequestException e1)
            {
                // Any exception ends the retries with no further attempt, and statusCode and
                // response keep their last values.
                this.HttpReqExceptionMessageString = e1.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + e1.Message, CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
            catch (Exception ex)
            {
                this.HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + ex.Message, CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
        }


        /// <summary>
        /// POST version of SendRequestForGet with the same retry rules. content and post_type go
        /// straight to SendRequestTask, so for MULTIPART_FORMDATA and FILE_UPLOAD content is a file
        /// path and the file is read again on every attempt.
        /// </summary>
        public void SendRequestForPost(string urlAdd, string content, ref int statusCode, ref string response, POST_TYPE post_type = POST_TYPE.URL_ENCODED)
        {
            try
            {
                int retryCount = 0;
                TimeSpan retryAfter = TimeSpan.FromSeconds(0);
                do
                {

                    using (Task<HttpResponse> task = this.SendRequestTask(urlAdd, HTTP_METHODS.HTTP_POST, content, post_type))
                    {
                        HttpResponse httpResponseObj = new HttpResponse();
                        httpResponseObj = task.GetAwaiter().GetResult();
                        if (httpResponseObj.statusCode != 0)
                        {
                            statusCode = httpResponseObj.statusCode;
                            response = httpResponseObj.response;
                        }
                    }
                    if (statusCode == (int)HttpStatusCode.OK || (!retryStatusCodes.Contains(statusCode) && statusCode != 429))
                        break;
                    if (statusCode == 429)
                    {
                        retryAfter = GetDelayTime(statusCode);
                        System.Threading.Thread.Sleep(retryAfter);
                    }
                    else
                    {
                        retryAfter += GetDelayTime(statusCode);
                        System.Threading.Thread.Sleep(retryAfter);
                    }
                    retryCount++;
                    Logger.Logger.Instance?.Info($"Retry Attempt  : {retryCount} | Waiting for {retryAfter} seconds..", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                } while (statusCode != (int)HttpStatusCode.OK && retryCount < this.HttpreqMaxRetries);
            }
            catch (HttpRequestException e1)
            {
                this.HttpReqExceptionMessageString = e1.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + e1.Message, CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
            catch (Exception ex)
            {
                this.HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + ex.Message, CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
        }

        /// <summary>
        /// PUT version with the same retry rules. content is always sent as a string body, with its
        /// type chosen from post_type.
        /// </summary>
        public void SendRequestForPut(string urlAdd, string content, ref int statusCode, ref string response, POST_TYPE post_type = POST_TYPE.URL_ENCODED)
        {
            try
            {
                int retryCount = 0;
                TimeSpan retryAfter = TimeSpan.FromSeconds(0);
                do
                {
                    using (Task<HttpResponse> task = this.SendRequestTask(urlAdd, HTTP_METHODS.HTTP_PUT, content, post_type))
                    {
                        HttpResponse httpResponseObj = new HttpResponse();
                        httpResponseObj = task.GetAwaiter().GetResult();
                        if (httpResponseObj.statusCode != 0)
                        {
                            statusCode = httpResponseObj.statusCode;
                            response = httpResponseObj.response;
                        }
                    }
                    if (statusCode == (int)HttpStatusCode.OK || (!retryStatusCodes.Contains(statusCode) && statusCode != 429))
                        break;
                    if (statusCode == 429)
                    {
                        retryAfter = GetDelayTime(statusCode);
                        System.Threading.Thread.Sleep(retryAfter);
                    }
                    else
                    {
                        retryAfter += GetDelayTime(statusCode);
                        System.Threading.Thread.Sleep(retryAfter);
                    }
                    retryCount++;
                    Logger.Logger.Instance?.Info($"Retry Attempt  : {retryCount} | Waiting for {retryAfter} seconds..", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                } while (statusCode != (int)HttpStatusCode.OK && retryCount < this.HttpreqMaxRetries);
            }
            catch (HttpRequestException e1)
            {
                this.HttpReqExceptionMessageString = e1.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + e1.Message, CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
            catch (Exception ex)
            {
                this.HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + ex.Message, CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
        }

        /// <summary>
        /// Downloads url to a file, retrying on 429 and on server errors up to DownloadMaxRetries
        /// attempts, and reports only the status code. The file name comes from
        /// OutputFileNameWithExtension, or else from the last segment of the URL path. The folder
        /// comes from DestinationDir, or else from the process's current directory.
        /// </summary>
        public void DownloadFile(string url, ref int statusCode, IntPtr downloadProgressCallbackFnPtr, string DestinationDir = "", string OutputFileNameWithExtension = "")
        {
            try
            {
                int retryCount = 0;
                TimeSpan retryAfter = TimeSpan.FromSeconds(0);
                do
                {
                    // A zero pointer skips this, so a callback set by an earlier download on this
                    // wrapper stays in effect.
                    if (downloadProgressCallbackFnPtr != IntPtr.Zero)
                        SetCallback(downloadProgressCallbackFnPtr);
                    string OutputFileName = string.IsNullOrEmpty(OutputFileNameWithExtension) ? Path.GetFileName(url.Split('?', '#')[0]) : OutputFileNameWithExtension;
                    string DownloadFileFullPath;
                    if (String.IsNullOrEmpty(DestinationDir))
                    {
                        DownloadFileFullPath = Path.Combine(Environment.CurrentDirectory, OutputFileName);
                    }
                    else
                    {
                        DownloadFileFullPath = Path.Combine(DestinationDir, OutputFileName);
                    }

                    using (Task<HttpResponse> task = this.SendRequestTask(url, HTTP_METHODS.DOWNLOAD, "", POST_TYPE.URL_ENCODED, DownloadFileFullPath))
                    {
                        HttpResponse httpResponseObj = new HttpResponse();
                        httpResponseObj = task.GetAwaiter().GetResult();
                        if (httpResponseObj.statusCode != 0)
                        {
                            statusCode = httpResponseObj.statusCode;
                        }
                    }
                    if (statusCode == (int)HttpStatusCode.OK || (!retryStatusCodes.Contains(statusCode) && statusCode != 429))
                        break;
                    if (statusCode == 429)
                    {
                        retryAfter = GetDelayTime(statusCode);
                        System.Threading.Thread.Sleep(retryAfter);
                    }
                    else
                    {
                        retryAfter += GetDelayTime(statusCode);
                        System.Threading.Thread.Sleep(retryAfter);
                    }
                    retryCount++;
                    Logger.Logger.Instance?.Info($"Retry Attempt  : {retryCount} | Waiting for {retryAfter} seconds..", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
                } while (statusCode != (int)HttpStatusCode.OK && retryCount < this.DownloadMaxRetries);

            }
            catch (Exception ex)
            {
                // Any exception, such as a failed write or an unreachable server, ends the retries
                // at once, and statusCode keeps its last value.
                this.HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error("Exception occured while download file : " + ex.Message, CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
        }

        /// <summary>
        /// Adds a default header that every later request on this client sends. A missing client,
        /// an empty name or an empty value is ignored without any message. HttpHeaders.Add appends
        /// to an existing header instead of replacing it, and it throws for names that are not
        /// request headers, such as Content-Type; that error is stored and logged.
        /// </summary>
        public void AddHeader(string name, string values)
        {
            try
            {
                if (httpClient != null && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(values))
                {
                    httpClient.DefaultRequestHeaders.Add(name, values);
                }
            }
            catch (Exception ex)
            {
                this.HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error("Errror occured while adding Header" + ex.Message, CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
        }

        /// <summary>
        /// Removes every value of the named default header. A name that is not present is not an
        /// error.
        /// </summary>
        public void RemoveHeader(string name)
        {
            try
            {
                if (httpClient != null && !string.IsNullOrEmpty(name))
                {
                    httpClient.DefaultRequestHeaders.Remove(name);
                }
            }
            catch (Exception ex)
            {
                this.HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error("Errror occured while removing Header" + ex.Message, CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the wrapper, and releases the HttpClient along
        /// with any connections it holds.
        /// </summary>
        ~HttpClientWrapper()
        {
            httpClient?.Dispose();
            GC.Collect();
            Logger.Logger.Instance?.Info("HttpClientWrapper Instance Destroyed", CommonUtils.getCurrentMethodName(), CommonUtils.getCurrentLineNumber());
        }
    }
}
