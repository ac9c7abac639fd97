/*
 * Routes log calls through a single ILogger instance onto Serilog's static Log and prefixes each
 * message with the calling class, member and source line. Instance is created when the type loads,
 * and CreateLogger builds a new one only when Instance is null. Nothing is written until
 * InitializeLogger configures the file sink and sets IsLoggerInitialized; before that, and after
 * DestroyLogger, every level method silently drops its message. The expected order is
 * InitializeLogger, then level calls, then DestroyLogger.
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
        public static ILogger Instance { get; private set; } = new Logger();
		/// <summary>
		/// Gate checked by every level method; only InitializeLogger sets it and only DestroyLogger
		/// clears it.
		/// </summary>
		private bool IsLoggerInitialized;

		public static bool CreateLogger()
		{
			if(Instance != null) { return true; }

			try
			{
                Instance = new Logger();
				return true;
			}
			catch (Exception exception)
			{
				MessageBox.Show($"ErrorMessage: {exception.Message}\nQuiting application", "Evdeza Assist - Unhandled exception");
			}
			return false;
        }

		public void InitializeLogger(string LogFile)
        {
			// The global minimum of Information overrides the sink's Verbose restriction, so Debug
			// calls produce no output. With no time-based rolling and rollOnFileSizeLimit false,
			// everything goes to one file, and the sink stops writing once that file reaches
			// 1073741824 bytes (1 GiB).
			Log.Logger = new LoggerConfiguration()
					.Enrich.WithProperty("ProcessId", Process.GetCurrentProcess().Id)
					.MinimumLevel.Information()
					.WriteTo.File(
						path: LogFile,
						restrictedToMinimumLevel: LogEventLevel.Verbose,
						outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} PID:{ProcessId} [{Level:u3}] {Message}{NewLine}{Exception}",
						rollingInterval: RollingInterval.Infinite,
						retainedFileCountLimit: 31,
						fileSizeLimitBytes: 1073741824,
						rollOnFileSizeLimit: false)
					.CreateLogger();
			IsLoggerInitialized = true;

            OperatingSystem OSInfo = Environment.OSVersion;
            PlatformID pid = OSInfo.Platform;
            Version version = OSInfo.Version;
            string OsDetails = $"{pid.ToString()} {version.ToString()}";
            // The build timestamp is the file system creation time of the running assembly's file.
            DateTime appBuildDateTime = new FileInfo(Assembly.GetExecutingAssembly().Location).CreationTime;

			Log.Information(
				$"\n" +
				$"========================================================================================================================================\n" +
				$"\t\t\tLogging started from: {DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss tt zzz")}\n" +
				$"\t\t\tProduct Name: {"Evdeza Assist"}\n" +
				$"\t\t\tApplication: {Assembly.GetExecutingAssembly().GetName().Name}\n" +
				$"\t\t\tVersion: {Assembly.GetExecutingAssembly().GetName().Version.ToString()}\n" +
				$"\t\t\tProcess path: {Process.GetCurrentProcess().MainModule.FileName}\n" +
				$"\t\t\tBuildTimestamp: {appBuildDateTime.ToString()}\n" +
				$"\t\t\tOs Details: {OsDetails}\n" +
				$"========================================================================================================================================\n");
		}

		public void DestroyLogger()
        {
            try
            {
                Log.Information("Destroying Logger. No more logs will be entered");
                Log.CloseAndFlush();
                IsLoggerInitialized = false;
            }
            catch (Exception exception)
            {
                Log.Fatal("Fatal Error: {StackTrace}", exception.StackTrace);
            }
        }

		private void GetCallerClassName(out string CallerClassName)
		{
			StackTrace stackTrace = new StackTrace();
			// Frame 0 is this method, 1 is InternalLogMessage, 2 is the public level method and 3
			// is its caller; if the stack is shallower, the null-conditional chain leaves the name
			// null.
			StackFrame frame = stackTrace.GetFrame(3);
			CallerClassName = frame?.GetMethod()?.DeclaringType?.Name;
		}

		private void InternalLogMessage(Action<string> LogLevel, string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
		{
		
			if (IsLoggerInitialized)
			{
				GetCallerClassName(out string CallerClassName);
				var MessageToLog = $"[{CallerClassName}:{CallerMemberName}(L:{CallerLineNumber})] {Message}";
				LogLevel(MessageToLog);
			}
		}

		public void Debug(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
		{
			InternalLogMessage(Serilog.Log.Debug, Message, CallerMemberName, CallerLineNumber);
		}

		public void Info(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
		{
			InternalLogMessage(Serilog.Log.Information, Message, CallerMemberName, CallerLineNumber);
		}

		public void Warning(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
		{
			InternalLogMessage(Serilog.Log.Warning, Message, CallerMemberName, CallerLineNumber);
		}

		public void Error(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
		{
			InternalLogMessage(Serilog.Log.Error, Message, CallerMemberName, CallerLineNumber);
		}

		public void Fatal(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0)
		{
			InternalLogMessage(Serilog.Log.Fatal, Message, CallerMemberName, CallerLineNumber);
		}
	}
}
