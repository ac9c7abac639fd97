/*
 * Exposes a COM-visible wrapper around one HttpClient for GET, POST, PUT and file download calls,
 * returning results through ref parameters rather than return values. InitSession has to run
 * first: it gets an IClient of the chosen type from ClientFactory and keeps its HttpClient. Each
 * public request method loops synchronously over the private async SendRequestTask, retrying on
 * 429, 500, 503 and 504 with waits from GetDelayTime. The public methods catch exceptions instead
 * of throwing them, storing the latest message in HttpReqExceptionMessageString and logging it.
 * Headers added or removed apply to every later request on the kept client.
 */
using System.Net;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Collections;
using CSharpUtils.HTTPClientUtils;
using CSharpUtils.Logger;
using System.Threading;

using CSharpUtils.HTTPClientUtils.HTTPClient;

namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    /// <summary>
    /// The Guid and ProgId register the class for COM callers. ClassInterfaceType.None means no
    /// class interface is generated, so COM callers reach it through HttpClientComInterface.
    /// </summary>
    [Guid("FDCE65DA-E977-4907-9A2E-B68CEBDFC76C")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("HttpClientComInterface.HttpClientWrapper")]
    public class HttpClientWrapper : HttpClientComInterface
    {
        /// <summary>
        /// Holds the message of the most recent caught exception. Only a later error overwrites it;
        /// a successful call does not reset it.
        /// </summary>
        public string HttpReqExceptionMessageString { get; private set; }
        private HttpClient httpClient;

        /// <summary>
        /// HttpreqMaxRetries bounds the GET, POST and PUT loops and DownloadMaxRetries the download
        /// loop. Each is the total number of sends allowed, because the counter starts at zero and
        /// is checked after each failed attempt. A value of zero or less still allows one send.
        /// </summary>
        private int HttpreqMaxRetries = 5;
        private int DownloadMaxRetries = 2;

        // delegate Callback
        public delegate void DownloadPercentageHandler(double percentage);
        /// <summary>
        /// Set from a native function pointer by SetCallback, and kept for later downloads; null
        /// means progress is not reported.
        /// </summary>
        DownloadPercentageHandler downloadPercentage;

        /// <summary>
        /// The ints are boxed, and Contains compares with Equals, so an int status such as 503
        /// matches by value. 429 is handled separately from this list.
        /// </summary>
        ArrayList retryStatusCodes = new ArrayList() { 500, 503, 504 };

        public HttpClientWrapper()
        {
            HttpReqExceptionMessageString = "Exception unknown";
        }

        /// <summary>
        /// Becomes true once an InitSession call has stored a client. A failed InitSession leaves
        /// it as it was, so it stays true if an earlier call succeeded.
        /// </summary>
        public bool isHttpClientInstanceCreated
        {
            get
            {
                if (httpClient != null) {
                    return true;
                }
                return false;
            }
        }

        public bool IsHttpClientInitialized() { return isHttpClientInstanceCreated; }

        public string getHttpExceptionMsgStr()
        {
            return HttpReqExceptionMessageString;
        }

        /// <summary>
        /// One value sets both limits, so after this call downloads get the same count as other
        /// requests instead of their default of 2.
        /// </summary>
        public void setRetryCount(int retryCount)
        {
            HttpreqMaxRetries = DownloadMaxRetries = retryCount;
        }


        private string CheckvalidHostname(string urladdress) {
            string Url = "";
            try {
                if (!string.IsNullOrWhiteSpace(urladdress)) {
                    UriHostNameType hostNameType = Uri.CheckHostName(urladdress);
                    if (hostNameType.Equals(UriHostNameType.Unknown)) {
                        Uri uri = new Uri(urladdress);
                        Url = uri.Host;
                    }
                    else {
                        Url = urladdress;
                    }
                }
            }
            catch (Exception e) {
                HttpReqExceptionMessageString = e.Message;
                Logger.Logger.Instance?.Error(e.Message);
            }
            return Url;
        }

        // Inits an http session with given parameters
        // proxyhostname, username & password - optional when direct client type is used
        public void InitSession(ClientType clientType, string proxyhostname="", int proxyport=0, string proxyusername="", string proxypassword="")
        {
            try
            {
                // The proxy host is reduced to a bare host by CheckvalidHostname before the
                // factory sees it; the port and credentials pass through as given.
                ClientFactory factory = new ClientFactory();
                IClient _client = factory.CreateClient(clientType, CheckvalidHostname(proxyhostname), proxyport, proxyusername, proxypassword);
                // Replaces any earlier client. Headers added through AddHeader lived on the
                // earlier client's DefaultRequestHeaders, so they do not carry over.
                httpClient = _client.getClient();
                
                Logger.Logger.Instance?.Info("Http client created successfully");
            }
            catch (Exception ex)
            {
                // The inner exception's message is stored when there is one, otherwise the outer
                // message. Nothing is rethrown, so callers learn of failure through
                // IsHttpClientInitialized or getHttpExceptionMsgStr.
                if (ex.InnerException != null)
                {
                    HttpReqExceptionMessageString = ex.InnerException.Message;
                }
                else {
                    HttpReqExceptionMessageString = ex.Message;
                }
            
                Logger.Logger.Instance?.Error("Exception occured while getting Client from client factory :: Exception Message : "+HttpReqExceptionMessageString);
            }
        }

        /// <summary>
        /// Turns an unmanaged function pointer into a managed delegate that takes a double. The
        /// native function must match DownloadPercentageHandler's signature and stay valid for as
        /// long as downloads can report progress.
        /// </summary>
        private void SetCallback(nint funcPtr)
        {
            downloadPercentage = (DownloadPercentageHandler)
                                Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(DownloadPercentageHandler));
        }


        /// <summary>
        /// Copies the response stream to outputPath in chunks of up to 8192 bytes, creating or
        /// truncating the file. After each chunk it computes the percentage of totalDownloadSize
        /// written so far. The callback fires whenever the truncated percentage is a multiple of
        /// ten, so it can fire several times within one band. With a total of 100000 bytes, a chunk
        /// ending at 10500 gives 10.5; (int)10 % 10 is 0, so the callback receives 10.5. Chunks
        /// below 1 percent also match, because the cast gives 0.
        /// </summary>
        private async Task DownloadProgress(long? totalDownloadSize, Stream contentStream, string outputPath)
        {
            long totalBytesRead = 0;
            var buffer = new byte[8192];
            var isMoreToRead = true;
            double currPercentage = 0;

            Logger.Logger.Instance?.Info($"Total file size : {totalDownloadSize}");

            try {
                // FileShare.None keeps other handles off the file while it is written, and the
                // final true opens it for asynchronous I/O.
                using (var fileStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    do
                    {
                        var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                        // A zero-byte read means end of stream. continue jumps to the while test,
                        // which then ends the loop.
                        if (bytesRead == 0)
                        {
                            isMoreToRead = false;
                            continue;
                        }

                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;
                        currPercentage = ((double)totalBytesRead / (double)totalDownloadSize) * 100;

                        // for each 10 percentage (0 ,10, 20)
                        if (((int)currPercentage % 10) == 0) {
                            if (downloadPercentage != null)
                            {
                                // Invoke the delegate Callback
                                downloadPercentage.Invoke(currPercentage);
                            }
                        }

                    } while (isMoreToRead);
                }
            }
            catch (Exception ex) {
                Logger.Logger.Instance?.Error("Exception while download file in DownloadProcess() :: Exception Message : " + ex.Message);
                // The error is logged and rethrown, so SendRequestTask unwraps it and the public
                // caller records its message.
                throw ex;
            }
        }

        private string GetContentType(string filenameWithExtension)
        {
            return MimeMapping.GetMimeMapping(filenameWithExtension);
        }

        /// <summary>
        /// Sets the wait before each retry: 1 second for 429, 5 seconds for 500, 503 and 504, and
        /// zero otherwise. The callers add the 5-second value to the previous wait, so repeated
        /// 503s sleep 5, then 10, then 15 seconds, while 429 sleeps 1 second each time.
        /// </summary>
        private TimeSpan GetDelayTime(int statusCode)
        {
            var t = TimeSpan.FromSeconds(0);

            if (statusCode == 429)
            {
                t = TimeSpan.FromSeconds(1);
            }
            else if (retryStatusCodes.Contains(statusCode))
            {
                t = TimeSpan.FromSeconds(5);
            }
            return t;
        }

        /// <summary>
        /// Performs one request and returns its status code and body. A statusCode of 0 with the
        /// placeholder text means nothing was recorded, and the callers then keep their previous
        /// values. Exceptions are rethrown rather than handled: the inner exception when one
        /// exists, otherwise the original, so the public wrappers see the underlying cause.
        /// </summary>
        private async Task<HttpResponse> SendRequestTask(string urlAdd, HTTP_METHODS http_method = HTTP_METHODS.HTTP_GET, string content = "", POST_TYPE post_type = POST_TYPE.URL_ENCODED, string DownloadFileFullPath = "") {
            HttpResponseMessage reqResponse = new HttpResponseMessage();
            var httpResponseObj = new HttpResponse { statusCode = 0, response = "Http request failed - Unknown" };
            try
            {
                // Sets the process-wide ServicePointManager protocol to TLS 1.2 before every
                // request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
              
                switch (http_method)
                {
                    case HTTP_METHODS.HTTP_GET:
                    case HTTP_METHODS.HTTP_PUT:
                        // The content type is used only by PUT, since GET sends no body.
                        // URL_ENCODED maps to form encoding, JSON to application/json, and every
                        // other type to text/plain.
                        string putGetTypeStr = post_type == POST_TYPE.URL_ENCODED ? "application/x-www-form-urlencoded" : post_type == POST_TYPE.JSON ? "application/json" : "text/plain";
                        if (http_method == HTTP_METHODS.HTTP_GET)
                        {
                            reqResponse = await httpClient.GetAsync(urlAdd).ConfigureAwait(false);
                        }
                        else if(http_method == HTTP_METHODS.HTTP_PUT)
                        {
                            reqResponse = await httpClient.PutAsync(urlAdd, new StringContent(content, System.Text.Encoding.UTF8, putGetTypeStr)).ConfigureAwait(false);
                        }
                        else
                        {
                            reqResponse = await httpClient.GetAsync(urlAdd).ConfigureAwait(false);
                        }

                        // The body is read as a string whatever the status, so error responses
                        // also come back in response along with their code.
                        using (reqResponse)
                        {
                            var response = reqResponse.Content.ReadAsStringAsync();
                            try {
                                httpResponseObj.response = await response;
                                httpResponseObj.statusCode = (int)reqResponse.StatusCode;
                            }
                            finally {
                                if (response != null)
                                   response.Dispose();
                            }
                            

                            Logger.Logger.Instance?.Debug($"{http_method.ToString()} Request Send : Status Code : { httpResponseObj.statusCode} \n Response : { httpResponseObj.response}");
                            GC.Collect();
                        }

                        break;

                    case HTTP_METHODS.HTTP_POST:
                        // POST adds multipart/form-data for MULTIPART_FORMDATA; any other type not
                        // named here falls to text/plain.
                        string postTypeStr = post_type == POST_TYPE.URL_ENCODED ? "application/x-www-form-urlencoded" : post_type == POST_TYPE. JSON ? "application/json" : post_type == POST_TYPE.MULTIPART_FORMDATA ? "multipart/form-data" : "text/plain";

                       

                        // For MULTIPART_FORMDATA and FILE_UPLOAD, content is a file path rather
                        // than a body, and the whole file is read into memory before sending.
                        if (post_type == POST_TYPE.MULTIPART_FORMDATA)
                        {
                            // create multipart formdata - basically to attach DATA & content input
                            using (var multipartFormData = new MultipartFormDataContent())
                            {
                                // use strem content for large data packets  to avoid data recurrsion exceptions
                                using (var streamContent = new StreamContent(File.OpenRead(content)))
                                {
                                    var fileContentbytes = await streamContent.ReadAsByteArrayAsync().ConfigureAwait(false);
                                    using (var fileContent = new ByteArrayContent(fileContentbytes))
                                    {
                                        fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse(postTypeStr);
                                        // The part's form field name is the file name without its
                                        // extension, and its file name is the full leaf name, so
                                        // C:\data\report.csv is sent as field report with file
                                        // report.csv. The part's own Content-Type is
                                        // multipart/form-data.
                                        multipartFormData.Add(fileContent, Path.GetFileNameWithoutExtension(content), Path.GetFileName(content));
                                        // send async content
                                        reqResponse = await httpClient.PostAsync(urlAdd, multipartFormData).ConfigureAwait(false);
                                    }
                                }
                            }
                        }
                        else if(post_type == POST_TYPE.FILE_UPLOAD)
                        {
                            using (var streamContent = new StreamContent(File.OpenRead(content)))
                            {
                                var fileContentbytes = await streamContent.ReadAsByteArrayAsync().ConfigureAwait(false);
                                // use ByteArrayContent for large data packets  to avoid data recurrsion exceptions
                                using (var fileContent = new ByteArrayContent(fileContentbytes))
                                {
                                    // FILE_UPLOAD sends the raw file bytes as the whole body, with
                                    // a MIME type that MimeMapping looks up from the file
                                    // extension.
                                    var content_types = GetContentType(Path.GetFileName(content));

                                    fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse(content_types);
                                    // send async content
                                    reqResponse = await httpClient.PostAsync(urlAdd, fileContent).ConfigureAwait(false);
                                }
                            }
                        }
                        else if(post_type == POST_TYPE.JSON || post_type == POST_TYPE.PLAINTEXT || post_type == POST_TYPE.URL_ENCODED)
                        {
                            // Text bodies are sent as UTF-8 with the content type chosen above.
                            reqResponse = await httpClient.PostAsync(urlAdd, new StringContent(content, System.Text.Encoding.UTF8, postTypeStr)).ConfigureAwait(false);
                        }
                        
                        using (reqResponse)
                        {
                            var response = reqResponse.Content.ReadAsStringAsync();
                            try {
                                httpResponseObj.response = await response;
                                httpResponseObj.statusCode = (int)reqResponse.StatusCode;
                            }
                            finally {
                                if (response != null)
                                   response.Dispose();
                            }
                            
                            Logger.Logger.Instance?.Debug($"{http_method.ToString()} Request Send : Status Code : { httpResponseObj.statusCode} \n Response : { httpResponseObj.response}");
                            GC.Collect();
                        }

                        break;

                    case HTTP_METHODS.DOWNLOAD:
                        // ResponseHeadersRead returns as soon as the headers arrive, so the body
                        // is streamed to disk rather than buffered in memory first.
                        using (var res = await httpClient.GetAsync(urlAdd, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                        {
                            long? contentLength = res.Content.Headers.ContentLength;
                            httpResponseObj.statusCode = (int)res.StatusCode;

                            // Only status 200 writes a file. For any other status no file is
                            // written, and only the status code is set, with response left as the
                            // placeholder.
                            if(httpResponseObj.statusCode == 200)
                            { 
                                using (Stream stream = await res.Content.ReadAsStreamAsync())
                                {
                                    // Progress reporting needs a known, non-zero length. Otherwise
                                    // the body is copied straight into a created or truncated file
                                    // with no callbacks.
                                    if (contentLength != null && contentLength != 0) {
                                        await DownloadProgress(contentLength, stream, DownloadFileFullPath);
                                    }
                                    else {
                                        using (var fileStream = File.Create(DownloadFileFullPath))
                                        {
                                            await stream.CopyToAsync(fileStream);
                                        }
                                    }
                                }
                                Logger.Logger.Instance?.Debug($"Response : {res.ToString()} \n File Downloaded Successfully | Path : {DownloadFileFullPath}");
                            }
                        }

                        break;
                }
            }
            catch (HttpRequestException ex) {
                // Both handlers unwrap the same way: they rethrow the inner exception when
                // present, otherwise the original.
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                else
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                else {
                    throw ex;
                }
            }

            
            // For DOWNLOAD, reqResponse is still the unused initial object and is disposed here;
            // the other paths have already disposed it through their using blocks.
            reqResponse?.Dispose();

            return httpResponseObj;
        }

        // Task Method : send http request / post request - cannot leave it as async since it is to used with SendRequestTask()
        public void SendRequestForGet(string url, ref int statusCode,ref string response) {

            try {
              
                // The loop is shared in form by all four public request methods. It stops on 200,
                // stops on any status other than 429 and those in the retry list, and otherwise
                // sleeps and sends again until the attempt count reaches the limit. With the
                // default limit of 5 and a server answering 503 every time, there are 5 sends and
                // sleeps of 5, 10, 15, 20 and 25 seconds, 75 in all. That total includes a sleep
                // after the last send.
                var retryAttempts = 0;
                var delayTime = TimeSpan.FromSeconds(0);

                do
                {
                    using (var task = SendRequestTask(url, HTTP_METHODS.HTTP_GET)) {
                        HttpResponse result = new HttpResponse();
                        // Blocks the calling thread until the async request finishes. An exception
                        // from SendRequestTask surfaces here and leaves the loop through the catch
                        // blocks below, without a retry.
                        result = task.GetAwaiter().GetResult();
                        // A zero status means nothing was recorded, so statusCode and response
                        // keep what the caller passed in or what an earlier attempt set. A
                        // caller-supplied 0 then fails the next test and ends the loop.
                        if (result.statusCode != 0) {
                            statusCode = result.statusCode;
                            response = result.response;
                        }
                    }

                    if (statusCode == 200)
                        break;

                    // Client errors such as 404, and any other status not listed, stop at once.
                    if (retryStatusCodes.Contains(statusCode) == false && statusCode != 429)
                        break;

                    // A 429 resets the wait to 1 second instead of adding to it, so a 503 followed
                    // by a 429 waits 5 seconds and then 1, and a further 503 would then wait 6.
                    if (statusCode == 429) {
                        delayTime = GetDelayTime(statusCode);
                        Thread.Sleep(delayTime);
                    }
                    else
                    {
                        delayTime = delayTime + GetDelayTime(statusCode);
                        Thread.Sleep(delayTime);
                    }

                    retryAttempts++;
                    Logger.Logger.Instance?.Info($"Retry Attempt  : {retryAttempts} | Waiting for {delayTime} seconds..");

                } while (statusCode != 200 && retryAttempts < HttpreqMaxRetries);

            }
            catch (HttpRequestException ex)
            {
                HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + ex.Message);
            }
            catch (Exception e)
            {
                HttpReqExceptionMessageString = e.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + e.Message);
            }
        }

        // Task Method : send http request / post request - cannot leave it as async since it is to used with SendRequestTask()
        public void SendRequestForPost(string urlAdd, string content, ref int statusCode, ref string response, POST_TYPE post_type = POST_TYPE.URL_ENCODED)
        {
            try
            {
                var retryAttempts = 0;
                var delayTime = TimeSpan.FromSeconds(0);

                do
                {
                    // Same loop as SendRequestForGet, with the body or file path and the post type
                    // passed through. A multipart or file upload reads the file from disk again on
                    // each attempt.
                    using (var task = SendRequestTask(urlAdd, HTTP_METHODS.HTTP_POST, content, post_type))
                    {
                        HttpResponse result = new HttpResponse();
                        result = task.GetAwaiter().GetResult();
                        if (result.statusCode != 0)
                        {
                            statusCode = result.statusCode;
                            response = result.response;
                        }

                    }

                    if (statusCode == 200)
                        break;

                    if (retryStatusCodes.Contains(statusCode) == false && statusCode != 429)
                        break;

                    if (statusCode == 429)
                    {
                        delayTime = GetDelayTime(statusCode);
                        Thread.Sleep(delayTime);
                    }
                    else
                    {
                        delayTime = delayTime + GetDelayTime(statusCode);
                        Thread.Sleep(delayTime);
                    }

                    retryAttempts++;
                    Logger.Logger.Instance?.Info($"Retry Attempt  : {retryAttempts} | Waiting for {delayTime} seconds..");

                } while (statusCode != 200 && retryAttempts < HttpreqMaxRetries);
                
            }
            catch (HttpRequestException ex)
            {
                HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + ex.Message);
            }
            catch (Exception e)
            {
                HttpReqExceptionMessageString = e.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + e.Message);
            }
        }

        public void SendRequestForPut(string urlAdd, string content, ref int statusCode, ref string response, POST_TYPE post_type = POST_TYPE.URL_ENCODED) {
            try
            {
                var retryAttempts = 0;
                var delayTime = TimeSpan.FromSeconds(0);

                do
                {
                    // PUT uses the same loop. Here post_type only chooses the Content-Type header,
                    // and MULTIPART_FORMDATA or FILE_UPLOAD fall to text/plain because the PUT
                    // branch sends content as a string.
                    using (var task = SendRequestTask(urlAdd, HTTP_METHODS.HTTP_PUT, content, post_type)) {
                        HttpResponse result = new HttpResponse();
                        result = task.GetAwaiter().GetResult();
                        if (result.statusCode != 0)
                        {
                            statusCode = result.statusCode;
                            response = result.response;
                        }

                    }

                    if (statusCode == 200)
                        break;

                    if (retryStatusCodes.Contains(statusCode) == false && statusCode != 429)
                        break;

                    if (statusCode == 429)
                    {
                        delayTime = GetDelayTime(statusCode);
                        Thread.Sleep(delayTime);
                    }
                    else
                    {
                        delayTime = delayTime + GetDelayTime(statusCode);
                        Thread.Sleep(delayTime);
                    }

                    retryAttempts++;
                    Logger.Logger.Instance?.Info($"Retry Attempt  : {retryAttempts} | Waiting for {delayTime} seconds..");

                } while (statusCode != 200 && retryAttempts < HttpreqMaxRetries);

            }
            catch (HttpRequestException ex)
            {
                HttpReqExceptionMessageString = ex.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + ex.Message);
            }
            catch (Exception e)
            {
                HttpReqExceptionMessageString = e.Message;
                Logger.Logger.Instance?.Error("Request Exception : " + e.Message);
            }
        }

        // Task Method : download a file from url - cannot leave it as async since it is to used with SendRequestTask()
        public void DownloadFile(string url, ref int statusCode, nint downloadProgressCallbackFnPtr, string DestinationDir="", string OutputFileNameWithExtension = "") {

            try
            {
                var retryAttempts = 0;
                var delayTime = TimeSpan.FromSeconds(0);

                do
                {
                    // The delegate is rebuilt from the pointer on every attempt. A zero pointer
                    // leaves any delegate set by an earlier download in place.
                    if (downloadProgressCallbackFnPtr != IntPtr.Zero)
                    {
                        SetCallback(downloadProgressCallbackFnPtr);
                    }

                    // get filenamedata - using leaf url
                    string outputFileName = string.IsNullOrEmpty(OutputFileNameWithExtension)
                        ? Path.GetFileName(url.Split('?', '#')[0])
                        : OutputFileNameWithExtension;

                    string downloadFilePath;
                    if (string.IsNullOrEmpty(DestinationDir))
                    {
                        downloadFilePath = Path.Combine(Environment.CurrentDirectory, outputFileName);
                    }
                    else
                    {
                        downloadFilePath = Path.Combine(DestinationDir, outputFileName);
                    }

                    // The download loop is bounded by DownloadMaxRetries, which defaults to 2
                    // sends. Only the status code goes back to the caller, with no body.
                    using (var task = SendRequestTask(url, HTTP_METHODS.DOWNLOAD, "", POST_TYPE.URL_ENCODED, downloadFilePath))
                    {
                        HttpResponse result = new HttpResponse();
                        result = task.GetAwaiter().GetResult();
                        if (result.statusCode != 0)
                        {
                            statusCode = result.statusCode;
                        }

                    }

                    if (statusCode == 200)
                        break;

                    if (retryStatusCodes.Contains(statusCode) == false && statusCode != 429)
                        break;

                    if (statusCode == 429)
                    {
                        delayTime = GetDelayTime(statusCode);
                        Thread.Sleep(delayTime);
                    }
                    else
                    {
                        delayTime = delayTime + GetDelayTime(statusCode);
                        Thread.Sleep(delayTime);
                    }

                    retryAttempts++;
                    Logger.Logger.Instance?.Info($"Retry Attempt  : {retryAttempts} | Waiting for {delayTime} seconds..");

                } while (statusCode != 200 && retryAttempts < DownloadMaxRetries);
                
            }
            catch (Exception e)
            {
                HttpReqExceptionMessageString = e.Message;
                Logger.Logger.Instance?.Error("Exception occured while download file : " + e.Message);
            }
        }

        // Adds a header in the http client
        public void AddHeader(string name, string values)
        {
            try
            {
                // add header if method is not null and entered a valid header string
                if (httpClient != null && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(values))
                {
                    // Headers go on DefaultRequestHeaders, so they apply to every later request
                    // from this client. Adding a name that already exists appends another value. A
                    // null client or an empty name or value is skipped without error. A name the
                    // collection rejects, such as a content header like Content-Type, throws, and
                    // the exception is recorded below.
                    httpClient.DefaultRequestHeaders.Add(name, values);
                }
            }
            catch (Exception e)
            {
                HttpReqExceptionMessageString = e.Message;
                Logger.Logger.Instance?.Error("Errror occured while adding Header" + e.Message);
            }
        }

        //Removes specified header name
        public void RemoveHeader(string name)
        {
            try
            {
                // remove header if method is not null and entered a valid header name
                if (httpClient != null && !string.IsNullOrEmpty(name))
                {
                    // Removes every value stored under the name; a name that is not present is
                    // simply ignored.
                    httpClient.DefaultRequestHeaders.Remove(name);
                }
            }
            catch (Exception e)
            {
                HttpReqExceptionMessageString = e.Message;
                Logger.Logger.Instance?.Error("Errror occured while removing Header" + e.Message);
            }
        }

        // Clean up HTTP Client handler instance at destructor
        ~HttpClientWrapper() {
            // Runs on the finalizer thread when the wrapper is garbage collected, disposing
            // whatever client InitSession last stored.
            httpClient?.Dispose();
            GC.Collect();
            Logger.Logger.Instance?.Info("HttpClientWrapper Instance Destroyed");
        }
    }
}
