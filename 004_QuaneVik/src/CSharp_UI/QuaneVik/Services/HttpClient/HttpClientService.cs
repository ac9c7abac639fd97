/*
 * Builds endpoint URLs on the session's web server from the session and client tokens, and sends
 * GET, POST, PUT and file-download requests through one HTTP client wrapper. InitHTTPWrapper must
 * run first, since it creates that wrapper as a direct or proxy client. The public request methods
 * build the URL with GetAPIUrl, map the content type with GetPostContentType, and pass through
 * DoHttpReqeust. DoHttpReqeust sends the request by HTTP method and stores the status code and
 * body in StatusCode and RequestResponse. Exceptions go to the crash handler and become default
 * return values instead of propagating.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using QuaneVik.Models.SessionDetails;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;

namespace QuaneVik.Services.HttpClient {
    public class HttpClientService {
        /// <summary>
        /// Stays null until InitHTTPWrapper runs; each later call to InitHTTPWrapper replaces it
        /// with a new wrapper.
        /// </summary>
        private CSharpUtils.HTTPClientUtils.HTTPClient.HttpClientWrapper HttpClientWrapper { get; set; }
        /// <summary>
        /// Supplies the web server host and the session and client tokens that every URL in
        /// GetAPIUrl is built from.
        /// </summary>
        private SessionDetails SessionDetails { get; set; }
        /// <summary>
        /// Holds the status of the most recent request, or -1 before any request or when no request
        /// was sent. Each request overwrites it, so read it before starting another request on the
        /// same instance.
        /// </summary>
        public int StatusCode { get; set; }
        /// <summary>
        /// Holds the body of the most recent request handled by DoHttpReqeust. File downloads leave
        /// it unchanged.
        /// </summary>
        public string RequestResponse { get; set; }

        public HttpClientService(SessionDetails SessionDetails) {
            try {
                // -1 marks "no request made yet" and cannot be confused with a real HTTP status.
                StatusCode = -1;
                RequestResponse = string.Empty;
                this.SessionDetails = SessionDetails;
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Call this before any request; the request methods use the wrapper it creates.
        /// </summary>
        public void InitHTTPWrapper(CSharpUtils.WebSocketUtils.ProxyDetector.ProxySettings ProxySettings) {
            try {
                HttpClientWrapper = new CSharpUtils.HTTPClientUtils.HTTPClient.HttpClientWrapper();
                // A direct connection passes an empty host, port 0 and empty credentials, so only
                // the client type matters there.
                if(ProxySettings.IsDirectConnection) {
                    Logger.Instance?.Error("Created Http client with direct connection");
                    HttpClientWrapper.InitSession(CSharpUtils.HTTPClientUtils.HTTPClient.ClientType.DIRECT, "", 0, "", "");
                } else {
                    Logger.Instance?.Error("Created Http client with proxy connection");
                    // An unauthenticated proxy gets the same host and port as an authenticated
                    // one, but with empty username and password.
                    if(ProxySettings.IsProxyProtected) {
                        HttpClientWrapper.InitSession(CSharpUtils.HTTPClientUtils.HTTPClient.ClientType.PROXY, ProxySettings.Host, ProxySettings.PortNumber, ProxySettings.Username, ProxySettings.Password);
                    } else {
                        HttpClientWrapper.InitSession(CSharpUtils.HTTPClientUtils.HTTPClient.ClientType.PROXY, ProxySettings.Host, ProxySettings.PortNumber, "", "");
                    }
                }
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        public void MakeHttpRequestForNonFileContentType(APIType APIType, JObject QueryParamsDictionary, string SerializedBody, ContentType ContentType, HttpMethodType HttpMethodType, out int RequestStatusCode, out string RequestResponse) {
            RequestStatusCode = 0;
            RequestResponse = string.Empty;
            try {
                string APIUrl = GetAPIUrl(APIType, QueryParamsDictionary);
                string UrlContent = string.Empty;
                // A null body skips content encoding and sends an empty string. That is the usual
                // case for GET, whose content DoHttpReqeust ignores.
                if(SerializedBody != null) {
                    UrlContent = GetUrlContentForNonFileContentType(SerializedBody, ContentType);
                }
                var PostContentType = GetPostContentType(ContentType);
                // The returned task is not awaited. DoHttpReqeust's only await is on
                // Task.Delay(0), which completes at once, and the wrapper calls are synchronous,
                // so StatusCode and RequestResponse are already set when read below.
                DoHttpReqeust(APIUrl, UrlContent, PostContentType, HttpMethodType);
                // Any non-200 status is logged, including 201 or 204 and the -1 left when nothing
                // was sent. The response body is logged only at debug level.
                if(StatusCode != 200) {
                    Logger.Instance?.Error($"APIRequest failed with StatusCode: {StatusCode}");
                    Logger.Instance?.Debug("APIRequest failed with ErrorMessage: " + this.RequestResponse);
                }
                RequestStatusCode = StatusCode;
                RequestResponse = this.RequestResponse;
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Passes the file path itself as the request content, leaving the wrapper to work with the
        /// file. No query parameters are added to the URL. Returns true only on status 200.
        /// </summary>
        public async Task<bool> MakeHttpRequestForFileContentType(APIType APIType, string FilePath, ContentType ContentType, HttpMethodType HttpMethodType) {
            try {
                string APIUrl = GetAPIUrl(APIType);
                string UrlContent = FilePath;
                var PostContentType = GetPostContentType(ContentType);
                return await DoHttpReqeust(APIUrl, UrlContent, PostContentType, HttpMethodType);
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
                return false;
            }
        }

        /// <summary>
        /// Callback is a native-sized value passed to the wrapper unchanged. Empty WriteDirectory
        /// and FileNameWithExtension are also forwarded as they are.
        /// </summary>
        public async Task<bool> MakeHttpRequestForFileDownload(string DownloadURL, nint Callback, string WriteDirectory = "", string FileNameWithExtension = "") {
            try {
                await Task.Delay(0);
                // The local shadows the property so the wrapper writes into it through ref; it is
                // copied to this.StatusCode afterwards.
                int StatusCode = -1;
                // This skips the isHttpClientInstanceCreated check that DoHttpReqeust makes. If
                // InitHTTPWrapper has not run, the null wrapper throws, and the catch returns
                // false.
                HttpClientWrapper.DownloadFile(DownloadURL, ref StatusCode, Callback, WriteDirectory, FileNameWithExtension);
                this.StatusCode = StatusCode;
                if(this.StatusCode == 200) {
                    return true;
                } else {
                    return false;
                }
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
                return false;
            }
        }

        /// <summary>
        /// Returns true only for status 200. On an early return the stored StatusCode and
        /// RequestResponse keep their previous values, because they are assigned only after the
        /// switch.
        /// </summary>
        private async Task<bool> DoHttpReqeust(string APIUrl, string UrlContent, CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE pContentType, HttpMethodType HttpMethodType) {
            try {
                await Task.Delay(0);
                // Stops before any send when the wrapper reports no client instance. It logs the
                // wrapper's exception message for diagnosis.
                if(!HttpClientWrapper.isHttpClientInstanceCreated) {
                    Logger.Instance?.Error("HttpClientWrapper.isHttpClientInstanceCreated is false: " + HttpClientWrapper.getHttpExceptionMsgStr());
                    return false;
                }
                int StatusCode = -1;
                string RequestResponse = string.Empty;
                // UrlContent and pContentType are used only by POST and PUT; GET sends just the
                // URL.
                switch(HttpMethodType) {
                    case HttpMethodType.Get:
                        HttpClientWrapper.SendRequestForGet(APIUrl, ref StatusCode, ref RequestResponse);
                        break;
                    case HttpMethodType.Post:
                        HttpClientWrapper.SendRequestForPost(APIUrl, UrlContent, ref StatusCode, ref RequestResponse, pContentType);
                        break;
                    case HttpMethodType.Put:
                        HttpClientWrapper.SendRequestForPut(APIUrl, UrlContent, ref StatusCode, ref RequestResponse, pContentType);
                        break;
                    // An unknown method sends nothing. StatusCode stays -1 and is stored, so the
                    // call returns false.
                    default:
                        Logger.Instance?.Error($"Unhandled APIType received : {HttpMethodType}");
                        break;
                }
                this.StatusCode = StatusCode;
                this.RequestResponse = RequestResponse;
                return StatusCode == 200;
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
                return false;
            }
        }

        public string GetAPIUrl(APIType APIType, JObject QueryParamsDictionary = null) {
            try {
                StringBuilder APIUrlBuilder = new StringBuilder();
                // Most endpoints carry both session_token and client_token. SessionConfig and
                // SendCrashLogs carry only session_token. Monitoring and CheckUpdate carry
                // neither.
                switch(APIType) {
                    case APIType.SessionConfig:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v2/session_config?session_token=" + SessionDetails.SessionToken + "&src=windows_ss_viewer_new");
                        break;
                    case APIType.SendFeedback:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/send_feedback?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.SendLogs:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/native_viewer/logs?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.SendSessionNotes:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/session/native_viewer/notes?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.AgentLocation:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/session/agent_ip_location?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.TechnicianDetails:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/session/live/technician_details?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.InviteTechnician:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/technician/invite?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.UploadScreenshot:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v2/zfs/viewer?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.FeatureRestriction:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/restricted_feature?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.InviteCustomer:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/invite/send_mail?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.SetupURS:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/session/setup_urs?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.EncryptCredentials:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v2/credentials/encrypt_data?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    // The save and get credential types resolve to the same path.
                    case APIType.SaveCredentialsToCredentialManager:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v2/credentials/viewer?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.GetCredentialsFromCredentialManager:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v2/credentials/viewer?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.SessionProperties:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v2/session_props?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken + "&src=windows_ss_viewer_new");
                        break;
                    case APIType.AlternateGateway:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v2/session_gateway_api/alternate_gateway?session_token=" + SessionDetails.SessionToken + "&client_token=" + SessionDetails.ClientToken);
                        break;
                    case APIType.SendCrashLogs:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/native_viewer/logs?session_token=" + SessionDetails.SessionToken);
                        break;
                    case APIType.Monitoring:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v1/monitor_tech");
                        break;
                    case APIType.CheckUpdate:
                        APIUrlBuilder.Append("https://" + SessionDetails.WebServer + "/api/v2/agent/check_update?");
                        break;

                    // An unknown type leaves the builder empty, so the result holds only the
                    // appended query parameters, if any.
                    default:
                        Logger.Instance?.Error($"Unhandled APIType received : {APIType}");
                        break;
                }
                // Each JSON property is appended as "&name=value". Only the value is
                // percent-escaped, using its JToken string form. For example, {"os":"win 11"}
                // appends "&os=win%2011"; property names go in unescaped.
                if(QueryParamsDictionary != null) {
                    string QueryParamsString = string.Empty;
                    foreach(var Property in QueryParamsDictionary.Properties()) {
                        QueryParamsString += "&" + Property.Name + "=" + Uri.EscapeDataString(Property.Value.ToString());
                    }
                    APIUrlBuilder.Append(QueryParamsString ?? "");
                }
                return APIUrlBuilder.ToString();
            } catch (Exception E) {
                // On failure an empty URL is returned, and the caller still sends the request with
                // it.
                CrashHandlerUtil.Instance?.HandleCrash(E);
                return string.Empty;
            }
        }

        /// <summary>
        /// Only URL-encoded content is rewritten. Plain text and JSON bodies are returned as they
        /// are.
        /// </summary>
        private string GetUrlContentForNonFileContentType(string ContentObject, ContentType ContentType) {
            try {
                string UrlContent = ContentObject;
                switch(ContentType) {
                    case ContentType.PlainText:
                        break;
                    case ContentType.Json:
                        break;
                    case ContentType.URLEncoded:
                        // Splits on '&' into fields and on '=' inside each field, escapes every
                        // piece, then rejoins with the same separators. For example, "name=John
                        // Doe&x=a+b" becomes "name=John%20Doe&x=a%2Bb". An empty string stays
                        // empty.
                        UrlContent = string.Join("&", Array.ConvertAll(ContentObject.Split('&'), Field => string.Join("=", Array.ConvertAll(Field.Split('='), Uri.EscapeDataString))));
                        break;
                    // Multipart form data and file upload also land here. They are logged and
                    // returned unchanged.
                    default:
                        Logger.Instance?.Error($"Unhandled APIType received : {ContentType}");
                        break;
                }
                return UrlContent;
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
                // Falls back to the original, unencoded content so the request can still be sent.
                return ContentObject;
            }

        }

        /// <summary>
        /// Maps the app's content type onto the wrapper's POST_TYPE, one to one for the five known
        /// values.
        /// </summary>
        private CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE GetPostContentType(ContentType ContentType) {
            try {
                CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE PostContentType;
                switch(ContentType) {
                    case ContentType.PlainText:
                        PostContentType = CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE.PLAINTEXT;
                        break;
                    case ContentType.Json:
                        PostContentType = CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE.JSON;
                        break;
                    case ContentType.URLEncoded:
                        PostContentType = CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE.URL_ENCODED;
                        break;
                    case ContentType.MultiPartFormData:
                        PostContentType = CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE.MULTIPART_FORMDATA;
                        break;
                    case ContentType.FileUpload:
                        PostContentType = CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE.FILE_UPLOAD;
                        break;
                    default:
                        // Unknown content types fall back to plain text after logging; an
                        // exception also yields plain text.
                        PostContentType = CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE.PLAINTEXT;
                        Logger.Instance?.Error($"Unhandled APIType received : {ContentType}");
                        break;
                }
                return PostContentType;
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
                return CSharpUtils.HTTPClientUtils.HTTPClient.POST_TYPE.PLAINTEXT;
            }
        }
    }
}
