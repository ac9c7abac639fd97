/*
 * Connects this application to a separate crash handler process and exchanges commands with it
 * over a named pipe. CreateInstance builds the single shared instance from a pipe key, a web
 * server string and the process command line. The pipe key names the mutex, the pipe and the
 * handler's "-k" argument, so all processes with the same key share one crash handler. The usual
 * order is CreateInstance, then LaunchCrashHandlerProcess, then ConnectToPipe, then
 * InitiateAppMonitoring and the other requests. Each outgoing request is one ASCII line holding a
 * command word, a space and a compact JSON object, and incoming lines in the same form are turned
 * into events. Failures are logged and swallowed inside the methods, so they show up as false
 * returns or log entries instead of exceptions.
 */
using Newtonsoft.Json;
using CSharpUtils.SignatureUtils;
using System;
using System.Text;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.IO.Pipes;
using System.Security.Principal;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

namespace CSharpUtils.CrashHandlerUtil
{
    /// <summary>
    /// The constructor is private, so instances come only from CreateInstance, which stores the new
    /// one in _instance and replaces whatever was stored before.
    /// </summary>
    public class CrashHandlerUtil
    {
        // commands to be sent to CrashHandler
        private const string StartedMonitoringCmd = "STARTED_MONITORING";
        /// <summary>
        /// Sent by InitiateAppMonitoring; every command constant is the first word of a pipe line
        /// and is followed by one space and the JSON payload.
        /// </summary>
        private const string MonitorProcessCmd = "MONITOR_PROCESS";
        /// <summary>
        /// Sent by RequestReportException with the PID, endpoint and message of this process.
        /// </summary>
        private const string ReportExceptionCmd = "REPORT_EXCEPTION";
        /// <summary>
        /// Sent by RequestRestartProcess, carrying only this process's PID.
        /// </summary>
        private const string RestartProcessCmd = "RESTART_PROCESS";
        /// <summary>
        /// Received from the crash handler; HandleReceivedMessage matches it by prefix and raises
        /// RelaunchAckRequested.
        /// </summary>
        private const string RelaunchAckRequiredCmd = "RELAUNCH_ACK_REQUIRED";
        /// <summary>
        /// Received; HandleReceivedMessage matches it by prefix and raises
        /// HandleMaximumRelaunchLimitReached.
        /// </summary>
        private const string MaximumRelaunchLimitReachedCmd = "MAXIMUM_RELAUNCH_LIMIT_REACHED";
        /// <summary>
        /// Sent by RespondRelaunchConfirm, normally as the answer to a RELAUNCH_ACK_REQUIRED line.
        /// </summary>
        private const string RelaunchConfirmCmd = "RELAUNCH_CONFIRM";
        /// <summary>
        /// Received; HandleReceivedMessage matches it by prefix and raises HandleProcessRelaunched.
        /// </summary>
        private const string ProcessRelaunchedCmd = "PROCESS_RELAUNCHED";
        /// <summary>
        /// Sent by RequestSendLogFiles together with the log file path.
        /// </summary>
        private const string SendLogFilesCmd = "SEND_LOG_FILES";
        /// <summary>
        /// Sent by NotifyProperEnd.
        /// </summary>
        private const string ProperEndCmd = "PROPER_END";
        /// <summary>
        /// Sent by RequestStopAll; the text on the wire is STOP_ME, which differs from the
        /// constant's name.
        /// </summary>
        private const string StopAllCmd = "STOP_ME";
        /// <summary>
        /// Sent by RequestCloseCrashHandler.
        /// </summary>
        private const string CloseCrashHandlerCmd = "CLOSE_CRASH_HANDLER";
        /// <summary>
        /// Sent by InitiateChildProcessMonitoring, whose payload holds the child's PID instead of
        /// this process's.
        /// </summary>
        private const string AddChildProcessCmd = "ADD_CHILD_PROCESS";

