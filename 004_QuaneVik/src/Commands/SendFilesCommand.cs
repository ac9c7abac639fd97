/*
 * Sends local files to the remote client in numbered chunks over the gateway. Execute lets the
 * user pick files, and each becomes a permit request keyed by a generated FileID in
 * PermitsRequestedDictionary. An accepted permit (HandleAckAccpeted) wraps SendFileZBs in a new,
 * unstarted thread and queues it in SendingThreadsQueue, where one background consumer started in
 * the constructor runs the threads one at a time. While sending, each chunk installs a fresh
 * TaskCompletionSource that an FWD_FT_ACK in HandleProtocol completes, which paces the sender. UI
 * events are raised through DelegateThread.PerformAsUIThread, and a denial or CancelFileTransfer
 * clears the file from the shared dictionaries.
 */
using CSharpUtils;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.UnitsConvertingUtils;
using CSharpUtils.WebSocketUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;

namespace QuaneVik.ViewModels.Commands
{
    /// <summary>
    /// Each instance registers itself for permit-cancel and ack messages and starts its own queue
    /// consumer in the constructor.
    /// </summary>
    class SendFilesCommand : CommandBase, IProtocolConsumer
    {
        #region Events
        /// <summary>
        /// Carries FileID, file name, formatted size and a flag that every raise in this class sets
        /// to true.
        /// </summary>
        public event System.Action<long, string, string, bool> PermitRequested;
        public event System.Action<long> PermitAccepted;
        public event System.Action<long> PermitDenied;
        public event System.Action<long, bool> SendStarted;
        /// <summary>
        /// Carries FileID, a percentage from 0 to 100 and a flag that every raise sets to true.
        /// </summary>
        public event System.Action<long, int, bool> UpdatePercentage;
        #endregion

