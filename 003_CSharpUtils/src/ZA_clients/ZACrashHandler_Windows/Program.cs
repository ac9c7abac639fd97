/*
 * Entry point of the crash handler process. It reads the value after -k (PipeKey) and after -ms
 * (the web server), sets up a log file named after the key, then takes a named mutex so that only
 * one handler runs per key. The first instance detects the proxy for the server, creates a
 * CrashHandler with the key and detector, and then blocks its main thread forever; a later
 * instance with the same key shows a message box and ends. The logger is created before the mutex
 * so that this refusal can still be logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using CSharpUtils.FileUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProxyDetector;

namespace CrashHandler
{
    public class Program
    {
        #region Properties

        /// <summary>
        /// Held for the life of the process; the finalizer releases it.
        /// </summary>
        private Mutex CrashHandlerMutex { get; set; }

        private bool IsLoggerCreatedSuccessfully { get; set; }

        #endregion

        #region Constructor

        private Program()
        {
            CrashHandlerMutex = null;
            IsLoggerCreatedSuccessfully = false;
        }

        #endregion

        #region Destructors

        /// <summary>
        /// Exceptions from releasing are written to the console and swallowed so that the finalizer
        /// itself never throws.
        /// </summary>
        ~Program()
        {
            try
            {
                CrashHandlerMutex?.ReleaseMutex();
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error: " + Ex.Message);
            }
        }

        #endregion

        #region Private Methods

        private bool CreateOneAppMutex(string PipeKey)
        {
            try
            {
                // Each distinct key gets its own mutex, so handlers for different keys can run
                // side by side.
                string MutexName = "VellaRaMutex" + PipeKey;
                bool CreateNew = false;
                // Asks for initial ownership; CreateNew is true only if this call created the
                // mutex, so a second process with the same key gets false. A failure to create it
                // also returns false.
                CrashHandlerMutex = new Mutex(true, MutexName, out CreateNew);
                return CreateNew;
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error: " + Ex.Message);
            }

            return false;
        }

        private void CreateLogger(string PipeKey)
        {
            try
            {
                // Records whether a logger instance exists; Main uses this to choose between
                // logging an exception and printing it to the console.
                IsLoggerCreatedSuccessfully = Logger.CreateLogger();
                string LogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\EvdezaAssist\\CrashHandlerLogs";
                if (!Directory.Exists(LogFolderPath))
                {
                    Directory.CreateDirectory(LogFolderPath);
                }
                // Older ZACrashHandler_* files in the folder are pruned through
                // FileHandler.DeleteOlderFiles before this run's file is created.
                FileHandler.DeleteOlderFiles(LogFolderPath, 50, "ZACrashHandler_*");
                // Example: key "abc" gives
                // ...\EvdezaAssist\CrashHandlerLogs\ZACrashHandler_abc.log under local application
                // data.
                string LogFile = LogFolderPath + "\\ZACrashHandler_" + PipeKey + ".log";
                Logger.Instance?.InitializeLogger(LogFile);
            }
            catch (Exception Ex)
            {
                MessageBox.Show("ErrorMessage: " + Ex.Message + "\n\nQuiting crash handler application", "Unhandled exception when creating logger");
            }
        }

        public static void Main(string[] args)
        {
            Program CrashHandlerInstance = new Program();
            try
            {
                string PipeKey = string.Empty;
                string WebServer = string.Empty;
                // Each flag takes the next argument as its value and a repeated flag keeps the
                // last one; a flag given as the final argument makes args[i + 1] throw, which the
                // catch below handles.
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].Equals("-k"))
                    {
                        PipeKey = args[i + 1];
                    }
                    else if (args[i].Equals("-ms"))
                    {
                        WebServer = args[i + 1];
                    }
                }
                CrashHandlerInstance.CreateLogger(PipeKey);
                if (CrashHandlerInstance.CreateOneAppMutex(PipeKey))
                {
                    ProxyDetector pDetector = new ProxyDetector();
                    pDetector.DetectProxy(WebServer);
                    // The reference to the new CrashHandler is not kept; the process stays alive
                    // only through the infinite sleep that follows.
                    new CrashHandler(PipeKey, pDetector);
                    //Keeps the crash handler application forever
                    Thread.Sleep(-1);
                }
                else
                {
                    MessageBox.Show("Crash handler for this session is already running", "Unable to create crash handler");
                    Logger.Instance?.Error("Unable to create one app mutex for " + PipeKey);
                }
            }
            catch (Exception Ex)
            {
                // Without a logger the exception is only printed to the console and Main returns.
                if (!CrashHandlerInstance.IsLoggerCreatedSuccessfully)
                {
                    Console.WriteLine("Error: " + Ex.Message);
                    return;
                }
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message);
            }
        }

        #endregion
    }
}