        // instance of CrashHandlerUtil object to be used across application
        private static CrashHandlerUtil _instance;

        // events
        public event Action<Exception> ProcessExceptionStackTrace;
        /// <summary>
        /// Raised with the PID and ProcessName taken from a RELAUNCH_ACK_REQUIRED payload; a
        /// subscriber can answer through RespondRelaunchConfirm.
        /// </summary>
        public event Action<int, string> RelaunchAckRequested;
        /// <summary>
        /// Raised with the PID and ProcessName from a PROCESS_RELAUNCHED payload.
        /// </summary>
        public event Action<int, string> HandleProcessRelaunched;
        /// <summary>
        /// Raised with the PID and ProcessName from a MAXIMUM_RELAUNCH_LIMIT_REACHED payload.
        /// </summary>
        public event Action<int, string> HandleMaximumRelaunchLimitReached;

        // the number of relaunches already done, obtained as command line argument of the viewer/ifs process
        private int CrashRelaunchedCount { get; set; }

        // pipe client to communicate with crash handler process
        NamedPipeClientStream PipeClient { get; set; }

        // crash handler process
        private Process CrashHandlerProcess { get; set; }

        // one app mutex for crash handler process
        private Mutex CrashHandlerMutex { get; set; }

        // read buffer
        private byte[] ReadBuffer { get; set; }

        // read buffer length.
        private int bytesRead { get; set; }      

        // property to get instance of crash handler object
        public static CrashHandlerUtil Instance
        {
            get
            {
                // Stays null until CreateInstance has run.
                return _instance;
            }

        }

        // method to create new instance of crashhandler util 
        public static bool CreateInstance(string PipeKey, string WebServer, string CommandLine)
        {
            try
            {
                _instance = new CrashHandlerUtil(PipeKey, WebServer, CommandLine);
                // Instance is non-null whenever the constructor returns, because the constructor
                // catches its own errors; false comes from the catch below, for example when a
                // field initializer throws.
                return Instance != null;                
            }
            catch(Exception ex)
            {
                // Logging is skipped when no Logger instance exists, because of the
                // null-conditional call.
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "CreateInstance");
                return false;
            }
        }

        // unique key to communicate through pipe between processes for a particular application instance
        private string PipeKey { get; set; } = string.Empty;

        // web server lookup url
        private string WebServer { get; set; } = string.Empty;

        // command line arguments of viewer/ifs process
        private string CommandLine { get; set; } = "";

        // current process id, this would be used to identify type of process to CrashHandler
        private int CurrentProcessID { get; } = Process.GetCurrentProcess().Id;

        // crash handler executable name
        private string CrashHandlerEXEName { get; } = "VellaRa.exe";

        // crash handler pipe name
        private string CrashHandlerPipeName { get; } = "VellaRaPipe_";

