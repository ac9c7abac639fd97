/*
 * Runs a named-pipe server that monitored processes connect to, keeps a record of each one, and
 * relaunches them when they exit without first announcing it. A listener thread hands every
 * connected pipe instance to its own asynchronous read loop. That loop splits the byte stream into
 * newline-terminated "COMMAND {json}" messages and dispatches them through HandleReceivedMessage.
 * Four concurrent dictionaries keyed by PID hold the shared state, and they are touched from read
 * continuations, Process.Exited callbacks and short-lived worker threads. An unexpected parent
 * exit stops all tracked processes and relaunches the parent, while an unexpected child exit waits
 * for a RELAUNCH_CONFIRM from the parent before relaunching; relaunches require a signature match
 * and carry an incremented -CrashRelaunchedCount argument.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CSharpUtils.HTTPClientUtils.HTTPClient;
using CSharpUtils.Logger;
using CSharpUtils.SignatureUtils;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using Newtonsoft.Json;

namespace CrashHandler
{
    /// <summary>
    /// Every method in this class wraps its body in a catch-all that logs the exception as Fatal. A
    /// failure inside a handler therefore ends that piece of work without reaching the pipe loop,
    /// the event source or the caller.
    /// </summary>
    public class CrashHandler
    {
        /// <summary>
        /// A message on the pipe is one of these words, a space, a JSON object and a newline.
        /// STARTED_MONITORING is the exception: it is written back bare as the reply to
        /// MONITOR_PROCESS. RELAUNCH_ACK_REQUIRED, MAXIMUM_RELAUNCH_LIMIT_REACHED and
        /// PROCESS_RELAUNCHED are also written by this class, and the rest are commands it reads.
        /// </summary>
        private const string StartedMonitoringCmd        = "STARTED_MONITORING";
        private const string MonitorProcessCmd           = "MONITOR_PROCESS";
        private const string ReportExceptionCmd          = "REPORT_EXCEPTION";
        private const string RestartProcessCmd           = "RESTART_PROCESS";
        private const string RelaunchAckRequiredCmd      = "RELAUNCH_ACK_REQUIRED";
        private const string MaximumRelaunchLimitReachedCmd = "MAXIMUM_RELAUNCH_LIMIT_REACHED";
        private const string RelaunchConfirmCmd          = "RELAUNCH_CONFIRM";
        private const string ProcessRelaunchedCmd        = "PROCESS_RELAUNCHED";
        private const string SendLogFilesCmd             = "SEND_LOG_FILES";
        private const string ProperEndCmd                = "PROPER_END";
        private const string StopAllCmd                  = "STOP_ME";
        private const string CloseCrashHandlerCmd        = "CLOSE_CRASH_HANDLER";
        private const string AddChildProcessCmd          = "ADD_CHILD_PROCESS";
        /// <summary>
        /// Built and configured by InitHTTPWrapper during construction, and used only by
        /// ProcessReportException to post reports.
        /// </summary>
        public HttpClientWrapper HttpClientWrapper { get; private set; }
        
        /// <summary>
        /// Base name only: the constructor appends the caller's key. Handlers started with
        /// different keys therefore listen on different pipes, and a client must use the same key
        /// to reach this one.
        /// </summary>
        private string                                CrashHandlerPipeName    { get; }         = "VellaRaPipe_";
        /// <summary>
        /// The pipe instance a monitored process connected through, keyed by that process's PID. It
        /// is filled only by MONITOR_PROCESS and emptied by Process_Exited and
        /// CloseActivePipeConnections. Messages to the parent are written through its entry here.
        /// </summary>
        private ConcurrentDictionary<int, NamedPipeServerStream> ActivePipesDictionary { get; } = new ConcurrentDictionary<int, NamedPipeServerStream>();
        /// <summary>
        /// Record of every process that sent MONITOR_PROCESS, keyed by PID; the entry flagged
        /// IsParentProcess is what GetParentProcessID returns. Because ProcessDetails is a struct,
        /// a change to a fetched value takes effect only after it is written back with the indexer.
        /// </summary>
        private ConcurrentDictionary<int, ProcessDetails>        ProcessDictionary     { get; } = new ConcurrentDictionary<int, ProcessDetails>();
        /// <summary>
        /// Processes registered by ADD_CHILD_PROCESS, grouped under the parent PID that is current
        /// at registration, or 0 when no parent is recorded. They are only stopped, never
        /// relaunched, and they have no pipe.
        /// </summary>
        private ConcurrentDictionary<int, List<Process>>         ChildProcessDictionary     { get; } = new ConcurrentDictionary<int, List<Process>>();
        /// <summary>
        /// Child records parked by RequestRelaunchAckFromParent until the parent answers with
        /// RELAUNCH_CONFIRM for that PID. TryRemove on confirmation means each parked relaunch is
        /// carried out at most once.
        /// </summary>
        private ConcurrentDictionary<int, ProcessDetails>        ProcessRelaunchDictionary     { get; } = new ConcurrentDictionary<int, ProcessDetails>();
        
        /// <summary>
        /// Snapshot of a monitored process: the MONITOR_PROCESS fields plus the executable path and
        /// Process object read when monitoring starts. IsProperEnd marks an exit as intended, and
        /// Process_Exited relaunches only when it is false. As a value type it is copied on every
        /// read from a dictionary.
        /// </summary>
        public struct ProcessDetails
        {
            public int    ProcessID                    { get; set; }
            public int    MaxNumberOfRelaunches        { get; set; }
            public int    CrashRelaunchedCount         { get; set; }
            public bool   IsParentProcess              { get; set; }
            public bool   IsCriticalChildProcess       { get; set; }
            public bool   IsProperEnd                  { get; set; }
            public string ProcessName                  { get; set; }
            public string ProcessLocation              { get; set; }
            public string CommandLine                  { get; set; }
            public Process Process                     { get; set; }

            public ProcessDetails(int ProcessID, int MaxNumberOfRelaunches, int CrashRelaunchedCount, bool IsParentProcess, bool IsCriticalChildProcess, bool IsProperEnd,string ProcessName, string ProcessLocation, string CommandLine, Process Process)
            {
                this.ProcessID = ProcessID;
                this.MaxNumberOfRelaunches = MaxNumberOfRelaunches;
                this.CrashRelaunchedCount = CrashRelaunchedCount;
                this.IsParentProcess = IsParentProcess;
                this.IsCriticalChildProcess = IsCriticalChildProcess;
                this.ProcessName = ProcessName;
                this.ProcessLocation = ProcessLocation;
                this.CommandLine = CommandLine;
                this.IsProperEnd = IsProperEnd;
                this.Process = Process;
            }
        }

        #region "Commands"
        /// <summary>
        /// Body of MONITOR_PROCESS. The properties have no setters, so Json.NET fills them through
        /// the constructor, matching parameter names to JSON keys. A missing key leaves its
        /// parameter at the type's default, such as 0 or false.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class MonitorProcess
        {
            public int    PID                    { get; }
            public bool   IsParent               { get; }
            public bool   IsCriticalChild        { get; }
            public int    MaxNumberOfRelaunches  { get; }
            public int    CrashRelaunchedCount   { get; }
            public string CommandLine            { get; }

            public MonitorProcess(int    PID,       bool IsParent,         bool IsCriticalChild,
                                  int    MaxNumberOfRelaunches,           int  CrashRelaunchedCount,
                                  string CommandLine)
            {
                this.PID = PID;
                this.IsParent = IsParent;
                this.IsCriticalChild = IsCriticalChild;
                this.MaxNumberOfRelaunches = MaxNumberOfRelaunches;
                this.CrashRelaunchedCount = CrashRelaunchedCount;
                this.CommandLine = CommandLine;
            }
        }

        /// <summary>
        /// Body of REPORT_EXCEPTION: Message is posted unchanged as a JSON body to the URL in
        /// Endpoint.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class ReportException
        {
            public int    PID     { get; }
            public string Endpoint{ get; }
            public string Message { get; }

            public ReportException(int PID, string Endpoint, string Message)
            {
                this.PID = PID;
                this.Endpoint = Endpoint;
                this.Message = Message;
            }
        }
        
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class RestartProcess
        {
            public int PID { get; }

            public RestartProcess(int PID)
            {
                this.PID = PID;
            }
        }
        
        /// <summary>
        /// Serialized with Formatting.None after the command word, producing for example
        /// RELAUNCH_ACK_REQUIRED {"PID":1234,"ProcessName":"app"} followed by a newline. The parked
        /// relaunch proceeds only once a RELAUNCH_CONFIRM naming this PID arrives from the parent.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class RelaunchAckRequired
        {
            public int    PID         { get; }
            public string ProcessName { get; }

            public RelaunchAckRequired(int PID, string ProcessName)
            {
                this.PID = PID;
                this.ProcessName = ProcessName;
            }
        }
        
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class MaximumRelaunchLimitReached
        {
            public int    PID         { get; }
            public string ProcessName { get; }

            public MaximumRelaunchLimitReached(int PID, string ProcessName)
            {
                this.PID = PID;
                this.ProcessName = ProcessName;
            }
        }

        /// <summary>
        /// ProcessToBeRelaunchedID is the PID of the exited child as sent in RELAUNCH_ACK_REQUIRED.
        /// ConfirmationSentByProcessID must equal the current parent PID, or the confirmation is
        /// ignored.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class RelaunchConfirm
        {
            public int ProcessToBeRelaunchedID     { get; }
            public int ConfirmationSentByProcessID { get; }

            public RelaunchConfirm(int ProcessToBeRelaunchedID, int ConfirmationSentByProcessID)
            {
                this.ProcessToBeRelaunchedID = ProcessToBeRelaunchedID;
                this.ConfirmationSentByProcessID = ConfirmationSentByProcessID;
            }
        }

        /// <summary>
        /// PID and name of the freshly started process, not of the one that exited; sent to the
        /// parent once the new process has a main window.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class ProcessRelaunched
        {
            public int    PID        { get; }
            public string ProcessName { get; }

            public ProcessRelaunched(int PID, string ProcessName)
            {
                this.PID = PID;
                this.ProcessName = ProcessName;
            }
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class SendLogFiles
        {
            public int    PID         { get; }
            public string LogFilePath { get; }

            public SendLogFiles(int PID, string LogFilePath)
            {
                this.PID = PID;
                this.LogFilePath = LogFilePath;
            }
        }
        
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class ProperEnd
        {
            public int PID { get; }

            public ProperEnd(int PID)
            {
                this.PID = PID;
            }
        }

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class StopAll
        {
            public int PID { get; }

            public StopAll(int PID)
            {
                this.PID = PID;
            }
        }
        
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class CloseCrashHandler
        {
            public int PID { get; }

            public CloseCrashHandler(int PID)
            {
                this.PID = PID;
            }
        }
        
        /// <summary>
        /// PID of a running process that is to be stopped together with the others. It gets no
        /// pipe, no ProcessDetails record and no relaunch.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private sealed class AddChildProcess
        {
            public int PID { get; }

            public AddChildProcess(int PID)
            {
                this.PID = PID;
            }
        }
        #endregion
        
        /// <summary>
        /// PipeKey completes the pipe name, and the proxy settings configure the HTTP client. If
        /// anything throws here, the error is only logged and the listener thread may never start,
        /// leaving an object that accepts no connections.
        /// </summary>
        public CrashHandler(string PipeKey, ProxyDetector ProxyDetector)
        {
            try
            {
                CrashHandlerPipeName = CrashHandlerPipeName + PipeKey;

                InitHTTPWrapper(ProxyDetector.ProxySettings);

                // A new Thread is a foreground thread by default, and CreatePipe loops until an
                // exception escapes it. This thread therefore keeps the host process alive, which
                // is why the shutdown paths end with Environment.Exit.
                Thread AcceptPipeConnectionThread = new Thread(CreatePipe);
                AcceptPipeConnectionThread.Start();
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, ".ctor");
            }
        }

        /// <summary>
        /// Starts an HTTP session either directly or through the detected proxy, passing user name
        /// and password only when the proxy needs them. If InitSession throws, the wrapper object
        /// still exists; ProcessReportException checks isHttpClientInstanceCreated before sending.
        /// </summary>
        private void InitHTTPWrapper(ProxySettings ProxySettings)
        {
            try
            {
                HttpClientWrapper = new HttpClientWrapper();
                
                if (ProxySettings.IsDirectConnection)
                {
                    Logger.Instance?.Error($"Created Http client with direct connection", "InitHTTPWrapper");
                    HttpClientWrapper.InitSession(ClientType.DIRECT,"",0,"","");
                }
                else
                {
                    Logger.Instance?.Error($"Created Http client with proxy connection", "InitHTTPWrapper");
                    if (ProxySettings.IsProxyProtected)
                    {
                        HttpClientWrapper.InitSession(ClientType.PROXY,
                                                      ProxySettings.Host,ProxySettings.PortNumber,
                                                      ProxySettings.Username, ProxySettings.Password);
                    }
                    else
                    {
                        HttpClientWrapper.InitSession(ClientType.PROXY,
                                                      ProxySettings.Host, ProxySettings.PortNumber,
                                                      "", "");
                    }
                    
                }
                
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "InitHTTPWrapper");
            }
        }

        /// <summary>
        /// Accept loop run on the constructor's thread. Each iteration creates a fresh server
        /// instance of the same name, blocks until a client connects, hands it to
        /// HandleClientAsync, and loops to offer the next instance. MaxAllowedServerInstances
        /// removes the fixed cap on simultaneous instances, so several clients can stay connected
        /// at once.
        /// </summary>
        private void CreatePipe()
        {
            try
            {
                while (true)
                {
                    NamedPipeServerStream PipeServer = new NamedPipeServerStream(CrashHandlerPipeName,
                                                                                 PipeDirection.InOut,
                                                                                 NamedPipeServerStream.MaxAllowedServerInstances,
                                                                                 PipeTransmissionMode.Byte,
                                                                                 PipeOptions.Asynchronous);

                    try
                    {
                        PipeServer.WaitForConnection();

                        // Not awaited: the call returns to this loop at its first incomplete
                        // await. The read loop then continues on continuations while this thread
                        // goes back to WaitForConnection, and exceptions inside it are caught and
                        // logged there, not here.
                        HandleClientAsync(PipeServer);
                    }
                    catch (IOException Ex)
                    {
                        Logger.Instance?.Error("Pipe connection error: " + Ex.Message, "CreatePipe");
                        // A failed connection only disposes this instance, and the loop carries on
                        // with the next one. An exception thrown while constructing a server
                        // instance escapes to the outer catch and ends the accept loop for good.
                        PipeServer.Dispose();
                    }
                    catch (Exception Ex)
                    {
                        Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "CreatePipe");
                        PipeServer.Dispose();
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "CreatePipe");
            }
        }

        /// <summary>
        /// Reads from one client until the pipe reports it is disconnected, keeping any text after
        /// the last newline for the next read. Messages are handled one at a time and
        /// synchronously, so a slow command such as a restart holds up further reads from that
        /// client.
        /// </summary>
        private async Task HandleClientAsync(NamedPipeServerStream PipeServer)
        {
            try
            {
                byte[] MessageBytes = new byte[2048];
                string PendingMessage = string.Empty;
                while (PipeServer.IsConnected)
                {
                    int BytesRead = await PipeServer.ReadAsync(MessageBytes, 0, MessageBytes.Length);
                    if (BytesRead > 0)
                    {
                        // each message ends with a new line: a read may hold a part of one, or several
                        string[] Messages = (PendingMessage + Encoding.ASCII.GetString(MessageBytes, 0, BytesRead)).Split('\n');
                        // Example: with nothing pending, a read of "PROPER_END {"PID":7}\nREST"
                        // splits into two pieces. The first is handled, and "REST" becomes
                        // PendingMessage, to be prefixed to the next read. A read ending in a
                        // newline leaves an empty pending string.
                        PendingMessage = Messages[Messages.Length - 1];
                        Array.Clear(MessageBytes, 0, MessageBytes.Length);
                        
                        foreach (string Message in Messages.Take(Messages.Length - 1))
                        {
                            // Blank lines, such as those produced by two newlines in a row, are
                            // skipped.
                            if (!string.IsNullOrEmpty(Message))
                            {
                                HandleReceivedMessage(Message,PipeServer);
                            }
                        }
                    }
                }
                
            }
            catch (IOException Ex)
            {
                Logger.Instance?.Fatal("Client disconnected or error: " + Ex.Message, "HandleClientAsync");
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "HandleClientAsync");
            }
        }

        /// <summary>
        /// Splits a message into command word and JSON, then routes it by exact, case-sensitive
        /// comparison against the command constants. Any exception, such as malformed JSON or a PID
        /// that Process.GetProcessById cannot find, is logged and the message is dropped.
        /// </summary>
        private void HandleReceivedMessage(string Message, NamedPipeServerStream PipeServer)
        {
            try
            {
                string JSON;
                // The first group is greedy, so the split falls at the last whitespace that is
                // directly followed by '{' with a '}' after it. "RESTART_PROCESS {"PID":42}" gives
                // Command "RESTART_PROCESS" and JSON {"PID":42}. A line with no such part leaves
                // both groups empty, which lands in the unknown-command branch.
                Match  MessageObjectMatcher = Regex.Match(Message, @"(.*)\s(\{.*\})");
                string Command              = MessageObjectMatcher.Groups[1].Value.Trim();
                
                JSON = MessageObjectMatcher.Groups[2].Value;

                if (Command.Equals(MonitorProcessCmd))
                {
                    MonitorProcess ProcessDetails = JsonConvert.DeserializeObject<MonitorProcess>(JSON);
                    // Throws when no process has this PID, which ends the handling of this message
                    // before anything is recorded.
                    Process RunningProcess = Process.GetProcessById(ProcessDetails.PID);

                    if (!RunningProcess.HasExited)
                    {
                        // EnableRaisingEvents must be set for the Exited event to be raised at
                        // all.
                        RunningProcess.EnableRaisingEvents =  true;
                        RunningProcess.Exited              += Process_Exited;
                        // TryAdd leaves an existing record for the same PID unchanged.
                        // MainModule.FileName is stored as the path that RelaunchProcess later
                        // signature-checks and starts.
                        ProcessDictionary.TryAdd(ProcessDetails.PID,
                                                 new ProcessDetails(ProcessDetails.PID, ProcessDetails.MaxNumberOfRelaunches, ProcessDetails.CrashRelaunchedCount, 
                                                                    ProcessDetails.IsParent, ProcessDetails.IsCriticalChild, false,
                                                                    RunningProcess.ProcessName, RunningProcess.MainModule.FileName, ProcessDetails.CommandLine, RunningProcess));
                        // Binding the pipe to the PID is what lets later code write to a specific
                        // process, notably the parent.
                        ActivePipesDictionary.TryAdd(ProcessDetails.PID, PipeServer);
                        byte[] StartedMonitoringMsgCmd = Encoding.ASCII.GetBytes(StartedMonitoringCmd + "\n");
                        // Acknowledgement written synchronously on the same pipe the request came
                        // in on.
                        PipeServer.Write(StartedMonitoringMsgCmd, 0, StartedMonitoringMsgCmd.Length);
                        
                        Logger.Instance?.Info(string.Format("{0} is being monitored. IsParent: {1}. IsCritialChild {2}. CurrentRelaunchedCount {3}. MaxRelaunchCount {4}",
                                                            RunningProcess.MainModule.ModuleName, ProcessDetails.IsParent,ProcessDetails.IsCriticalChild,ProcessDetails.CrashRelaunchedCount,ProcessDetails.MaxNumberOfRelaunches),
                                              "HandleReceivedMessage");
                    }
                }
                else if (Command.Equals(ReportExceptionCmd))
                {
                    // The HTTP post runs on its own thread, so waiting on the network does not
                    // stall this client's read loop.
                    Thread ReportExceptionThread = new Thread(() => ProcessReportException(JSON));
                    ReportExceptionThread.Start();
                }
                else if (Command.Equals(RestartProcessCmd))
                {
                    RestartProcess RestartDetails = JsonConvert.DeserializeObject<RestartProcess>(JSON);

                    if (ProcessDictionary.TryGetValue(RestartDetails.PID, out ProcessDetails ProcessDetails))
                    {
                        Logger.Instance?.Info(string.Format("{0} sent restart me. Parent status: {1}", ProcessDetails.ProcessName,ProcessDetails.IsParentProcess), "HandleReceivedMessage");
                        // StopProcess marks the record IsProperEnd before closing the process, so
                        // Process_Exited does not treat this exit as a crash. For a parent, that
                        // handler then stops the remaining tracked processes.
                        StopProcess(RestartDetails.PID);

                        // A child needs the parent's consent first, while a parent is started
                        // again at once. With UpdateCommandLine false, the parent keeps its stored
                        // command line and is not checked against its relaunch limit.
                        if (!ProcessDetails.IsParentProcess)
                        {
                            RequestRelaunchAckFromParent(ProcessDetails);
                        }
                        else
                        {
                            RelaunchProcess(ProcessDetails, false);    
                        }
                        
                    }
                }
                else if (Command.Equals(RelaunchConfirmCmd))
                {
                    RelaunchConfirm RelaunchConfirmDetails = JsonConvert.DeserializeObject<RelaunchConfirm>(JSON);

                    // Confirmations from any process other than the current parent are ignored.
                    // TryRemove consumes the parked entry, so a repeated confirmation finds
                    // nothing. Passing true makes RelaunchProcess increment the child's
                    // -CrashRelaunchedCount argument.
                    if ((RelaunchConfirmDetails.ConfirmationSentByProcessID == GetParentProcessID()) && 
                        ProcessRelaunchDictionary.TryRemove(RelaunchConfirmDetails.ProcessToBeRelaunchedID, out ProcessDetails ProcessDetails))
                    {
                        Logger.Instance?.Info("Parent gave relaunch ack for " + ProcessDetails.ProcessName, "HandleReceivedMessage");
                        RelaunchProcess(ProcessDetails, true);
                    }
                }
                else if (Command.Equals(ProperEndCmd))
                {
                    ProperEnd ProperEndDetails = JsonConvert.DeserializeObject<ProperEnd>(JSON);
                    
                    if (ProcessDictionary.TryGetValue(ProperEndDetails.PID, out ProcessDetails ProcessDetails))
                    {
                        // The struct copy is changed and then written back. Without the indexer
                        // assignment, the dictionary would keep IsProperEnd false and the coming
                        // exit would be relaunched.
                        ProcessDetails.IsProperEnd     = true;
                        ProcessDictionary[ProperEndDetails.PID] = ProcessDetails;
                    }
                    // For an unknown PID, ProcessDetails is the default value, so this log line
                    // shows an empty name and False.
                    Logger.Instance?.Info(String.Format("{0} sent proper end. Parent status: {1}", ProcessDetails.ProcessName,ProcessDetails.IsParentProcess), "HandleReceivedMessage");
                }
                else if (Command.Equals(SendLogFilesCmd))
                {
                    SendLogFiles SendLogFiles = JsonConvert.DeserializeObject<SendLogFiles>(JSON);
                }
                else if (Command.Equals(StopAllCmd))
                {
                    StopAll StopAll = JsonConvert.DeserializeObject<StopAll>(JSON);

                    if (ProcessDictionary.TryGetValue(StopAll.PID, out ProcessDetails ProcessDetails))
                    {
                        // A child that asks to stop everything is reported to the parent with
                        // MAXIMUM_RELAUNCH_LIMIT_REACHED before it is stopped. A parent is simply
                        // stopped, and its proper-end exit then leads Process_Exited to stop the
                        // remaining tracked processes.
                        if (!ProcessDetails.IsParentProcess)
                        {
                            InformMaxRelaunchCountReachedToParent(ProcessDetails);
                        }
                        
                        StopProcess(StopAll.PID);
                    }
                    Logger.Instance?.Info(String.Format("{0} sent stop all. Parent status: {1}", ProcessDetails.ProcessName,ProcessDetails.IsParentProcess), "HandleReceivedMessage");
                }
                else if (Command.Equals(CloseCrashHandlerCmd))
                {
                    CloseCrashHandler ProcessToClose = JsonConvert.DeserializeObject<CloseCrashHandler>(JSON);
                    if (ProcessDictionary.TryGetValue(ProcessToClose.PID, out ProcessDetails ProcessDetails))
                    {
                        Logger.Instance?.Info(string.Format("{0} sent close crash handler. Parent status: {1}.", ProcessDetails.ProcessName,ProcessDetails.IsParentProcess), "HandleReceivedMessage");
                        // Only the parent can shut the handler down; the same command from any
                        // other process is logged and otherwise ignored. Environment.Exit is
                        // needed because the foreground listener thread would otherwise keep this
                        // process running.
                        if (ProcessDetails.IsParentProcess)
                        {
                            StopProcess(ProcessToClose.PID);
                            CloseActivePipeConnections();
                            Environment.Exit(0);
                        }
                    }
                }
                else if (Command.Equals(AddChildProcessCmd))
                {
                    AddChildProcess AddChildProcessDetails = JsonConvert.DeserializeObject<AddChildProcess>(JSON);
                    // GetProcessById throws for a PID that is not running, and the message is then
                    // dropped in the catch below.
                    Process RunningProcess = Process.GetProcessById(AddChildProcessDetails.PID);

                    if (RunningProcess != null && !RunningProcess.HasExited)
                    {
                        RunningProcess.EnableRaisingEvents =  true;
                        RunningProcess.Exited              += ChildProcess_Exited;
                        // The list is stored under the parent PID found at this moment, and
                        // ChildProcess_Exited looks it up the same way.
                        if (ChildProcessDictionary.TryGetValue(GetParentProcessID(), out List<Process> ChildProcesses))
                        {
                            ChildProcesses.Add(RunningProcess);        
                        }
                        else
                        {
                            ChildProcesses = new List<Process> {RunningProcess};
                            ChildProcessDictionary.TryAdd(GetParentProcessID(), ChildProcesses);
                        }
                        
                    }
                }
                else
                {
                    // Covers misspelled commands and lines that did not match the command-and-JSON
                    // pattern; for the latter, Command is empty.
                    Logger.Instance?.Error("Unkown command received: " + Command, "HandleReceivedMessage");
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "HandleReceivedMessage");
            }
        }

        /// <summary>
        /// Runs on the thread started for REPORT_EXCEPTION. The response code and body filled in by
        /// the call are not examined afterwards.
        /// </summary>
        private void ProcessReportException(string JSON)
        {
            try
            {
                ReportException ExceptionDetails = JsonConvert.DeserializeObject<ReportException>(JSON);

                if (!HttpClientWrapper.isHttpClientInstanceCreated)
                {
                    Logger.Instance?.Error("HttpClientWrapper.isHttpClientInstanceCreated is false: " +  HttpClientWrapper.getHttpExceptionMsgStr(), "ProcessReportException");
                }
                else
                {
                    int    responseCode        = 400;
                    string strOutputResponse   = string.Empty;

                    HttpClientWrapper.SendRequestForPost(ExceptionDetails.Endpoint, ExceptionDetails.Message, ref responseCode, ref strOutputResponse, POST_TYPE.JSON);
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "ProcessReportException");
            }
        }

        /// <summary>
        /// Disconnects, closes and removes every recorded pipe; ConcurrentDictionary allows entries
        /// to be removed while it is being enumerated. Pipe instances still waiting for a client,
        /// and the accept loop itself, are not touched.
        /// </summary>
        private void CloseActivePipeConnections()
        {
            try
            {
                foreach (KeyValuePair<int, NamedPipeServerStream> KeyValuePair in ActivePipesDictionary)
                {
                    if (KeyValuePair.Value.IsConnected)
                    {
                        KeyValuePair.Value.Disconnect();
                    }
                    KeyValuePair.Value.Close();
                    ActivePipesDictionary.TryRemove(KeyValuePair.Key, out NamedPipeServerStream _);
                }
                Logger.Instance?.Info("Closed all active connections", "CloseActivePipeConnections");
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "CloseActivePipeConnections");
            }
        }

        /// <summary>
        /// Starts a new instance of a tracked executable. With UpdateCommandLine true, as for crash
        /// relaunches, a parent at its limit ends the whole handler, and otherwise the command line
        /// gets an incremented -CrashRelaunchedCount. With false, the process is started as
        /// recorded. The new process is not added to any dictionary here; it is tracked only once a
        /// MONITOR_PROCESS for its new PID arrives. This call blocks until RetrieveMainHandle
        /// returns.
        /// </summary>
        private void RelaunchProcess(ProcessDetails ProcessDetails, bool UpdateCommandLine)
        {
            try
            {
                if (UpdateCommandLine)
                {
                    // The count compared here is the one received in MONITOR_PROCESS, plus any
                    // increments from critical-child relaunches below. Example:
                    // MaxNumberOfRelaunches 3 with CrashRelaunchedCount 3 shuts everything down,
                    // while a count of 2 lets the relaunch go ahead. MessageBox.Show blocks until
                    // the user closes it, so Environment.Exit runs only after that.
                    if ((ProcessDetails.CrashRelaunchedCount == ProcessDetails.MaxNumberOfRelaunches) && ProcessDetails.IsParentProcess)
                    {
                        StopAllProcesses();
                        CloseActivePipeConnections();
                        Logger.Instance?.Info("Closed all process and quit crash handler since parent process(" + ProcessDetails.ProcessName + ") reached crash limit", "RelaunchProcess");
                        MessageBox.Show(ProcessDetails.ProcessName + " has reached maximum relaunch count. Kindly contact customer support at support@helpdesk.example",
                                        ProcessDetails.ProcessName + " keeps crashing", MessageBoxButton.OK);
                        Environment.Exit(0);
                    }

                    bool     AnyUpdationDone = false;
                    // Rebuilds the command line token by token. Empty tokens from repeated spaces
                    // are dropped, each kept token is followed by one space, and the value after
                    // "-CrashRelaunchedCount" is replaced by that value plus one. Example: "-mode
                    // full -CrashRelaunchedCount 2" becomes "-mode full -CrashRelaunchedCount 3 ".
                    string[] RelevantCmdLines  = ProcessDetails.CommandLine.Split(' ');
                    StringBuilder UpdatedCmdLineBuilder = new StringBuilder();
                    for (int Index = 0 ; Index < RelevantCmdLines.Length ; Index++)
                    {
                        string RelevantCmd = RelevantCmdLines[Index];

                        if (!string.IsNullOrEmpty(RelevantCmd))
                        {
                            if (RelevantCmd.Equals("-CrashRelaunchedCount"))
                            {
                                // A value that does not parse becomes 0 and is therefore written
                                // as 1. If the flag is the last token, reading Index + 1 throws
                                // and the relaunch is abandoned in the catch below. Index++ skips
                                // the old value.
                                int.TryParse(RelevantCmdLines[Index + 1], out int UpdatedCrashLaunchedCount);
                                UpdatedCrashLaunchedCount++;
                                UpdatedCmdLineBuilder.Append($"{RelevantCmd} {UpdatedCrashLaunchedCount} ");
                                Index++;
                                AnyUpdationDone = true;
                            }
                            else
                            {
                                UpdatedCmdLineBuilder.Append(RelevantCmd + " ");
                            }
                        }
                    }

                    // When the flag is absent, the record's own count is incremented and appended;
                    // for example, a count of 0 adds "-CrashRelaunchedCount 1 ". The pre-increment
                    // changes only this local copy, which is not written back to any dictionary.
                    if (!AnyUpdationDone)
                    {
                        UpdatedCmdLineBuilder.Append($"-CrashRelaunchedCount {++ProcessDetails.CrashRelaunchedCount} ");
                    }

                    ProcessDetails.CommandLine = UpdatedCmdLineBuilder.ToString();
                }

                // A critical child's relaunch raises the parent's stored CrashRelaunchedCount by
                // one, and that is the value the parent's own limit check above compares. The
                // record is rebuilt and stored because the dictionary indexer returns a copy, so a
                // struct property cannot be changed in place.
                if (ProcessDetails.IsCriticalChildProcess)
                {
                    int ParentProcessID = GetParentProcessID();
                    ProcessDictionary.TryGetValue(ParentProcessID, out ProcessDetails ParentProcess);
                    ProcessDictionary[ParentProcessID] = new ProcessDetails(ParentProcess.ProcessID, ParentProcess.MaxNumberOfRelaunches, ParentProcess.CrashRelaunchedCount + 1,
                                                                            ParentProcess.IsParentProcess, ParentProcess.IsCriticalChildProcess,ParentProcess.IsProperEnd,
                                                                            ParentProcess.ProcessName, ParentProcess.ProcessLocation, ParentProcess.CommandLine,
                                                                            ParentProcess.Process);
                }

                // The executable at the recorded path must pass SignatureUtils.IsSignatureMatch.
                // Otherwise nothing is started and the failure is only logged.
                if (!SignatureUtils.IsSignatureMatch(ProcessDetails.ProcessLocation))
                {
                    Logger.Instance?.Error("Signature check failed for " + ProcessDetails.ProcessName + ".", "RelaunchProcess");
                }
                else
                {
                    Process RelaunchedProcess = Process.Start(new ProcessStartInfo(ProcessDetails.ProcessLocation, ProcessDetails.CommandLine));
                    RetrieveMainHandle(RelaunchedProcess);
                    Logger.Instance?.Info(ProcessDetails.ProcessName + " has been relaunched", "RelaunchProcess");
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "RelaunchProcess");
            }
        }

        /// <summary>
        /// Waits until the started process shows a main window or exits, then sends the current
        /// parent the new PID with PROCESS_RELAUNCHED. WaitForInputIdle throws for a process
        /// without a message loop; the catch logs it and the parent is not told. The 5 ms polling
        /// has no time limit. When the parent itself is being relaunched, its records were already
        /// removed in Process_Exited, so there is normally no parent pipe to write to.
        /// </summary>
        public void RetrieveMainHandle(Process RelaunchedProcess)
        {
            try
            {
                RelaunchedProcess.WaitForInputIdle();
                while (RelaunchedProcess.MainWindowHandle == IntPtr.Zero && !RelaunchedProcess.HasExited)
                {
                    // Refresh discards the Process object's cached information, so
                    // MainWindowHandle is read again on each pass.
                    RelaunchedProcess.Refresh();
                    Thread.Yield();
                    Thread.Sleep(5);
                }

                if (ActivePipesDictionary.TryGetValue(GetParentProcessID(), out NamedPipeServerStream ParentPipeStream))
                {
                    ProcessRelaunched   CrashedRelaunchedProcess    = new ProcessRelaunched(RelaunchedProcess.Id, RelaunchedProcess.ProcessName);
                    string         CrashRelaunchedProcessJSON   = ProcessRelaunchedCmd + " " + JsonConvert.SerializeObject(CrashedRelaunchedProcess, Formatting.None);
                    byte[]         CrashRelaunchedProcessBytes  = Encoding.ASCII.GetBytes(CrashRelaunchedProcessJSON + "\n");
                            
                    ParentPipeStream.Write(CrashRelaunchedProcessBytes, 0, CrashRelaunchedProcessBytes.Length);
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "RetrieveMainHandle");
            }
        }

        /// <summary>
        /// Stops one tracked process. It first marks the record IsProperEnd so Process_Exited will
        /// not relaunch it. It then escalates from CloseMainWindow with a one-second wait, to
        /// taskkill, and finally to Process.Kill. An unknown PID is logged and ignored. The record
        /// stays in ProcessDictionary until Process_Exited removes it.
        /// </summary>
        private void StopProcess(int ProcessID)
        {
            try
            {
                if (!ProcessDictionary.TryGetValue(ProcessID, out ProcessDetails ProcessDetails))
                {
                    Logger.Instance?.Error($"The process {ProcessID} was not found when trying to stop it", "StopProcess");
                    return;
                }

                ProcessDetails.IsProperEnd = true;
                ProcessDictionary[ProcessID] = ProcessDetails;
                if (!ProcessDetails.Process.HasExited)
                {
                    ProcessDetails.Process.CloseMainWindow();
                    if (!ProcessDetails.Process.WaitForExit(1000))
                    {
                        // /f forces termination, and /t includes the process's own child processes
                        // as well.
                        ProcessStartInfo KillProcessInfo = new ProcessStartInfo()
                                                           {
                                                               FileName        = "taskkill",
                                                               Arguments       = "/f /t /pid " + ProcessDetails.Process.Id,
                                                               UseShellExecute = false,
                                                               CreateNoWindow  = true
                                                           };
                        Process.Start(KillProcessInfo).WaitForExit();
                        if (!ProcessDetails.Process.HasExited)
                        {
                            // Last resort when taskkill did not end the process; WaitForExit
                            // without a timeout then blocks until the exit completes.
                            ProcessDetails.Process.Kill();
                            ProcessDetails.Process.WaitForExit();
                        }
                    }
                    
                    
                }
                Logger.Instance?.Info($"Stopped process {ProcessID}({ProcessDetails.Process.ProcessName})", "StopProcess");
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "StopProcess");
            }
        }

        /// <summary>
        /// Stops the ADD_CHILD_PROCESS entries first and clears their lists, then every process
        /// still in ProcessDictionary. That includes the parent unless it was already removed, as
        /// happens when this runs from Process_Exited. Each StopProcess marks its target
        /// IsProperEnd, so none of these exits is relaunched.
        /// </summary>
        private void StopAllProcesses()
        {
            try
            {
                foreach (KeyValuePair<int, List<Process>> ProcessesByParent in ChildProcessDictionary)
                {
                    // Iterates a copy because ChildProcess_Exited can remove entries from the same
                    // list while the children are being stopped.
                    ProcessesByParent.Value.ToList().ForEach(ChildProcess => { StopChildProcess(ChildProcess.Id); });
                    ProcessesByParent.Value.Clear();
                }
                
                ChildProcessDictionary.Clear();
                
                foreach (KeyValuePair<int, ProcessDetails> KeyValuePair in ProcessDictionary)
                {
                    StopProcess(KeyValuePair.Key);
                }                
                Logger.Instance?.Info("Stopped all processes", "StopAllProcesses");
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "StopAllProcesses");
            }
        }

        /// <summary>
        /// Returns the PID of the first ProcessDictionary entry flagged IsParentProcess, or 0 when
        /// none is flagged or the enumeration fails. A ConcurrentDictionary has no defined
        /// enumeration order, so with more than one flagged entry the result may be any of them.
        /// Callers use 0 as a key like any other, so lookups under it find nothing unless something
        /// was stored under 0.
        /// </summary>
        private int GetParentProcessID()
        {
            try
            {
                foreach (KeyValuePair<int, ProcessDetails> KeyValuePair in ProcessDictionary)
                {
                    if (KeyValuePair.Value.IsParentProcess)
                    {
                        return KeyValuePair.Key;
                    }    
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "GetParentProcessID");
            }

            return 0;
        }

        /// <summary>
        /// Writes MAXIMUM_RELAUNCH_LIMIT_REACHED with the child's PID and name to the parent's
        /// pipe. If the parent has no registered pipe, the call does nothing and logs nothing.
        /// </summary>
        private void InformMaxRelaunchCountReachedToParent(ProcessDetails ProcessDetails)
        {
            try
            {
                int ParentProcessID = GetParentProcessID();

                if (ActivePipesDictionary.TryGetValue(ParentProcessID, out NamedPipeServerStream ParentPipeStream))
                {
                    MaximumRelaunchLimitReached    LimitReachedProcess    = new MaximumRelaunchLimitReached(ProcessDetails.ProcessID, ProcessDetails.ProcessName);
                    string                         LimitReachedProcessJSON   = MaximumRelaunchLimitReachedCmd + " " + JsonConvert.SerializeObject(LimitReachedProcess, Formatting.None);
                    byte[]                         LimitReachedProcessBytes  = Encoding.ASCII.GetBytes(LimitReachedProcessJSON + "\n");
                            
                    ParentPipeStream.Write(LimitReachedProcessBytes, 0, LimitReachedProcessBytes.Length);
                    Logger.Instance?.Info("Not relaunching child process(" + ProcessDetails.ProcessName + ") since crash limit reached", "InformMaxRelaunchCountReachedToParent");
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "InformMaxRelaunchCountReachedToParent");
            }
        }

        /// <summary>
        /// Decides what happens after a child stops. At its limit, a critical child shuts down
        /// everything and ends the handler, while an ordinary child is reported to the parent and
        /// not relaunched. Below the limit, the record is parked in ProcessRelaunchDictionary and
        /// RELAUNCH_ACK_REQUIRED is sent; RelaunchProcess runs only when the matching
        /// RELAUNCH_CONFIRM arrives.
        /// </summary>
        private void RequestRelaunchAckFromParent(ProcessDetails ProcessDetails)
        {
            try
            {
                // Example: a child registered with MaxNumberOfRelaunches 2 and
                // CrashRelaunchedCount 2 takes this branch, while a count of 1 asks the parent for
                // consent.
                if (ProcessDetails.CrashRelaunchedCount == ProcessDetails.MaxNumberOfRelaunches)
                {
                    if (ProcessDetails.IsCriticalChildProcess)
                    {
                        StopAllProcesses();
                        CloseActivePipeConnections();
                        Logger.Instance?.Info("Closed all process and quit crash handler since critical process(" + ProcessDetails.ProcessName + ") reached crash limit", "RequestRelaunchAckFromParent");
                        MessageBox.Show(ProcessDetails.ProcessName + " has reached maximum relaunch count. Since it is a critical process, we cannot continue with the session. Kindly contact customer support @support@helpdesk.example",
                                        ProcessDetails.ProcessName + " keeps crashing", MessageBoxButton.OK);
                        Environment.Exit(0);
                    }
                    else
                    {
                        InformMaxRelaunchCountReachedToParent(ProcessDetails);
                    }
                    
                    return;
                }

                int ParentProcessID = GetParentProcessID();

                // Without a parent pipe nothing is parked or sent, so the child stays down.
                if (ActivePipesDictionary.TryGetValue(ParentProcessID, out NamedPipeServerStream ParentPipeStream))
                {
                    // TryAdd keeps the first parked record if the same PID is parked twice. The
                    // key is the exited child's PID, which RELAUNCH_CONFIRM must echo.
                    ProcessRelaunchDictionary.TryAdd(ProcessDetails.ProcessID, ProcessDetails);
                    RelaunchAckRequired    RelaunchAckRequired    = new RelaunchAckRequired(ProcessDetails.ProcessID, ProcessDetails.ProcessName);
                    string                 RelaunchAckRequiredJSON   = RelaunchAckRequiredCmd + " " + JsonConvert.SerializeObject(RelaunchAckRequired, Formatting.None);
                    byte[]                 RelaunchAckRequiredBytes  = Encoding.ASCII.GetBytes(RelaunchAckRequiredJSON + "\n");
                            
                    ParentPipeStream.Write(RelaunchAckRequiredBytes, 0, RelaunchAckRequiredBytes.Length);
                    Logger.Instance?.Info("Ack requested from parent to relaunch child process(" + ProcessDetails.ProcessName + ")", "RequestRelaunchAckFromParent");
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "RequestRelaunchAckFromParent");
            }
        }

        /// <summary>
        /// Handles the exit of a monitored process: it drops the process's pipe and record, then
        /// decides by two flags. A proper end of the parent stops all other processes, and a proper
        /// end of a child does nothing more. An unexpected parent exit stops everything and
        /// relaunches the parent with an incremented count, and an unexpected child exit asks the
        /// parent for consent.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            try
            {
                Process Process = (Process)sender;
                Process.Exited -= Process_Exited;

                // Once removed, the process can no longer be written to, so if it was the parent,
                // later notices find no parent pipe.
                if (ActivePipesDictionary.TryRemove(Process.Id, out NamedPipeServerStream PipeStream))
                {
                    PipeStream.Close();
                }
                else
                {
                    Logger.Instance?.Error("The process " + Process.ProcessName + " was not found in the active pipes dictionary when it exited", "Process_Exited");
                }

                // Removing the record first means the StopAllProcesses calls below do not try to
                // stop the process that has just exited, and GetParentProcessID no longer returns
                // it.
                if (ProcessDictionary.TryRemove(Process.Id, out ProcessDetails ProcessDetails))
                {
                    if (ProcessDetails.IsProperEnd)
                    {
                        if (ProcessDetails.IsParentProcess)
                        {
                            Logger.Instance?.Info(string.Format("Stopping all child processes since parent ended gracefully {0}", ProcessDetails.ProcessID), "Process_Exited");
                            StopAllProcesses();
                        }
                    }
                    else
                    {
                        if (ProcessDetails.IsParentProcess)
                        {
                            Logger.Instance?.Info(string.Format("Stopping all child processes and relaunching parent processs({0}) alone since it did not end gracefully {1}",ProcessDetails.ProcessName, ProcessDetails.ProcessID), "Process_Exited");
                            StopAllProcesses();

                            // Passing true applies the parent's limit check, so a parent at its
                            // limit ends the handler here instead of being started again.
                            RelaunchProcess(ProcessDetails, true);
                        }
                        else
                        {
                            Logger.Instance?.Info(string.Format("Relaunching child process({0}) alone since it did not end gracefully. ProcessID: {1}",ProcessDetails.ProcessName, ProcessDetails.ProcessID), "Process_Exited");
                            // The child's own count decides, in RequestRelaunchAckFromParent,
                            // whether it may be relaunched at all.
                            RequestRelaunchAckFromParent(ProcessDetails);
                        }
                    }
                }
                else
                {
                    Logger.Instance?.Error(string.Format("The process {0} of PID: {1} was not found in the collection when it exited", Process.ProcessName, Process.Id),"Process_Exited");
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "Process_Exited");
            }
        }

        /// <summary>
        /// Removes an exited ADD_CHILD_PROCESS entry from the current parent's list, and drops the
        /// list once it is empty, so StopAllProcesses does not try to stop it again. If the parent
        /// changed since registration, the lookup uses the new parent's PID and the list the entry
        /// sits in is left as it is.
        /// </summary>
        private void ChildProcess_Exited(object sender, EventArgs e)
        {
            try
            {
                Process Process = (Process)sender;
                Process.Exited -= ChildProcess_Exited;
                if (ChildProcessDictionary.TryGetValue(GetParentProcessID(), out List<Process> ChildProcesses))
                {
                    ChildProcesses.Remove(Process);
                    if (ChildProcesses.Count == 0)
                    {
                        ChildProcessDictionary.TryRemove(GetParentProcessID(), out List<Process> _);
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "ChildProcess_Exited");
            }
        }

        /// <summary>
        /// Same escalation as StopProcess, but for a PID without a ProcessDetails record. The
        /// process is looked up again with GetProcessById, which throws, and the error is logged,
        /// if the process has already ended.
        /// </summary>
        private void StopChildProcess(int ProcessID)
        {
            try
            {
                Process Process = Process.GetProcessById(ProcessID);
                Process.Exited -= ChildProcess_Exited;

                if (!Process.HasExited)
                {
                    Process.CloseMainWindow();
                    if (!Process.WaitForExit(1000))
                    {
                        ProcessStartInfo KillProcessInfo = new ProcessStartInfo()
                                                           {
                                                               FileName        = "taskkill",
                                                               Arguments       = "/f /t /pid " + ProcessID,
                                                               UseShellExecute = false,
                                                               CreateNoWindow  = true
                                                           };
                        Process.Start(KillProcessInfo).WaitForExit();
                        if (!Process.HasExited)
                        {
                            Process.Kill();
                            Process.WaitForExit();
                        }
                    }
                }
                Logger.Instance?.Info($"Stopped process {ProcessID}({Process.ProcessName})", "StopChildProcess");
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("\nFatal Error \n" + Ex.StackTrace + "\nError Message: " + Ex.Message, "StopChildProcess");
            }
        }
    }
}
