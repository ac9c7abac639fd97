using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.VisualBasic.Devices;
using System.Runtime.CompilerServices;

namespace PelveTix
{
    public class Logger
    {
        public string log_fle_path { get; set; }
        private readonly object fileLock = new object();
        private const string datetimeFormat = "dd/MM/yyyy";

        [Flags]
        enum LogLevel
        {
            TRACE = 0,
            INFO = 1,
            DEBUG = 2,
            WARNING = 3,
            ERROR = 4,
            FATAL = 5
        }
        #region Common LOG DETAILS
      private  Dictionary<string, string> GlobalDiagnosticsContext;
       #endregion
        public void SetFileName(string Filename, bool append = true)
        {
            InitGlobalparamsForLog();
            log_fle_path = Filename;
            string msg = log_fle_path + " is created.";
            if (!System.IO.File.Exists(log_fle_path))
                append = false;
            if (!append)
                WriteLine(System.DateTime.Now.ToString(datetimeFormat) + " " + msg, false);
            InitLogeHeader();
        }

        private void InitLogeHeader()
        {
            WriteLine("\n\n****************************************************************************************************************************", true);
        if (GlobalDiagnosticsContext.ContainsKey("Application") && GlobalDiagnosticsContext.ContainsKey("Version") && GlobalDiagnosticsContext.ContainsKey("ProcessFullpath") && GlobalDiagnosticsContext.ContainsKey("BuildTimestamp") && GlobalDiagnosticsContext.ContainsKey("OsName") && GlobalDiagnosticsContext.ContainsKey("MachineName"))
        {
            string logHeader = string.Format(" Logging started from: [{0}] \n Product Name: Evdeza Assist \n Application: {1} \n Version: {2} \n Process path: {3} \n BuildTimestamp: {4} \n Os Details: {5} \n Machine Name: {6}",
                DateTime.Today.ToString(datetimeFormat),
                GlobalDiagnosticsContext["Application"],
                GlobalDiagnosticsContext["Version"],
                GlobalDiagnosticsContext["ProcessFullpath"],
                GlobalDiagnosticsContext["BuildTimestamp"],
                GlobalDiagnosticsContext["OsName"],
                GlobalDiagnosticsContext["MachineName"]);
            WriteLine(logHeader, true);
            }
            WriteLine("****************************************************************************************************************************\n", true);
        }
        private void InitGlobalparamsForLog()
        {
            GlobalDiagnosticsContext = new Dictionary<string, string>();
            GlobalDiagnosticsContext.Add("Application", Assembly.GetExecutingAssembly().GetName().Name);
            GlobalDiagnosticsContext.Add("Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            GlobalDiagnosticsContext.Add("MachineName", Environment.MachineName);
            GlobalDiagnosticsContext.Add("ProcessFullpath", System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            OperatingSystem OS = Environment.OSVersion;
            string OsName = string.Format("Version:{0} - Name: {1} ", OS.VersionString, new Microsoft.VisualBasic.Devices.ComputerInfo().OSFullName);
            GlobalDiagnosticsContext.Add("OsName", OsName);
            DateTime BuildTime = File.GetCreationTime(Assembly.GetExecutingAssembly().Location);
            GlobalDiagnosticsContext.Add("BuildTimestamp", BuildTime.ToString());
        }
        public void Debug (string text,[CallerMemberName] string methodName = "", [CallerLineNumber]  int LineNumber = 0)
        {
            WriteFormattedLog(LogLevel.DEBUG, string.Format("Line No : {0} - {1}()   {2}" ,LineNumber,methodName, text));
        }
        public void Error(string text, [CallerMemberName] string methodName = "", [CallerLineNumber] int LineNumber = 0)
        {
            WriteFormattedLog(LogLevel.ERROR, string.Format("Line No : {0} - {1}()   {2}" ,LineNumber,methodName, text));
        }

        public void Fatal(string text, [CallerMemberName] string methodName = "", [CallerLineNumber] int LineNumber = 0)
        {
            WriteFormattedLog(LogLevel.FATAL, string.Format("Line No : {0} - {1}()   {2}" ,LineNumber,methodName, text));
        }

        public void Info(string text, [CallerMemberName] string methodName = "", [CallerLineNumber] int LineNumber = 0)
        {
            WriteFormattedLog(LogLevel.INFO, string.Format("Line No : {0} - {1}()   {2}" ,LineNumber,methodName, text));
        }


        public void Trace(string text, [CallerMemberName] string methodName = "", [CallerLineNumber] int LineNumber = 0)
        {
            WriteFormattedLog(LogLevel.TRACE, string.Format("Line No : {0} - {1}()   {2}" ,LineNumber,methodName, text));
        }

        public void Warning(string text, [CallerMemberName] string methodName = "", [CallerLineNumber] int LineNumber = 0)
        {
            WriteFormattedLog(LogLevel.WARNING, string.Format("Line No : {0} - {1}()   {2}" ,LineNumber,methodName, text));
        }

        private void WriteLine(string text, bool append = true)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    return;
                lock (fileLock)
                {
                    using (StreamWriter outputFile = new StreamWriter(log_fle_path, append, Encoding.UTF8))
                    {
                        outputFile.WriteLine(text);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred in LOG : " + ex.Message);
            }
        }

        private void WriteFormattedLog(LogLevel level, string text)
        {
            string LogHeader;
            string p_dd = DateTime.Now.ToString(datetimeFormat);
            string p_hh = DateTime.Now.ToString("hh:mm:ss:ffff");
            string ex_pid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            switch (level)
            {
                case LogLevel.TRACE:
                    LogHeader = p_dd + " " + p_hh + " |" + ex_pid + "| [TRACE]   ";
                    break;
                case LogLevel.INFO:
                    LogHeader = p_dd + " " + p_hh + " |" + ex_pid + "| [INFO]    ";
                    break;
                case LogLevel.DEBUG:
                    LogHeader = p_dd + " " + p_hh + " |" + ex_pid + "| [DEBUG]   ";
                    break;
                case LogLevel.WARNING:
                    LogHeader = p_dd + " " + p_hh + " |" + ex_pid + "| [WARNING] ";
                    break;
                case LogLevel.ERROR:
                    LogHeader = p_dd + " " + p_hh + " |" + ex_pid + "| [ERROR]   ";
                    break;
                case LogLevel.FATAL:
                    LogHeader = p_dd + " " + p_hh + " |" + ex_pid + "| [FATAL]   ";
                    break;
                default:
                    LogHeader = p_dd + " " + p_hh;
                    break;
            }
            
                WriteLine(LogHeader + text, true);
        }
    }
}