        /// <summary>
        /// Takes the key, server and command line as given, and then reads the relaunch count out
        /// of the command line.
        /// </summary>
        private CrashHandlerUtil(string PipeKey, string WebServer, string CommandLine)
        {
            try
            {
                this.PipeKey = PipeKey;
                this.WebServer = WebServer;
                // Appends the key to the base pipe name so each application instance gets its own
                // pipe; LaunchCrashHandlerProcess passes the same key to the handler with "-k".
                CrashHandlerPipeName += PipeKey;
                this.CommandLine = CommandLine;
                // The count stays 0 unless a valid "-CrashRelaunchedCount" value is found below.
                CrashRelaunchedCount = 0;

                // Splits on single spaces only, so two spaces in a row produce an empty token, and
                // "-CrashRelaunchedCount  2" parses "" and gives 0.
                var splitCommandLine = CommandLine.Split(' ');
                // The bound stops one token early so that index + 1 is always valid; a flag given
                // as the last token is ignored. Example: "app.exe -CrashRelaunchedCount 2" finds
                // the flag at index 1 and parses "2".
                for (int index = 0; index < splitCommandLine.Length - 1; index++)
                {
                    if (splitCommandLine[index].Equals("-CrashRelaunchedCount"))
                    {
                        // A value that is not a number makes TryParse yield 0, which becomes the
                        // count.
                        int.TryParse(splitCommandLine[index + 1], out int relaunchedCount);
                        CrashRelaunchedCount = relaunchedCount;
                        // The first occurrence of the flag wins.
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                // A null CommandLine makes Split throw, and the error ends up here; the count then
                // stays 0.
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: ".ctor");
            }
        }

        // method to create one app mutex
        private bool CreateCrashHandlerOneAppMutex()
        {
            try
            {
                // The name combines a fixed prefix with PipeKey, so only processes using the same
                // key see each other's mutex.
                string CrashHandlerMutexName = "VellaRaMutex" + PipeKey;
                // initiallyOwned is true, and isCreated reports whether this call created the
                // named mutex (true) or opened one that already existed (false).
                CrashHandlerMutex = new Mutex(true, CrashHandlerMutexName, out bool isCreated);
                // Returns false if the mutex already existed.
                return isCreated;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                // A failure to create the mutex also returns false, which the caller treats the
                // same as a handler that is already running.
                return false;
            }
        }

        // method to launch VellaRa.exe
        public bool LaunchCrashHandlerProcess(string EXEPath)
        {
            try
            {
                // A false result means a mutex with this key already exists, so no second crash
                // handler is started and the launch counts as done.
                if (!CreateCrashHandlerOneAppMutex())
                {
                    Logger.Logger.Instance?.Info("Crash handler process already exists");
                    return true;
                }

                // This process gives up and discards the mutex right away, so the check above
                // finds an existing mutex only while some other process holds one with this name.
                CrashHandlerMutex.ReleaseMutex();
                CrashHandlerMutex.Dispose();
                CrashHandlerMutex.Close();
                CrashHandlerMutex = null;
                // Example: key "abc" and server "srv" give "-k abc -ms srv"; the values are not
                // quoted, so a space inside them splits the argument.
                string arguments = "-k " + PipeKey + " -ms " + WebServer;
                // The path is joined without a separator, so EXEPath has to end with one, for
                // example "C:\App\" followed by the executable name.
                string CrashHandlerPath = EXEPath + CrashHandlerEXEName;
                // The executable and its ".config" file must both be present.
                if (!File.Exists(CrashHandlerPath) || !File.Exists(CrashHandlerPath + ".config"))
                {
                    Logger.Logger.Instance?.Info(CrashHandlerEXEName + " or configuration does not exist at desired location.");
                    return false;
                }

                // The launch is refused when SignatureUtils reports that the executable's
                // signature does not match.
                if (!SignatureUtils.SignatureUtils.IsSignatureMatch(CrashHandlerPath))
                {
                    Logger.Logger.Instance?.Info("Signature check failed for " + CrashHandlerEXEName + ".");
                    return false;
                }

                var NewProcessInfo = new ProcessStartInfo(CrashHandlerPath)
                {
                    Arguments = arguments,
                    UseShellExecute = true,
                    CreateNoWindow = false
                };

                // Process.Start can return null when no new process was started, which is handled
                // below.
                CrashHandlerProcess = Process.Start(NewProcessInfo);               

                if (CrashHandlerProcess != null)
                {
                    // Without EnableRaisingEvents the Exited event would not be raised.
                    CrashHandlerProcess.EnableRaisingEvents = true;
                    // Process.Exited is raised on another thread, so CrashHandlerProcess can
                    // become null at any time.
                    CrashHandlerProcess.Exited += new EventHandler(CrashHandlerProcess_Exited); // assigning on exit event
                    return true;
                }
                else
                {
                    Logger.Logger.Instance?.Error(CrashHandlerEXEName + " couldn't be launched");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("\nFatal Error \n" + ex.StackTrace + "\nError Message: " + ex.Message);
                return false;
            }
        }

        // event raised when the crash handler process has exited
        private void CrashHandlerProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                // Only the reference is cleared; the pipe and its read loop are left as they are.
                CrashHandlerProcess = null;
                Logger.Logger.Instance?.Info("Crash handler process exited");
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("\nFatal Error \n" + ex.StackTrace + "\nError Message: " + ex.Message);
            }
        }