        #region Properties
        RemoteControlDetails RemoteControlDetails { get; set; }
        SessionDetails SessionDetails { get; set; }
        ProtocolHandler ProtocolHandler { get; set; }
        AgentDetails AgentDetails { get; set; }
        /// <summary>
        /// Holds FileID to local path from the moment a permit request is sent until sending starts
        /// (removed in SendFileZBs) or the customer denies it (removed in HandleProtocol).
        /// </summary>
        ConcurrentDictionary<long, string> PermitsRequestedDictionary = new ConcurrentDictionary<long, string>();
        /// <summary>
        /// Running counter added to the current millisecond to build FileIDs; it is
        /// pre-incremented, so the first request adds 1.
        /// </summary>
        long PermitsRequested { get; set; }
        /// <summary>
        /// Holds FileID to thread details from acceptance until the send finishes or is cancelled;
        /// it also serves as the lock object for swapping a file's ack source.
        /// </summary>
        readonly ConcurrentDictionary<long, ThreadDetails> SendFileZBsThreadDictionary = new ConcurrentDictionary<long, ThreadDetails>();
        /// <summary>
        /// Unbounded queue backed by a ConcurrentQueue, so accepted sends are started in the order
        /// they were accepted.
        /// </summary>
        BlockingCollection<ThreadDetails> SendingThreadsQueue { get; set; } = new BlockingCollection<ThreadDetails>(new ConcurrentQueue<ThreadDetails>());
        System.Threading.CancellationTokenSource _CancellationTokenSource { get; set; }
        /// <summary>
        /// Token for the consumer loop, taken from the source created in the constructor.
        /// </summary>
        System.Threading.CancellationToken CancelToken { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Blocks while the queue is empty and handles one item at a time. Cancelling the token
        /// makes GetConsumingEnumerable throw OperationCanceledException, which reaches the crash
        /// handler and ends the loop.
        /// </summary>
        async Task ProcessSendingThreadsQueues(System.Threading.CancellationToken CancelToken)
        {
            try
            {
                await Task.Delay(0);
                foreach (var SendingThread in SendingThreadsQueue.GetConsumingEnumerable(CancelToken))
                {
                    SendingThread.Thread.Start();
                    // Join holds the consumer until SendFileZBs returns, including its waits for
                    // acks, so no two files are sent at once.
                    SendingThread.Thread.Join();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// ProtocolHandler calls this for the two prefixes registered in RegisterHandler. Tokens
        /// are split on spaces with empty entries dropped, so the field indexes below count only
        /// non-empty tokens.
        /// </summary>
        public async void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                var ProtocolParts = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_FT_PERMIT_CANCEL))
                {
                    // In a permit cancel, token 5 is the file name; the notification is shown
                    // before the lookup, so it appears even for an unknown FileID.
                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, string.Format(System.Windows.Application.Current.Resources["Notify.CustomerDeniedFileTransfer"].ToString(), ProtocolParts[5]));
                    // Token 4 is the FileID; a malformed token leaves 0, and generated IDs are
                    // always at least 1, so the lookup then fails and is only logged.
                    long.TryParse(ProtocolParts[4], out long FileID);
                    // PermitDenied is raised whether or not the ID was still pending.
                    DelegateThread.PerformAsUIThread(() => PermitDenied?.Invoke(FileID));
                    if (PermitsRequestedDictionary.TryRemove(FileID, out string FilePath))
                        Logger.Instance?.Info($"Customer denied to accept file transfer request for file {ProtocolParts[5]} of id: {FileID}", "HandleProtocol");
                    else
                        Logger.Instance?.Info($"Unable to find permit denied file ID in PermitsRequestedDictionary: {FileID}", "HandleProtocol");
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.FWD_FT_ACK))
                {
                    // In an ack, token 3 is the FileID. Completing the stored source releases a
                    // sender blocked on it; TrySetResult does nothing if the source is already
                    // completed, and nothing happens while the source is still null before the
                    // first chunk.
                    long.TryParse(ProtocolParts[3], out long FileID);
                    if (SendFileZBsThreadDictionary.TryGetValue(FileID, out ThreadDetails ThreadDetails))
                    {
                        ThreadDetails.TaskCompletionSource?.TrySetResult(true);
                    }
                    else
                        Logger.Instance?.Info("Unable to find ack FileID in SendFileZBsThreadDictionary", "HandleProtocol");
                }
                else
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n", "HandleProtocol");
                await Task.Delay(0);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Expects at least two newline-separated lines and takes the FileID from the fourth
        /// space-separated token of the second line; unlike HandleProtocol, empty tokens are kept,
        /// so doubled spaces shift the index.
        /// </summary>
        public void HandleAckAccpeted(string Protocol)
        {
            try
            {
                var ProtocolParts = Protocol.Split(new char[] { '\n' });
                var FileDetailsAckTokens = ProtocolParts[1].Split(new char[] { ' ' });
                long.TryParse(FileDetailsAckTokens[3], out long FileID);

                // Only IDs still pending a permit start a send. A repeat acceptance that arrives
                // while the first is still queued fails the TryAdd below and is only logged.
                if (PermitsRequestedDictionary.ContainsKey(FileID))
                {
                    DelegateThread.PerformAsUIThread(() => PermitAccepted?.Invoke(FileID));
                    Logger.Instance.Info($"Permit accepted. FileID: {FileID}", "HandleAckAccpeted");
                    CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
                    // The thread is created but not started; the queue consumer starts it in its
                    // turn. Its own CancellationTokenSource lets CancelFileTransfer stop it while
                    // it is queued or running.
                    ThreadDetails ThreadDetails = new ThreadDetails(new Thread(() => SendFileZBs(FileID, CancellationTokenSource)), CancellationTokenSource);
                    if (SendFileZBsThreadDictionary.TryAdd(FileID, ThreadDetails))
                    {
                        if(!SendingThreadsQueue.TryAdd(ThreadDetails))
                        {
                            Logger.Instance?.Info($"Unable to add thread to SendingThreadsQueue of FileID: {FileID}", "HandleAckAccpeted");
                        }
                    }
                    else
                        Logger.Instance?.Info($"Unable to add thread to SendFileZBsThreadDictionary of FileID: {FileID}", "HandleAckAccpeted");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Runs on a queued thread. Checking cancellation first means a transfer cancelled while
        /// waiting in the queue exits without sending anything. Taking the path out of
        /// PermitsRequestedDictionary means a later denial for this ID no longer finds it.
        /// </summary>
        private void SendFileZBs(long FileID, CancellationTokenSource CancellationTokenSource)
        {
            try
            {
                if (!CancellationTokenSource.IsCancellationRequested)
                {
                    DelegateThread.PerformAsUIThread(() => SendStarted?.Invoke(FileID, true));
                    if (PermitsRequestedDictionary.TryRemove(FileID, out string FilePath))
                    {
                        if (File.Exists(FilePath))
                        {
                            FileInfo FileInfo = new FileInfo(FilePath);
                            string ZBHeader = string.Empty;
                            string ZBFooter = string.Empty;
                            long TotalLengthSent = 0;
                            long PacketDataLength = 0;
                            int DataLength = 40000;
                            int PacketIndex = 0;
                            // Ceiling division by the 40000-byte chunk size: a 100000-byte file
                            // gives 2 full chunks plus 1 for the 20000-byte remainder, so 3
                            // packets; an empty file gives 0.
                            int TotalPackets = (int)(FileInfo.Length / DataLength + ((FileInfo.Length % DataLength) == 0 ? 0 : 1));
                            byte[] Buffer = new byte[DataLength];

                            FileStream FileStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);

                            // Each pass either sizes and sends the next chunk or, once every byte
                            // has been counted as sent, does the final wait and exits;
                            // cancellation between passes leaves the loop without that wait.
                            while (!CancellationTokenSource.IsCancellationRequested)
                            {
                                if (FileInfo.Length > TotalLengthSent)
                                {
                                    // For the 100000-byte example the chunk sizes come out as
                                    // 40000, 40000 and 20000.
                                    if (FileInfo.Length - TotalLengthSent >= DataLength)
                                    {
                                        PacketDataLength = DataLength;
                                    }
                                    else
                                    {
                                        PacketDataLength = FileInfo.Length - TotalLengthSent;
                                    }
                                }
                                else
                                {
                                    // All bytes are out: this reads the ack source installed for
                                    // the last chunk, or proceeds at once when none exists (empty
                                    // file), and blocks the thread until an FWD_FT_ACK for this
                                    // FileID completes it.
                                    TaskCompletionSource<bool> tcs;
                                    lock (SendFileZBsThreadDictionary)
                                    {
                                        tcs = SendFileZBsThreadDictionary[FileID].TaskCompletionSource;
                                    }
                                    var Result = tcs == null || tcs.Task.Result;
                                    // If CancelFileTransfer has already removed the entry, the
                                    // final update is skipped.
                                    if (SendFileZBsThreadDictionary.TryRemove(FileID, out ThreadDetails ThreadDetails))
                                    {
                                        Logger.Instance.Info($"File sent: {FileID}", "SendFileZBs");
                                        // PacketIndex equals TotalPackets here, so this gives 100;
                                        // the zero check covers an empty file, where both are 0.
                                        var Percentage = TotalPackets == 0 ? 100 : (int)((double)PacketIndex/ TotalPackets * 100f);
                                        DelegateThread.PerformAsUIThread(() => UpdatePercentage?.Invoke(FileID, Percentage, true));
                                    }
                                    break;
                                }

                                List<byte> TotalBuffer = new List<byte>();

                                // Header fields in order: command, chunk length, two type markers,
                                // FileID, 0, 1-based packet index (pre-incremented here), total
                                // packets, byte offset before this chunk, file length and
                                // ClientID. For the second chunk of the 100000-byte example these
                                // are 40000, index 2, total 3 and offset 40000.
                                ZBHeader = $"{ProtocolDefinitions.CMD_ZB} {PacketDataLength} {ProtocolDefinitions.ZB_FT} {ProtocolDefinitions.ZB_FB} {FileID} 0 {++PacketIndex} {TotalPackets} {TotalLengthSent} {FileInfo.Length} {SessionDetails.ClientID}\n";
                                TotalBuffer.AddRange(Encoding.UTF8.GetBytes(ZBHeader));
                                TotalLengthSent = TotalLengthSent + PacketDataLength;

                                //send chunks
                                var DataBytesLength = FileStream.Read(Buffer, 0, (int)(PacketDataLength));
                                // Only the count Read returned is copied from the reused buffer.
                                TotalBuffer.AddRange(new ArraySegment<byte>(Buffer, 0, DataBytesLength));

                                // The footer repeats the FileID and packet index so the receiver
                                // can match it to its header.
                                ZBFooter = $"{ProtocolDefinitions.ZB_END_FT} {FileID} {PacketIndex}\n";
                                TotalBuffer.AddRange(Encoding.UTF8.GetBytes(ZBFooter));
                                // A fresh ack source is installed under the lock before the chunk
                                // is sent, so an ack that arrives immediately completes this
                                // chunk's source and is not lost.
                                TaskCompletionSource<bool> AckSource = new TaskCompletionSource<bool>();
                                lock (SendFileZBsThreadDictionary)
                                {
                                    SendFileZBsThreadDictionary[FileID].TaskCompletionSource = AckSource;
                                }
                                ProtocolHandler.SendBinaryProtocolToGateway(TotalBuffer);

                                // Waits for an ack only after every third packet that is not the
                                // last (3, 6, 9 and so on), so up to three chunks go out between
                                // waits; the last packet is awaited in the completion branch. The
                                // percentage is floored, so packet 3 of 10 gives 30.
                                if (PacketIndex < TotalPackets && PacketIndex % 3 == 0)
                                {
                                    var Result = AckSource.Task.Result;
                                    var Percentage = (int)((double)PacketIndex / TotalPackets * 100f);
                                    DelegateThread.PerformAsUIThread(() => UpdatePercentage?.Invoke(FileID, Percentage, true));
                                }
                            }
                            // Reached after either completion or cancellation, so the file handle
                            // is released in both cases.
                            FileStream.Dispose();

                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                Logger.Instance?.Info($"{FileID} cancelled while sending", "SendFileZBs");
                            }
                        }
                        else
                        {
                            // The file has disappeared since it was selected, so
                            // CancelFileTransfer tells the gateway to stop and drops the thread
                            // entry.
                            Logger.Instance?.Info($"{FileID} cancelled while sending since file not found", "SendFileZBs");
                            CancelFileTransfer(FileID);
                        }
                    }
                }
                else
                {
                    Logger.Instance?.Info($"{FileID} cancelled while waiting in send queue", "SendFileZBs");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// Sends FWD_FT_STOP with the FileID and 0, then removes the entry and cancels its token. A
        /// queued thread sees the cancellation when it starts and exits, and a running thread is
        /// aborted. The stop message is sent even for an unknown ID, which is only logged as an
        /// error.
        /// </summary>
        public void CancelFileTransfer(long FileID)
        {
            try
            {
                ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_FT_STOP} {FileID} 0");
                if (SendFileZBsThreadDictionary.TryRemove(FileID, out ThreadDetails ThreadDetails))
                {
                    ThreadDetails.CancellationTokenSource.Cancel();
                    if (ThreadDetails.Thread.IsAlive)
                        ThreadDetails.Thread.Abort();
                }
                else
                    Logger.Instance?.Error($"Unable to remove {FileID} from SendFileZBsThreadDictionary", "CancelFileTransfer");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// These are the two prefixes that HandleProtocol dispatches on.
        /// </summary>
        void RegisterHandler()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_FT_PERMIT_CANCEL, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_FT_ACK, this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        
        public void SendFileTransferPermitRequest(string FileName, long FileSize, string FilePath)
        {
            try
            {
                // Only the millisecond part of the current UTC time (0 to 999) is used; at
                // millisecond 250 with two earlier requests, FileID is 250 + 3 = 253.
                long ProtocolIDFromDateTime = DateTime.UtcNow.Millisecond;
                long FileID = ProtocolIDFromDateTime + (++PermitsRequested);
                Logger.Instance.Info($"Send file permit requested. FileID: {FileID}", "SendFileTransferPermitRequest");
                // The name is percent-encoded so that spaces in it cannot split the
                // space-separated fields.
                var EscapedFileName = Uri.EscapeDataString(FileName);
                var InneerProtocol = $"{ProtocolDefinitions.ZB_FT_PERMIT_FILE} {SessionDetails.ClientID} {FileID} {FileSize} {EscapedFileName}\n";
                // The outer header states the inner line's character count twice, along with the
                // ClientID and the fixed fields 1 1 0.
                var OuterProtocol = $"{ProtocolDefinitions.CMD_ZB} {InneerProtocol.Length} {ProtocolDefinitions.ZB_FT_PERMIT} {SessionDetails.ClientID} 1 1 0 {InneerProtocol.Length}\n";
                var EndFT = ProtocolDefinitions.ZB_END_FT + " " + SessionDetails.ClientID + " 1";

                // Outer header, inner line and end marker go out as one text message, with no
                // newline after the end marker.
                ProtocolHandler.SendProtocolToGateway(OuterProtocol + InneerProtocol + EndFT);

                // The path is recorded after sending; TryAdd keeps the first path if the same
                // FileID comes up again.
                PermitsRequestedDictionary.TryAdd(FileID, FilePath);
                DelegateThread.PerformAsUIThread(() => PermitRequested?.Invoke(FileID, FileName, UnitsConvertor.FormatBytes(FileSize), true));
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        #region Ctors
        public SendFilesCommand(RemoteControlDetails RemoteControlDetails, SessionDetails SessionDetails, ProtocolHandler ProtocolHandler, AgentDetails AgentDetails)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;
                this.SessionDetails = SessionDetails;
                this.ProtocolHandler = ProtocolHandler;
                this.AgentDetails = AgentDetails;
                RegisterHandler();
                _CancellationTokenSource?.Dispose();
                _CancellationTokenSource = new CancellationTokenSource();
                CancelToken = _CancellationTokenSource.Token;
                Task.Run(() => ProcessSendingThreadsQueues(CancelToken));
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion

        /// <summary>
        /// Per-file send state: a thread that may not have started yet, its cancellation source,
        /// and the ack source for the most recent chunk, which stays null until the first chunk is
        /// sent.
        /// </summary>
        private class ThreadDetails
        {
            #region Properties
            public Thread Thread { get; private set; }
            public CancellationTokenSource CancellationTokenSource { get; private set; }
            public TaskCompletionSource<bool> TaskCompletionSource { get; set; }
            #endregion

            #region Ctor
            public ThreadDetails(Thread Thread, CancellationTokenSource CancellationTokenSource)
            {
                try
                {
                    this.Thread = Thread;
                    this.CancellationTokenSource = CancellationTokenSource;
                }
                catch (Exception ex)
                {
                    CrashHandlerUtil.Instance?.HandleCrash(ex);
                }
            }
            #endregion
        }

        /// <summary>
        /// Shows a multi-select file dialog on the calling thread and sends one permit request for
        /// each chosen file that still exists; missing files are logged and skipped. Sending for
        /// each file begins only after its acceptance arrives.
        /// </summary>
        public override async void Execute(object parameter)
        {
            try
            {
                await Task.Delay(0);
                if (RemoteControlDetails.CheckIfControlAvailable(true))
                {
                    TrackFeatureEvent("");
                    Logger.Instance?.Info($"Send files clicked", "Execute");
                    OpenFileDialog OpenFileDialog = new OpenFileDialog()
                    {
                        Title = "Select a File",
                        Filter = "All Files (*.*)|*.*",
                        Multiselect = true
                    };
                    if (OpenFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        foreach (var SelectedFile in OpenFileDialog.FileNames)
                        {
                            if (System.IO.File.Exists(SelectedFile))
                            {
                                FileInfo fileInfo = new FileInfo(SelectedFile);
                                SendFileTransferPermitRequest(fileInfo.Name, fileInfo.Length, SelectedFile);
                            }
                            else
                            {
                                Logger.Instance?.Error("Chosen file not found: " + SelectedFile, "Execute");
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
