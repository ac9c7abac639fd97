/*
 * Wraps Serilog's global Log.Logger in a process-wide singleton exposed as ILogger.
 * InitializeLogger points Serilog at one log file and writes a startup banner with process,
 * assembly and OS details, and DestroyLogger flushes and closes it. Debug through Fatal all go
 * through InternalLogMessage, which drops the message unless InitializeLogger has run, then
 * prefixes it with the calling class, member and line. The shared state between these calls is the
 * IsLoggerInitialized flag plus Serilog's static logger, so InitializeLogger must be called before
 * any message is written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.File;

namespace CSharpUtils.Logger
{
    public class Logger : ILogger
    {
        #region Singleton

        /// <summary>
        /// Instance is already assigned by its initializer, so this returns true at once whenever
        /// Instance is non-null; the try block runs only if Instance is null, and a failing
        /// constructor shows a message box and yields false.
        /// </summary>
        public static bool CreateLogger()
        {
            if (Instance != null)
            {
                return true;
            }
            try
            {
                Instance = new Logger();
                return true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show("ErrorMessage: " + Ex.Message + "\nQuiting application", "Evdeza Assist - Unhandled exception");
            }
            return false;
        }

        /// <summary>
        /// Created when the class is first used, so Instance is usable before CreateLogger is
        /// called, but it writes nothing until InitializeLogger sets the flag.
        /// </summary>
        public static ILogger Instance { get; private set; } = new Logger();

        #endregion

        #region Private Fields

        /// <summary>
        /// Set after the Serilog file logger is built and cleared by DestroyLogger;
        /// InternalLogMessage checks it before every write.
        /// </summary>
        private bool IsLoggerInitialized;

        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces Serilog's global logger. The overall minimum level is Information, so Debug
        /// events are discarded even though the file sink itself allows Verbose. The size limit is
        /// 1073741824 bytes (2^30, 1 GiB), and because rollOnFileSizeLimit is false Serilog stops
        /// writing to the file once it reaches that size instead of starting a new one.
        /// </summary>
        public void InitializeLogger(string LogFile)
        {
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("ProcessId", Process.GetCurrentProcess().Id)
                .MinimumLevel.Information()
                .WriteTo.File(
                    path: LogFile,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} PID:{ProcessId} [{Level:u3}] {Message}{NewLine}{Exception}",
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    fileSizeLimitBytes: 1073741824L, // 1GB
                    rollingInterval: RollingInterval.Infinite,
                    rollOnFileSizeLimit: false,
                    shared: false,
                    retainedFileCountLimit: 31,
                    flushToDiskInterval: null)
                .CreateLogger();
            // Set only after Log.Logger points at the file sink, so wrapper calls never write to
            // the previous logger.
            IsLoggerInitialized = true;
            OperatingSystem osInfo = Environment.OSVersion;
            PlatformID platformId = osInfo.Platform;
            Version versInfo = osInfo.Version;
            string osDetails = platformId.ToString() + " " + versInfo.ToString();
            // Taken from the file system creation time of the assembly file at its current
            // location, not from anything stored inside the assembly.
            DateTime BuildTimestamp = new FileInfo(Assembly.GetExecutingAssembly().Location).CreationTime;
            // Written straight through Log.Information rather than the wrappers, so the banner
            // carries no caller prefix.
            Log.Information(string.Format(
                "\n========================================================================================================================================\n" +
                "\t\t\tLogging started from: {0}\n" +
                "\t\t\tProduct Name: Evdeza Assist\n" +
                "\t\t\tApplication: {1}\n" +
                "\t\t\tVersion: {2}\n" +
                "\t\t\tProcess path: {3}\n" +
                "\t\t\tBuildTimestamp: {4}\n" +
                "\t\t\tOs Details: {5}\n" +
                "========================================================================================================================================\n",
                DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss tt zzz"), Assembly.GetExecutingAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Version.ToString(),
        Process.GetCurrentProcess().MainModule.FileName, BuildTimestamp.ToString(), osDetails));
        }

        /// <summary>
        /// Logs a last line, then CloseAndFlush releases the file; the flag is cleared so later
        /// wrapper calls become silent no-ops.
        /// </summary>
        public void DestroyLogger()
        {
            try
            {
                Log.Information("Destroying Logger. No more logs will be entered");
                Log.CloseAndFlush();
                IsLoggerInitialized = false;
            }
            catch (Exception Ex)
            {
                Log.Fatal("Fatal Error: {StackTrace}", Ex.StackTrace);
            }
        }

        private void GetCallerClassName(out string CallerClassName)
        {
            // Frame 0 is this method, 1 is InternalLogMessage, 2 is the public level method (Info,
            // Error and so on), so frame 3 is the code that called the logger; adding or removing
            // a layer in that chain shifts which class gets reported.
            StackFrame CallerFrame = new StackTrace().GetFrame(3);
            // Each step is null-conditional, so a shorter stack or a method without a declaring
            // type gives a null name, which string.Format prints as empty.
            CallerClassName = CallerFrame?.GetMethod()?.DeclaringType?.Name;
        }

        #endregion

        #region Private Methods

        private void InternalLogMessage(Action<string> LogLevel, string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
        {
            if (IsLoggerInitialized)
            {
                GetCallerClassName(out string CallerClassName);
                string CompleteMessage = string.Format("[{0}:{1}(L:{2})] {3}", CallerClassName, CallerMemberName, CallerLineNumber, Message);
                LogLevel(CompleteMessage);
            }
        }

        #endregion

        #region Public Interface Methods

        /// <summary>
        /// With the Information minimum level set in InitializeLogger, these messages reach Serilog
        /// but are not written.
        /// </summary>
        public void Debug(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
        {
            InternalLogMessage(Log.Debug, Message, CallerMemberName, CallerLineNumber);
        }

        public void Info(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
        {
            InternalLogMessage(Log.Information, Message, CallerMemberName, CallerLineNumber);
        }

        public void Warning(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
        {
            InternalLogMessage(Log.Warning, Message, CallerMemberName, CallerLineNumber);
        }

        public void Error(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
        {
            InternalLogMessage(Log.Error, Message, CallerMemberName, CallerLineNumber);
        }

        public void Fatal(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
        {
            InternalLogMessage(Log.Fatal, Message, CallerMemberName, CallerLineNumber);
        }

        #endregion
    }
}