        // connect to crash handler named pipe
        public void ConnectToPipe()
        {
            try
            {
                // connect to crash handler named pipe, waiting at most 10 seconds for the crash handler to open it
                PipeClient = new NamedPipeClientStream(".", CrashHandlerPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                // Waits at most 10 seconds for the server end; on timeout the exception is logged
                // below and PipeClient stays assigned but not connected, so later sends only log
                // an error.
                PipeClient.Connect(10000);

                // initiate recieving messages from pipe.
                HandleRecievedMessagesAsync();
                // The read loop is started and not awaited: control comes back here once its first
                // read is pending, and the loop keeps running on its own afterwards.
                Logger.Logger.Instance?.Info("Connected to pipe successfully.");
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("\nFatal Error \n" + ex.StackTrace + "\nError Message: " + ex.Message);
            }           
        }

        // receive messages from pipe.
        private async Task HandleRecievedMessagesAsync()
        {
            try
            {
                // A message longer than 2048 bytes still arrives whole, because pendingMessage
                // joins it across several reads.
                ReadBuffer = new byte[2048];
                // Holds the unfinished tail of the last read until its closing newline arrives.
                string pendingMessage = string.Empty;

                while (PipeClient.IsConnected)
                {
                    // Only the first bytesRead bytes of the buffer are decoded below.
                    bytesRead = await PipeClient.ReadAsync(ReadBuffer, 0, ReadBuffer.Length);

                    if (bytesRead > 0)
                    {
                        // each message ends with a new line: a read may hold a part of one, or several
                        string[] messages = (pendingMessage + Encoding.ASCII.GetString(ReadBuffer, 0, bytesRead)).Split('\n');
                        // The last piece has no newline yet, so it is kept for the next read.
                        // Example: pending "" plus "A {..}\nB {" splits into ["A {..}", "B {"]; "A
                        // {..}" is handled and "B {" waits. Data ending in "\n" leaves an empty
                        // pending string.
                        pendingMessage = messages[messages.Length - 1];
                        Array.Clear(ReadBuffer, 0, ReadBuffer.Length);
                        // Stops one element short so the kept tail is not handled as a complete
                        // message.
                        for (int index = 0; index < messages.Length - 1; index++)
                        {
                            HandleReceivedMessage(messages[index]);
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                // A broken or closed pipe usually ends the loop here with an IOException.
                Logger.Logger.Instance?.Fatal(string.Format("{0} pipe disconnected or error: {1}", PipeClient, ex.Message));
            }
            catch (Exception ex)
            {
                // Any other error, including ObjectDisposedException after ClosePipe, also ends
                // the loop, so messages stop being read until ConnectToPipe is called again.
                Logger.Logger.Instance?.Fatal(string.Format("{0} pipe disconnected or error: {1}", PipeClient, ex.Message));
            }
            
        }

        // method to handle received messages from pipe
        private void HandleReceivedMessage(string Message)
        {
            try
            {
                // splitting command and json content from message.
                // example: MONITOR_PROCESS {"PID":10048,"IsParent":false,"IsCriticalChild":true,"MaxNumberOfRelaunches":3,"CommandLine":"LicenseInfo 4 true SingleSignOn"}
                // below regex obtains command and json content respectively.
                var match = Regex.Match(Message, @"(.*)\s(\{.*\})");
                // Group 1 is greedy, so the split falls on the last whitespace that is followed by
                // a "{ ... }" reaching to the end of the line. A line with no JSON, such as a bare
                // STARTED_MONITORING, gets an empty group, which only the branches that
                // deserialize would use.
                string JsonData = match.Groups[2].Value;

                // Commands are matched by prefix; a line starting with any other word is ignored
                // without logging.
                if (Message.StartsWith(StartedMonitoringCmd))
                {
                    Logger.Logger.Instance?.Info("Started monitoring ack recieved");
                }
                else if (Message.StartsWith(RelaunchAckRequiredCmd))
                {
                    // Json.NET fills the getter-only properties through the constructor, matching
                    // JSON keys to parameter names; a missing key leaves 0 or null.
                    var RelaunchData = JsonConvert.DeserializeObject<RelaunchAckRequired>(JsonData);

                    // request application's acknowledgment
                    RelaunchAckRequested?.Invoke(RelaunchData.PID, RelaunchData.ProcessName);
                    // Logged after the handlers have run, so the log entry follows whatever the
                    // subscriber did.
                    Logger.Logger.Instance?.Info(string.Format("Relaunch ack asked for {0} {1}", RelaunchData.PID, RelaunchData.ProcessName));
                }
                else if (Message.StartsWith(ProcessRelaunchedCmd))
                {
                    // Deserialized the same way as the relaunch acknowledgement above.
                    var ProcessRelaunchedData = JsonConvert.DeserializeObject<ProcessRelaunched>(JsonData);
                    HandleProcessRelaunched?.Invoke(ProcessRelaunchedData.PID, ProcessRelaunchedData.ProcessName);
                    Logger.Logger.Instance?.Info(string.Format("Process relaunched received. ProcessID: {0} ProcessName: {1}", ProcessRelaunchedData.PID, ProcessRelaunchedData.ProcessName));
                }
                else if (Message.StartsWith(MaximumRelaunchLimitReachedCmd))
                {
                    // Deserialized the same way as the relaunch acknowledgement above.
                    var MaximumRelaunchLimitReachedData = JsonConvert.DeserializeObject<MaximumRelaunchLimitReached>(JsonData);
                    HandleMaximumRelaunchLimitReached?.Invoke(MaximumRelaunchLimitReachedData.PID, MaximumRelaunchLimitReachedData.ProcessName);
                    Logger.Logger.Instance?.Info(string.Format("Maximum relaunch limit reached received. ProcessID: {0} ProcessName: {1}", MaximumRelaunchLimitReachedData.PID, MaximumRelaunchLimitReachedData.ProcessName));
                }

            }
            catch (Exception ex)
            {
                // Errors from parsing or from an event handler end up here too and are logged as
                // pipe errors, but the read loop goes on with the next line.
                Logger.Logger.Instance?.Fatal(string.Format("{0} pipe disconnected or error: {1}", PipeClient, ex.Message));
            }
        }
        
        // sends message to crash handler process.
        private void SendMessage(string Message)
        {
            try
            {
                // Messages sent before ConnectToPipe, or after the pipe drops, are not queued;
                // they are logged and lost.
                if (PipeClient != null && PipeClient.IsConnected)
                {
                    // The newline marks the end of a message, matching the split in
                    // HandleRecievedMessagesAsync; ASCII encoding turns characters outside ASCII,
                    // for example in paths, into "?".
                    byte[] bytes = Encoding.ASCII.GetBytes(Message + "\n");
                    PipeClient.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    Logger.Logger.Instance?.Error("Crash handler pipe disconnected. Unable to send message");
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("\nFatal Error \n" + ex.StackTrace + "\nError Message: " + ex.Message);
            }
        }

        // method to handle crash
        public void HandleCrash(Exception Exception = null, bool SendCrashReport = true)
        {
            try
            {
                // A null exception does nothing at all, and nothing is logged.
                if (Exception != null)
                {
                    Logger.Logger.Instance?.Fatal("\nFatal Error \n" + Exception.StackTrace + "\nError Message: " + Exception.Message);
                    // The method sends nothing over the pipe by itself; a report reaches the crash
                    // handler only if a subscriber of ProcessExceptionStackTrace sends one, for
                    // example through RequestReportException.
                    if (SendCrashReport)
                    {
                        ProcessExceptionStackTrace?.Invoke(Exception);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "HandleCrash");
            }
        }

        // method to initiate monitoring of application.
        public void InitiateAppMonitoring(bool IsParent, bool IsCriticalChild, int MaxNumberOfRelaunches)
        {
            try
            {
                // request crash handler to initiate monitoring
                var MonitoringInfo = new MonitorProcess(CurrentProcessID, IsParent, IsCriticalChild, MaxNumberOfRelaunches, CrashRelaunchedCount, CommandLine);
                // Json.NET writes the public properties in declaration order, for example
                // MONITOR_PROCESS
                // {"PID":10048,"IsParent":false,"IsCriticalChild":true,"MaxNumberOfRelaunches":3,"CrashRelaunchedCount":0,"CommandLine":"..."}.
                string jsonSerialised = MonitorProcessCmd + " " + JsonConvert.SerializeObject(MonitoringInfo, Formatting.None);

                // send msg to crash handler asking monitoring
                SendMessage(jsonSerialised);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("\nFatal Error \n" + ex.StackTrace + "\nError Message: " + ex.Message);
            }

        }

        // creates MonitorProcess class for serialisation
        private sealed class MonitorProcess
        {
            /// <summary>
            /// Property names become the JSON keys on the wire, so renaming one changes the message
            /// the crash handler receives.
            /// </summary>
            public int PID { get; }
            public bool IsParent { get; }
            public bool IsCriticalChild { get; }
            public int MaxNumberOfRelaunches { get; }
            /// <summary>
            /// The count read from this process's command line in the constructor.
            /// </summary>
            public int CrashRelaunchedCount { get; }
            public string CommandLine { get; }

            public MonitorProcess(int PID, bool IsParent, bool IsCriticalChild, int MaxNumberOfRelaunches, int CrashRelaunchedCount, string CommandLine)
            {
                this.PID = PID;
                this.IsParent = IsParent;
                this.IsCriticalChild = IsCriticalChild;
                this.MaxNumberOfRelaunches = MaxNumberOfRelaunches;
                this.CrashRelaunchedCount = CrashRelaunchedCount;
                this.CommandLine = CommandLine;
            }
        }

        // creates ReportException class for serialisation
        private sealed class ReportException
        {
            /// <summary>
            /// The JSON keys are PID, Endpoint and Message, taken from the property names.
            /// </summary>
            public int PID { get; }
            public string Endpoint { get; }
            public string Message { get; }

            public ReportException(int PID, string Endpoint, string Message)
            {
                this.PID = PID;
                this.Endpoint = Endpoint;
                this.Message = Message;
            }
        }

        // creates RestartProcess class for serialisation
        private sealed class RestartProcess
        {
            /// <summary>
            /// The only payload is the PID of the process to restart.
            /// </summary>
            public int PID { get; }

            public RestartProcess(int PID)
            {
                this.PID = PID;
            }
        }

        // creates RelaunchAckRequired class for deserialisation
        private sealed class RelaunchAckRequired
        {
            /// <summary>
            /// Deserialized from the incoming payload; the JSON keys "PID" and "ProcessName" bind
            /// to the constructor parameters of the same names, ignoring case.
            /// </summary>
            public int PID { get; }
            public string ProcessName { get; }

            public RelaunchAckRequired(int PID, string ProcessName)
            {
                this.PID = PID;
                this.ProcessName = ProcessName;
            }
        }

        // creates MaximumRelaunchLimitReached class for deserialisation
        private sealed class MaximumRelaunchLimitReached
        {
            /// <summary>
            /// Bound from JSON the same way as RelaunchAckRequired.
            /// </summary>
            public int PID { get; }
            public string ProcessName { get; }

            public MaximumRelaunchLimitReached(int PID, string ProcessName)
            {
                this.PID = PID;
                this.ProcessName = ProcessName;
            }
        }

        // creates RelaunchConfirm class for serialisation
        private sealed class RelaunchConfirm
        {
            /// <summary>
            /// Carries two ids: the process that is to be relaunched, and the sender, which is
            /// always CurrentProcessID.
            /// </summary>
            public int ProcessToBeRelaunchedID { get; }
            public int ConfirmationSentByProcessID { get; }

            public RelaunchConfirm(int ProcessToBeRelaunchedID, int ConfirmationSentByProcessID)
            {
                this.ConfirmationSentByProcessID = ConfirmationSentByProcessID;
                this.ProcessToBeRelaunchedID = ProcessToBeRelaunchedID;
            }
        }

        // creates ProcessRelaunched class for deserialisation
        private sealed class ProcessRelaunched
        {
            /// <summary>
            /// Bound from JSON the same way as RelaunchAckRequired.
            /// </summary>
            public int PID { get; }
            public string ProcessName { get; }

            public ProcessRelaunched(int PID, string ProcessName)
            {
                this.PID = PID;
                this.ProcessName = ProcessName;
            }
        }

        // creates Send LogFiles class for serialisation
        private sealed class SendLogFiles
        {
            /// <summary>
            /// The path is sent exactly as the caller passes it.
            /// </summary>
            public int PID { get; }
            public string LogFilePath { get; }

            public SendLogFiles(int PID, string LogFilePath)
            {
                this.PID = PID;
                this.LogFilePath = LogFilePath;
            }
        }

        // creats ProperEnd class for serialisation
        private sealed class ProperEnd
        {
            /// <summary>
            /// Only this process's PID is sent.
            /// </summary>
            public int PID { get; }

            public ProperEnd(int PID)
            {
                this.PID = PID;
            }
        }

        // creates StopAll class for serialisation
        private sealed class StopAll
        {
            /// <summary>
            /// Only the PID of the process making the request is sent.
            /// </summary>
            public int PID { get; }

            public StopAll(int PID)
            {
                this.PID = PID;
            }
        }

        // creates CloseCrashHandler class for serialisation
        private sealed class CloseCrashHandler
        {
            /// <summary>
            /// Only the PID of the process making the request is sent.
            /// </summary>
            public int PID { get; }

            public CloseCrashHandler(int PID)
            {
                this.PID = PID;
            }
        }

        // creates AddChildProcess class for serialisation
        private sealed class AddChildProcess
        {
            /// <summary>
            /// Holds the child's PID, which comes from the caller.
            /// </summary>
            public int PID { get; }

            public AddChildProcess(int PID)
            {
                this.PID = PID;
            }
        }

        // method to request report exception
        public void RequestReportException(string Endpoint, string Message)
        {
            try
            {
                // request crash handler to send crash report
                var CrashReport = new ReportException(CurrentProcessID, Endpoint, Message);
                // Example of the resulting line: REPORT_EXCEPTION
                // {"PID":1234,"Endpoint":"...","Message":"..."}.
                string jsonSerialised = ReportExceptionCmd + " " + JsonConvert.SerializeObject(CrashReport, Formatting.None);

                // send msg to crash handler asking to report exception
                SendMessage(jsonSerialised);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "RequestReportException");
            }
        }

        // requests crash handler to restart this process
        public void RequestRestartProcess()
        {
            try
            {
                // request crash handler to restart this process
                var procDetails = new RestartProcess(CurrentProcessID);
                // Produces RESTART_PROCESS {"PID":n}, where n is this process's id.
                string jsonSerialised = RestartProcessCmd + " " + JsonConvert.SerializeObject(procDetails, Formatting.None);

                // send msg to crash handler asking restart
                SendMessage(jsonSerialised);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "RequestRestartProcess");
            }


        }

        // responds confirm message to crash handler to relaunch process
        public void RespondRelaunchConfirm(int ProcessToBeRelaunchedID)
        {
            try
            {
                // The id to relaunch normally comes from a RelaunchAckRequested event, and this
                // process's id is added as the sender.
                var RelaunchConfirmationInfo = new RelaunchConfirm(ProcessToBeRelaunchedID, CurrentProcessID);
                string jsonSerialised = RelaunchConfirmCmd + " " + JsonConvert.SerializeObject(RelaunchConfirmationInfo, Formatting.None);

                // send msg to crash handler confirming relaunch
                SendMessage(jsonSerialised);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "RespondRelaunchConfirm");
            }
        }

        // request to crash handler process asking to send log files.
        public void RequestSendLogFiles(string LogFilePath)
        {
            try
            {
                // The path is passed on unchanged.
                var LogFilesSendInfo = new SendLogFiles(CurrentProcessID, LogFilePath);
                string jsonSerialised = SendLogFilesCmd + " " + JsonConvert.SerializeObject(LogFilesSendInfo, Formatting.None);

                // send msg to crash handler asking to upload file
                SendMessage(jsonSerialised);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "RequestSendLogFiles");
            }
        }

        // report to crash handler proper end of viewer/ifs process.
        public void NotifyProperEnd()
        {
            try
            {
                var EndSignalInfo = new ProperEnd(CurrentProcessID);
                // Produces PROPER_END {"PID":n}, where n is this process's id.
                string jsonSerialised = ProperEndCmd + " " + JsonConvert.SerializeObject(EndSignalInfo, Formatting.None);

                // send msg to crash handler process about proper end
                SendMessage(jsonSerialised);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "NotifyProperEnd");
            }
        }

        // requests crashandler to stop all the monitoring and end all the application processes
        public void RequestStopAll()
        {
            try
            {
                var StopAllInfo = new StopAll(CurrentProcessID);
                // Produces STOP_ME {"PID":n}, where n is this process's id.
                string jsonSerialised = StopAllCmd + " " + JsonConvert.SerializeObject(StopAllInfo, Formatting.None);

                // send msg to crash handler process asking to stop all
                SendMessage(jsonSerialised);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "RequestStopAll");
            }
        }

