using System;
using CSharpUtils.HTTPClientUtils.HTTPClient;

namespace PelveTix
{
    class HttpUtils
    {
        public static string upload_id = "";
        public static bool uploadlog(ref ReportHandler ReportObj)
        {
            try{
                int statusCode = 0;
                string responseString = "";
                HttpClientWrapper HttpClient = new HttpClientWrapper();
                HttpClient.InitSession(ClientType.DIRECT, "", 0, "", "");
                CSharpUtils.Logger.Logger.Instance.InitializeLogger(ReportObj.HttpLogFile);
                

                upload_id = ReportObj.Module;
                upload_id += ((System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds * 10000).ToString();

                HttpClient.AddHeader("charset", "UTF-8");
                HttpClient.AddHeader("x-streammode", "1");
                HttpClient.AddHeader("x-service", "AssistAgentLogsDep");
                HttpClient.AddHeader("upload-id", upload_id);
                HttpClient.AddHeader("authorization", ReportObj.AuthToken);
                HttpClient.AddHeader("x-filter-headers", "authorization"); // addhader to mask specified headers
                if (!HttpClient.isHttpClientInstanceCreated)
                {
                    ReportObj.Log.Error("instance not  created", "uploadlog", 40);
                }else
                {
                    ReportObj.Log.Error("instance   created", "uploadlog", 44);
                }
                if (ReportObj.UploadFileIndic.Equals("temp"))
                {
                    HttpClient.SendRequestForPost(ReportObj.URL, ReportObj.TempReportPath, ref statusCode, ref responseString, POST_TYPE.FILE_UPLOAD);
                }
                else
                {
                    HttpClient.SendRequestForPost(ReportObj.URL, ReportObj.ReportPath, ref statusCode, ref responseString, POST_TYPE.FILE_UPLOAD);
                }
                ReportObj.Statuscode = statusCode;
                ReportObj.Response = responseString;
                if(statusCode == 200)
                {
                    return true;
                }
                return false;
            }
            catch (Exception y)
            {
                ReportObj.Log.Error("Exception occured in file upload "+y.ToString(), "uploadlog", 73);

                return false;
            }
        }
    }
}
