/*
 * Declares the COM-visible HTTP client contract as a dual interface with a fixed GUID, so both
 * early-bound and late-bound COM callers can use it. The request methods return the status code
 * and response text through ref parameters, not return values. InitSession and
 * IsHttpClientInitialized suggest a session is set up before requests are sent.
 */
namespace CSharpUtils.HTTPClientUtils.HTTPClient
{
    using System.Runtime.InteropServices;

    [Guid("11DA07B1-DED7-42F7-9AF3-3F8CCD049542")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface HttpClientComInterface
    {
        void InitSession(ClientType clientType, string hostname = "", int port = 0, string userName = "", string password = "");
        void SendRequestForGet(string url, ref int statusCode, ref string response);
        void SendRequestForPost(string urlAdd, string content, ref int statusCode, ref string response, POST_TYPE post_type);
        void SendRequestForPut(string urlAdd, string content, ref int statusCode, ref string response, POST_TYPE post_type);
        /// <summary>
        /// The callback is passed as a pointer-sized integer so a native caller can hand over a raw
        /// address.
        /// </summary>
        void DownloadFile(string url, ref int statusCode, nint downloadProgressCallbackFnPtr,
            string DestinationDir = "", string OutputFileNameWithExtension = "");
        void AddHeader(string name, string values);
        void RemoveHeader(string name);
        string getHttpExceptionMsgStr();
        void setRetryCount(int retryCount);
        bool IsHttpClientInitialized();
    }
}
