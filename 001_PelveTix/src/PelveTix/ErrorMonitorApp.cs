using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Reflection;
namespace PelveTix
{
    class ErrorMonitorApp

    {
        public const string mutex_name = "EVDEZA_ASSIST_ERROR_MONITORING_APP";
        public static Mutex one_app_mutex = null;
          
        #region  feature params
        public static string sender = "";
        public static string authtoken = "";
        public static string server_grid = "";
        public static string server_name = "";
        public static string app_id = "";
        #endregion

        static async Task Main(string[] args)
        {
            for(int i=0;i<args.Length;i++)
            {
                if (args[i].Equals("-module"))
                {
                    sender = args[i + 1];
                    i++;
                    continue;
                }
               else if (args[i].Equals("-authtoken"))
                {
                    authtoken = args[i + 1];
                    i++;
                    continue;
                }
                else if (args[i].Equals("-server_name"))
                {
                    server_name = args[i + 1];
                    i++;
                    continue;
                }
                else if (args[i].Equals("-server_grid"))
                {
                    server_grid = args[i + 1];
                    i++;
                    continue;
                }
                else
                {
                    return;
                }
            }

            if (sender.Equals("") || authtoken.Equals("") || server_name.Equals("") || server_grid.Equals(""))
            {
                return;
            }

            await Task.Run(() =>
            {
                InitReportProcess();                 

            });
        }
        public static void InitReportProcess()
        {
            bool createNew;
            one_app_mutex = new Mutex(true, mutex_name, out createNew);
            if (!createNew)
            {

                return;
            }
            if (sender.Equals("Native_Tool") || sender.Equals("LanroLix"))
            {
                ReportHandler Reportobj = new ReportHandler();
                Reportobj.AppDataPath = Environment.ExpandEnvironmentVariables(ReportHandler.localapp_data_path);
                Reportobj.ReportToolLogPath = Reportobj.AppDataPath + ReportHandler.reportlog;
                Reportobj.Log.SetFileName(Reportobj.ReportToolLogPath, true);

                if (!Directory.Exists(Environment.ExpandEnvironmentVariables(ReportHandler.localapp_data_path)))
                {
                    Directory.CreateDirectory(Environment.ExpandEnvironmentVariables(ReportHandler.localapp_data_path));
                    Reportobj.Log.Info("No log directory is found", "InitReportProcess", 80);

                    return;
                }
                if(server_name.Equals("localzoho"))
                {
                    app_id = "YOUR_LOCAL_APP_ID";
                }else
                {
                    app_id = GetAppID(server_grid);
                }
                Reportobj.AuthToken = "Evdeza-enczapikey "+  authtoken;
                Reportobj.URL = "https://upload."+server_name+"." + server_grid + "/external/logupload?appid="+app_id+"&logtype=assistagent&service=assist&file-name=";
                Reportobj.Log.Info(Reportobj.URL, "InitReportProcess", 97);
                if (!File.Exists(Reportobj.ReportToolLogPath))
                {
                    File.Create(Reportobj.ReportToolLogPath).Close();
                }
                Reportobj.Log.Info("Log uploading process Initiated  ......", "InitReportProcess", 104);
                Reportobj.Module = sender;
                if (Reportobj.parseReport(ref Reportobj))
                {
                    Reportobj.Log.Info("Log Report uploaded successfully ......", "InitReportProcess", 110);
                }
            }
            one_app_mutex.ReleaseMutex();
        }
        
        public static string GetAppID(string DC)
        {
            switch(DC)
            {
                case "eu":
                    return "YOUR_APP_ID_EU";
                case "in":
                    return "YOUR_APP_ID_IN";
                case "com":
                    return "YOUR_APP_ID_COM";
                case "com.cn":
                    return "YOUR_APP_ID_COM_CN";
                case "com.au":
                    return "YOUR_APP_ID_COM_AU";
                case "jp":
                    return "YOUR_APP_ID_JP";
                case "ca":
                    return "YOUR_APP_ID_CA";
                case "uk":
                    return "YOUR_APP_ID_UK";
                default:
                    return "YOUR_APP_ID_COM";
            }
        }
    }
}
