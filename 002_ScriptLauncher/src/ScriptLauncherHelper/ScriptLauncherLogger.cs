/*
 * Appends timestamped lines to a log file kept in a fixed subfolder of either the all-users or the
 * per-user application-data folder. The constructor gathers process and machine details into a
 * dictionary, creates the folder and writes a banner header. Each public level method goes through
 * WriteFormattedLog, which builds a prefix from date, time, process ID, level and calling method.
 * WriteLine then opens the file, appends the text and closes it under a lock, once per line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace ScriptLauncherHelper
{
    public class ScriptLauncherLogger
    {
        const string FILE_EXT = ".log";
        const string datetimeFormat = "dd/MM/yyyy";
        /// <summary>
        /// Levels only choose the bracketed tag; none is filtered out, so every call is written.
        /// </summary>
        private enum LogLevel
        {
            TRACE,
            INFO,
            DEBUG,
            WARNING,
            ERROR,
            FATAL
        }

        /// <summary>
        /// Serializes file writes from threads that share this instance.
        /// </summary>
        private readonly object fileLock = new object();
        readonly string log_fle_path;
        readonly string user_path;

        private Dictionary<string, string> GlobalDiagnosticsContext;

        /// <summary>
        /// adminMode selects CommonApplicationData, which is shared across users, instead of the
        /// per-user LocalApplicationData.
        /// </summary>
        public ScriptLauncherLogger(bool append = false, bool adminMode = false)
        {
            InitGlobalparamsForLog();
            if (adminMode)
            {
                user_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            }
            else
            {
                user_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            }
            log_fle_path = user_path + @"\ZohoMeeting\log\ScriptLauncher.log";
            // Creates any missing intermediate folders and does nothing if they already exist; it
            // must run before the header write opens the file.
            Directory.CreateDirectory(user_path + @"\ZohoMeeting\log\");
            if (!File.Exists(log_fle_path))
            {
                append = false;
            }
            InitLogeHeader();
        }
        /// <summary>
        /// Fills the six keys the header reads. BuildTimestamp is the creation time of the assembly
        /// file on disk, so copying the file changes it.
        /// </summary>
        private void InitGlobalparamsForLog()
        {
            GlobalDiagnosticsContext = new Dictionary<string, string>();
            GlobalDiagnosticsContext.Add("Application", Assembly.GetExecutingAssembly().GetName().Name);
            GlobalDiagnosticsContext.Add("Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            GlobalDiagnosticsContext.Add("MachineName", System.Environment.MachineName);
            GlobalDiagnosticsContext.Add("ProcessFullpath", Process.GetCurrentProcess().MainModule.FileName);
            
            var osInfo = System.Environment.OSVersion;
            var osVersion = osInfo.VersionString;
            var osName = osInfo.ToString();
            string OsVersionInfo = string.Format("Version:{0} - Name:{1}", osVersion, osName);
            GlobalDiagnosticsContext.Add("OsName", OsVersionInfo);
            DateTime buildTimestamp = new FileInfo(Assembly.GetExecutingAssembly().Location).CreationTime;
            GlobalDiagnosticsContext.Add("BuildTimestamp", buildTimestamp.ToString());
        }
        /// <summary>
        /// Every header line is appended, so earlier runs stay in the file, set off by blank lines
        /// and star rules. The middle block is written only when all six keys exist, which
        /// InitGlobalparamsForLog provides.
        /// </summary>
        private void InitLogeHeader()
        {
            WriteLine("\n\n\n" +
"***************************************************************************************************************************\n", true);
            if (GlobalDiagnosticsContext.ContainsKey("Application") &&
                GlobalDiagnosticsContext.ContainsKey("Version") &&
                GlobalDiagnosticsContext.ContainsKey("ProcessFullpath") &&
                GlobalDiagnosticsContext.ContainsKey("BuildTimestamp") &&
                GlobalDiagnosticsContext.ContainsKey("OsName") &&
                GlobalDiagnosticsContext.ContainsKey("MachineName"))
            {
                var text = string.Format(" Logging started from: [{0}] \n Product Name: Evdeza Assist Script Launcher \n Application: {1} \n {2} \n Process path: {3} \n BuildTimestamp: {4} \n Os Details: {5} \n Machine Name: {6}",
                    DateTime.Today.ToString(datetimeFormat),
                    GlobalDiagnosticsContext["Application"],
                    GlobalDiagnosticsContext["Version"],
                    GlobalDiagnosticsContext["ProcessFullpath"],
                    GlobalDiagnosticsContext["BuildTimestamp"],
                    GlobalDiagnosticsContext["OsName"],
                    GlobalDiagnosticsContext["MachineName"]);
                WriteLine(text, true);
            }
            WriteLine("****************************************************************************************************************************\n", true);
        }
        /// <summary>
        /// Null or empty text writes nothing. Each call opens the file in UTF-8, writes the text
        /// plus a newline and closes it again, so nothing stays buffered between calls.
        /// </summary>
        private void WriteLine(String text, bool append = true)
        {
            if (String.IsNullOrEmpty(text))
            {
                return;
            }
            lock (fileLock)
            {
                using (var writer = new StreamWriter(log_fle_path, append, System.Text.Encoding.UTF8))
                {
                    writer.WriteLine(text);
                }
            }
        }
        /// <summary>
        /// Skipping three frames (GetMethodName, WriteFormattedLog, the public level method) lands
        /// on the code that called the logger. For example, when Main calls log.Error, frame 3 is
        /// Main. The line number is 0 when no symbol file is available.
        /// </summary>
        private string GetMethodName()
        {
            var stackFrame = new StackFrame(3, true);
            stackFrame.GetFileName();
            string lineNumber = (stackFrame.GetFileLineNumber()).ToString();
            string parentMethod = new StackTrace(3).GetFrame(0).GetMethod().Name;
            return string.Format("{0}() : {1}", parentMethod, lineNumber);
        }

        /// <summary>
        /// The prefix has the form "dd/MM/yyyy hh:mm:ss:ffff |pid| [LEVEL] [Method() : line]   ".
        /// "hh" is a 12-hour clock with no AM/PM marker.
        /// </summary>
        private void WriteFormattedLog(LogLevel level, string text)
        {
            string prefix, levelString;
            string _date = DateTime.Now.ToString(datetimeFormat);
            string _time = DateTime.Now.ToString("hh:mm:ss:ffff");
            string _method = GetMethodName();
            string _pid = Process.GetCurrentProcess().Id.ToString();

            switch (level)
            {
                case LogLevel.TRACE:
                    levelString = "[TRACE]";
                    prefix = _date + " " + _time + " " + "|" + _pid + "|" + " " + levelString + " " + "[" + _method + "]" + "   ";
                    break;
                case LogLevel.INFO:
                    levelString = "[INFO]";
                    prefix = _date + " " + _time + " " + "|" + _pid + "|" + " " + levelString + " " + "[" + _method + "]" + "   ";
                    break;
                case LogLevel.DEBUG:
                    levelString = "[DEBUG]";
                    prefix = _date + " " + _time + " " + "|" + _pid + "|" + " " + levelString + " " + "[" + _method + "]" + "   ";
                    break;
                case LogLevel.WARNING:
                    levelString = "[WARNING]";
                    prefix = _date + " " + _time + " " + "|" + _pid + "|" + " " + levelString + " " + "[" + _method + "]" + "   ";
                    break;
                case LogLevel.ERROR:
                    levelString = "[ERROR]";
                    prefix = _date + " " + _time + " " + "|" + _pid + "|" + " " + levelString + " " + "[" + _method + "]" + "   ";
                    break;
                case LogLevel.FATAL:
                    levelString = "[FATAL]";
                    prefix = _date + " " + _time + " " + "|" + _pid + "|" + " " + levelString + " " + "[" + _method + "]" + "   ";
                    break;
                default:
                    // Reached only for a value outside the six named levels and carries neither
                    // process ID nor tag.
                    prefix = _date + " " + _time + _method;
                    break;
            };
            WriteLine(prefix + text);
        }
        /// <summary>
        /// Debug, Error, Fatal, Info, Trace and Warning are one-line wrappers. Each must call
        /// WriteFormattedLog directly, so that the three-frame skip in GetMethodName finds the
        /// logger's caller.
        /// </summary>
        public void Debug(string text)
        {
            WriteFormattedLog(LogLevel.DEBUG, text);
        }
        public void Error(string text)
        {
            WriteFormattedLog(LogLevel.ERROR, text);
        }
        public void Fatal(string text)
        {
            WriteFormattedLog(LogLevel.FATAL, text);
        }
        /// <summary>
        /// Program routes all of its success, rejection and validation messages through this level.
        /// </summary>
        public void Info(string text)
        {
            WriteFormattedLog(LogLevel.INFO, text);
        }
        public void Trace(string text)
        {
            WriteFormattedLog(LogLevel.TRACE, text);
        }
        /// <summary>
        /// Uses the same file and prefix as the others, with the "[WARNING]" tag.
        /// </summary>
        public void Warning(string text)
        {
            WriteFormattedLog(LogLevel.WARNING, text);
        }
    }
}
