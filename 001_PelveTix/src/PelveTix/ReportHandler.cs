using System;

namespace PelveTix
{
    public class ReportHandler
    {
        public string Module { get; set; }
        public string UploadFileIndic { get; set; }
        public MODULE ModuleId { get; set; }

        public string TempReportPath { get; set; }
        public string AuthToken { get; set; }

        public string AppDataPath { get; set; }

        public string ReportPath { get; set; }

        public string URL { get; set; }

        public const string program_data_path = @"%programdata%\ZohoMeeting\log\";
        public const string localapp_data_path = @"%localappdata%\ZohoMeeting\log\";
        public const string reportlog = @"DrareNor_Report.log";

        public int Statuscode { get; set; }

        public string Response { get; set; }

        public string HttpLogFile { get; set; }
        public string ReportToolLogPath { get; set; }

        public enum MODULE
        {
            DISTRIBUTOR = 1,
            NATIVE_TOOL = 2,
            LANROLIX = 3
        };

        public Logger Log = new Logger();

        public bool parseReport(ref ReportHandler Reportobj)
        {
            Reportobj.ReportPath = Reportobj.AppDataPath + Reportobj.Module + "_Report.json";
            Reportobj.TempReportPath = Reportobj.AppDataPath + Reportobj.Module + "_ReportTemp.json";
            Reportobj.URL += Reportobj.Module + "_ReportTemp.json";
            Reportobj.HttpLogFile = Reportobj.AppDataPath + Reportobj.Module;
            if (Reportobj.Module.Equals("Native_Tool"))
            {
                
                Reportobj.ModuleId = MODULE.NATIVE_TOOL;
            }

            else if (Reportobj.Module.Equals("LanroLix"))
            {
                Reportobj.ModuleId = MODULE.LANROLIX;
            }
            else
            {
                return false;
            }
            Reportobj.UploadFileIndic = "temp"; 
            if (!sendReport(ref Reportobj))
            {
                return false;
            }
            return true;
        }

        public bool sendReport(ref ReportHandler Reportobj)
        {
            try
            {
                Reportobj.Log.Info(string.Format("ReportPath {0}", Reportobj.ReportPath), "sendReport", 68);
                Reportobj.Log.Info(string.Format("TempReportPath {0}", Reportobj.TempReportPath), "sendReport", 69);
                Reportobj.Log.Info(string.Format("URL {0}", Reportobj.URL), "sendReport", 70);
                Reportobj.Log.Info(string.Format("Module {0}", Reportobj.Module), "sendReport", 71);
                Reportobj.Log.Info(string.Format("HttpLogFile {0}", Reportobj.HttpLogFile), "sendReport", 72);
                Reportobj.Log.Info(string.Format("UploadFileIndic {0}", Reportobj.UploadFileIndic), "sendReport", 73);
                if (Reportobj.UploadFileIndic.Equals("temp"))
                {
                    if (FileOperationUtils.IsFileExist(Reportobj.ReportPath, ref Reportobj))
                    {
                        if (FileOperationUtils.CreateModuleReport(ref Reportobj))
                        {
                            if (HttpUtils.uploadlog(ref Reportobj))
                            {
                                FileOperationUtils.DeletModuleReport(ref Reportobj);
                                return true;
                            }
                            FileOperationUtils.DeletModuleReport(ref Reportobj);
                            return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (Reportobj.UploadFileIndic.Equals("org"))
                {
                    if (FileOperationUtils.IsFileExist(Reportobj.ReportPath, ref Reportobj))
                    {
                        if (HttpUtils.uploadlog(ref Reportobj))
                        {
                            FileOperationUtils.DeletModuleReport(ref Reportobj);
                            return true;
                        }
                        FileOperationUtils.DeletModuleReport(ref Reportobj);
                        return false;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (Exception y)
            {
                Reportobj.Log.Error(string.Format("send Report fails due to {0}" , y.ToString()), "sendReport", 123);
                return false;
            }
        }
    }
}
