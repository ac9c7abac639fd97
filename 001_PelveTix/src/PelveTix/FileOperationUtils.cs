using System;

namespace PelveTix
{
    class FileOperationUtils
    {
        public static bool  IsFileExist(string filename,ref ReportHandler Reportobj)
        {
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    return true;
                }
                else
                {
                    Reportobj.Log.Error("File " + filename + " don't exist", filename,18);
                    return false;
                }
            }
            catch (Exception y)
            {
                Reportobj.Log.Error("Exception " + y + " for path " + filename, "IsFileExist",24);
                return false;
            }
        }
        public static bool CreateModuleReport(ref ReportHandler Reportobj)
        {
            try
            {
                if (Reportobj.UploadFileIndic.Equals("temp"))
                {
                    System.IO.File.Copy(Reportobj.ReportPath, Reportobj.TempReportPath);
                }
                Reportobj.Log.Info("Data copy to Temp is successfull .......","CreateModuleReport", 36);
                return true;
            }catch (Exception y)
            {
                Reportobj.Log.Error("file creation failed due to "+y.ToString(),  "CreateModuleReport", 41);
                return false;
            }
        }
        public static bool DeletModuleReport(ref ReportHandler Reportobj)
        {
            try
            {
                if (Reportobj.UploadFileIndic.Equals("temp"))
                {
                    System.IO.File.Delete(Reportobj.TempReportPath);
                }
                Reportobj.Log.Info("file deletion is successfull ......", "DeletModuleReport", 55);
                return true;
            }catch (Exception y)
            {
                Reportobj.Log.Error("Deletion of temp file failed "+ Reportobj.TempReportPath +" "+ y.ToString(), "DeletModuleReport", 60);
                return false;
            }
        }
    }
}