        // closes and disposes the pipe.
        public void ClosePipe()
        {
            try
            {
                // Closing the pipe makes the pending read fail, so the read loop logs an error and
                // ends. PipeClient keeps its reference, and later sends are refused.
                PipeClient?.Close();
                PipeClient?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "ClosePipe");
            }
        }

        // request to closes this crash handler process
        public void RequestCloseCrashHandler()
        {
            try
            {
                var CrashHandlerCloseInfo = new CloseCrashHandler(CurrentProcessID);
                // Produces CLOSE_CRASH_HANDLER {"PID":n}, where n is this process's id.
                string jsonSerialised = CloseCrashHandlerCmd + " " + JsonConvert.SerializeObject(CrashHandlerCloseInfo, Formatting.None);

                // send msg to crash handler process asking to close
                SendMessage(jsonSerialised);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "RequestCloseCrashHandler");
            }
        }

        // request crash handler to add child process for monitoring
        public void InitiateChildProcessMonitoring(int ProcessID)
        {
            try
            {
                // Uses the given child id instead of CurrentProcessID, so the crash handler learns
                // which other process to watch.
                var ChildProcessInfo = new AddChildProcess(ProcessID);
                string jsonSerialised = AddChildProcessCmd + " " + JsonConvert.SerializeObject(ChildProcessInfo, Formatting.None);

                // send msg to crash handler process asking to add child process for monitoring
                SendMessage(jsonSerialised);
            }
            catch (Exception ex)
            {
                Logger.Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\n" + "ErrorMessage: " + ex.Message, CallerMemberName: "InitiateChildProcessMonitoring");
            }
        }        
    }
}
