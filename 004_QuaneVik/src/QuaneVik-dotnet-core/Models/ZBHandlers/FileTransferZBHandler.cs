using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.FileUtils;
using CSharpUtils.Logger;
using CSharpUtils.UnitsConvertingUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using QuaneVik.Dialogs;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels.Commands;
using NotificationService = QuaneVik.Services.Notifications.NotificationService;

namespace QuaneVik.Models.ZBHandlers
{
    // Class to handle file transfer related ZB's
    public class FileTransferZBHandler
    {
        // Dictionary used to hold all transfered files
        public ConcurrentDictionary<long, TransferedFileDetails> TransferedFileDictionary { get; private set; } = new ConcurrentDictionary<long, TransferedFileDetails>();
        /// <summary>
        /// ZBData is cleared before each part is added, so it only ever holds the bytes of the
        /// latest part. The file on disk holds everything received so far.
        /// </summary>
        public class TransferedFileDetails
        {
            // Holds total number of parts expected
            public int TotalParts { get; set; }
            // Holds the number of parts received
            public int PartsReceived { get; set; }
            // Holds the total size of the file
            public long TotalSize { get; set; }
            // Holds the total size of the file received
            public long SizeReceived { get; set; }
            // Holds the file name
            public string FileName { get; set; }
            // Holds the full write path
            public string FullWritePath { get; set; }
            // Holds the file received in binary
            public List<byte> ZBData { get; set; }
            public TransferedFileDetails()
            {
                try
                {
                    TotalParts = 0;
                    PartsReceived = 0;
                    TotalSize = 0;
                    SizeReceived = 0;
                    FileName = String.Empty;
                    FullWritePath = String.Empty;
                    ZBData = new List<byte>();
                }
                catch (Exception exc)
                {
                    // Handle the crash
                    CrashHandlerUtil.Instance?.HandleCrash(exc);
                }
            }
        }

        // Event to notify that permit is requested
        public event Action<long, string, string/*Size*/, bool> PermitRequested;

        // Event to notify that permit is accpeted
        public event Action<long> PermitAccepted;

        // Event to notify that permit is denied
        public event Action<long> PermitDenied;

        // Event to notify that file is being received
        public event Action<long, bool> ReceiveStarted;

        // Event to indicate the download percentage
        public event Action<long, int, bool> UpdatePercentage;

        // Constructor
        public FileTransferZBHandler()
        {
            // If the folder cannot be created, the crash handler takes the exception and the
            // handler is still constructed. Later writes into the folder may then fail.
            try
            {
                // Create folder if not exist
                if (!Directory.Exists(FileHandler.DownloadsDirectoryPath))
                {
                    Directory.CreateDirectory(FileHandler.DownloadsDirectoryPath);
                }
            }
            catch (Exception exc)
            {
                // Handle the crash
                CrashHandlerUtil.Instance?.HandleCrash(exc);
            }
        }

        // Function to handle protocol relating to permit
        public void HandlePermitProtocol(string Protocol)
        {
            // Permit line fields by space-split index: 3 is the viewer client ID, 4 the file ID, 5
            // the size in bytes and 6 the URI-escaped file name. Escaping keeps spaces in the name
            // from adding fields. A line with fewer than 7 fields throws and lands in the catch.
            try
            {
                // Split the protocol
                string[] ProtocolSplit = Protocol.Split(' ');
                // Create file details object
                TransferedFileDetails TransferedFileDetails = new TransferedFileDetails();

                // Get the viewer client ID to direct
                long ViewerClientID;
                // A value that fails to parse leaves 0 here rather than stopping the permit.
                _ = long.TryParse(ProtocolSplit[3], out ViewerClientID);
                // Get the file ID
                long FileID;
                _ = long.TryParse(ProtocolSplit[4], out FileID);
                // Get the file size
                long FileSize;
                _ = long.TryParse(ProtocolSplit[5], out FileSize);
                // Get the file name
                string FileName = Uri.UnescapeDataString(ProtocolSplit[6]);
                // Update the file size
                TransferedFileDetails.TotalSize = FileSize;
                // Update the file name
                TransferedFileDetails.FileName = FileName;
                // Update the write path
                TransferedFileDetails.FullWritePath = GetWritePathInDownloads(TransferedFileDetails.FileName);
                // Check that the write path lies inside the downloads folder
                if (TransferedFileDetails.FullWritePath == null)
                {
                    // Log the error
                    Logger.Instance?.Error(String.Format("Invalid file name received for {0}", FileID));
                    // Send cancel ACK
                    SendPermitCancelAck(FileID);
                    return;
                }

                // Try to add the file details to the Dictionary
                if (TransferedFileDictionary.TryAdd(FileID, TransferedFileDetails))
                {
                    DelegateThread.PerformAsUIThread(() =>
                    {
                        // Call the event
                        PermitRequested?.Invoke(FileID, FileName, UnitsConvertor.FormatBytes(FileSize), false);
                    });
                    // Show the dialog
                    bool? DialogResult = new ReceiveFilePermit(FileName, UnitsConvertor.FormatBytes(FileSize), FileID)
                    {
                        Owner = Application.Current.MainWindow
                    }.ShowDialog();
                    // Check the dialog result
                    if (DialogResult == true)
                    {
                        // Send accept ACK
                        SendPermitAcceptAck(ViewerClientID, FileID, FileName);

                        // Notify permit accepted
                        DelegateThread.PerformAsUIThread(() =>
                        {
                            PermitAccepted?.Invoke(FileID);
                        });
                    }
                    else
                    {
                        // Send cancel ACK
                        SendPermitCancelAck(FileID);

                        // Notify permit denied
                        DelegateThread.PerformAsUIThread(() =>
                        {
                            PermitDenied?.Invoke(FileID);
                        });
                    }
                }
                else
                {
                    // Log the error
                    Logger.Instance?.Error(String.Format("Unable to add {0} from TransferedFileDictionary", FileID));
                }
            }
            catch (Exception exc)
            {
                // Handle the crash
                CrashHandlerUtil.Instance?.HandleCrash(exc);
            }
        }

        // Function to get the write path of a file inside the downloads folder, or null if it would lie outside
        private static string GetWritePathInDownloads(string FileName)
        {
            // The base always ends in a separator so the prefix check below cannot match a sibling
            // folder. Without it, "C:\Downloads2\a" would pass against "C:\Downloads".
            string BaseDirectory = Path.GetFullPath(FileHandler.DownloadsDirectoryPath);
            if (!BaseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) && !BaseDirectory.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                BaseDirectory += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves ".." segments. With base "C:\D\" and name "..\x", the result is
            // "C:\x", which fails the prefix check and returns null. A rooted name replaces the
            // base in Path.Combine and fails the same way.
            string FullPath = Path.GetFullPath(Path.Combine(BaseDirectory, FileName));
            return FullPath.StartsWith(BaseDirectory, StringComparison.OrdinalIgnoreCase) ? FullPath : null;
        }

        // Function to send permit accept ack
        void SendPermitAcceptAck(long ViewerClientID, long FileID, string FileName)
        {
            try
            {
                // Create file details ack
                string FileDetailsAck = String.Format("{0} {1} {2} {3} -1 {4}\n", ProtocolDefinitions.ZB_FT, ProtocolDefinitions.ZB_ID, ProtocolDefinitions.ZB_FILE, FileID, FileName);
                // Create file transfer header
                string FileTransferHeader = String.Format("{0} {1} {2} {3} {4} 1 1 0 {5}\n", ProtocolDefinitions.CMD_ZB, FileDetailsAck.Length, ProtocolDefinitions.ZB_FT, ProtocolDefinitions.ZB_ID, ViewerClientID, FileDetailsAck.Length);
                // Create file transfer tail
                string FileTransferTail = String.Format("{0} {1} 1", ProtocolDefinitions.ZB_END_FT, ViewerClientID);
                // Create Protocol
                string Protocol = FileTransferHeader + FileDetailsAck + FileTransferTail;

                // Send Protocol
                Task.Run(() =>
                {
                    ProtocolHandler.SendProtocolToGateway(Protocol);
                });
            }
            catch (Exception exc)
            {
                // Handle the crash
                CrashHandlerUtil.Instance?.HandleCrash(exc);
            }
        }

        // Function to send permit cancel ack
        void SendPermitCancelAck(long FileID)
        {
            try
            {
                // Create Protocol
                string Protocol = String.Format("{0} {1}", ProtocolDefinitions.FWD_FT_PERMIT_CANCEL, FileID);

                // Send Protocol
                Task.Run(() =>
                {
                    ProtocolHandler.SendProtocolToGateway(Protocol);
                });
            }
            catch (Exception exc)
            {
                // Handle the crash 
                CrashHandlerUtil.Instance?.HandleCrash(exc);
            }
        }

        // Function to handle file transfer related ZB's
        public void HandleFileZB(List<byte> ZBProtocol)
        {
            // The header is the bytes before the first LF and the part's payload follows it
            // directly. Only the first LF is used, because every branch returns after handling it.
            try
            {
                // Received file ZB. Lets check for end identifier
                int OffSetIndex = 0;
                for (int DataIndex = 0; DataIndex < ZBProtocol.Count; DataIndex++)
                {
                    // Check if LF character
                    if (ZBProtocol[DataIndex] == 10)
                    {
                        // Check if this is file transfer end identifier
                        if (Encoding.ASCII.GetString(ZBProtocol.GetRange(OffSetIndex, 9).ToArray()).StartsWith(ProtocolDefinitions.ZB_END_FT))
                        {
                            // End identifier, return
                            return;
                        }
                        else
                        {
                            // Parse the protocol
                            string[] ProtocolSplit = Encoding.ASCII.GetString(ZBProtocol.GetRange(OffSetIndex, DataIndex).ToArray()).Split(' ');
                            // Get the file ID
                            long FileID;
                            // Header fields: 1 is the part size, 4 the file ID, 6 the part number
                            // and 7 the total part count.
                            _ = long.TryParse(ProtocolSplit[4], out FileID);
                            // Get part size
                            long ZBSize;
                            _ = long.TryParse(ProtocolSplit[1], out ZBSize);
                            // Get part number
                            long PartNumber;
                            _ = long.TryParse(ProtocolSplit[6], out PartNumber);
                            // Get total parts
                            int TotalParts;
                            _ = int.TryParse(ProtocolSplit[7], out TotalParts);
                            // Get FileTransferDetails
                            TransferedFileDetails TransferedFileDetails = TransferedFileDictionary[FileID];
                            // Update the details
                            TransferedFileDetails.SizeReceived += ZBSize;
                            TransferedFileDetails.PartsReceived++;
                            // TotalParts is taken from every part's header, so the latest value
                            // wins.
                            TransferedFileDetails.TotalParts = TotalParts;
                            // Check if this is first part
                            if (PartNumber == 1)
                            {
                                // Delegate if needed
                                DelegateThread.PerformAsUIThread(() =>
                                {
                                    // Call the event
                                    ReceiveStarted?.Invoke(FileID, false);
                                });

                                // Delete file if exists
                                if (FileHandler.IfFileExists(TransferedFileDetails.FullWritePath))
                                {
                                    FileHandler.DeleteFile(TransferedFileDetails.FullWritePath);
                                }
                            }
                            // Clear ZBData
                            TransferedFileDetails.ZBData.Clear();
                            // Fill the actual data
                            TransferedFileDetails.ZBData.AddRange(ZBProtocol.GetRange(DataIndex + 1, (int)(ZBSize)));

                            // Check if this is last part and we received all parts
                            if (TransferedFileDetails.TotalParts == TransferedFileDetails.PartsReceived && TransferedFileDetails.TotalSize == TransferedFileDetails.SizeReceived)
                            {
                                // Send ACK
                                ProtocolHandler.SendProtocolToGateway(String.Format("{0} {1} {2} {3}", ProtocolDefinitions.FWD_FT_ACK, FileID, PartNumber, ZBSize));
                                // Save the file
                                if (FileHandler.AppendToFile(TransferedFileDetails.ZBData, TransferedFileDetails.FullWritePath))
                                {
                                    // Log the message
                                    Logger.Instance?.Error("File written to " + TransferedFileDetails.FullWritePath);
                                }
                                else
                                {
                                    // Log the error
                                    Logger.Instance?.Error("File transfered. But unable to write file to " + TransferedFileDetails.FullWritePath);
                                    // Show notification
                                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, String.Format(((string)(Application.Current.Resources["Notify.UnableToWriteReceivedFile"])), TransferedFileDetails.FileName), String.Empty);
                                }
                                // Calculate percentage
                                int Percentage = (int)(((double)TransferedFileDetails.PartsReceived / (double)TransferedFileDetails.TotalParts) * 100);
                                // Delegate if needed
                                DelegateThread.PerformAsUIThread(() =>
                                {
                                    // Call the event
                                    UpdatePercentage?.Invoke(FileID, Percentage, false);
                                });
                                // Remove the entry
                                if (!TransferedFileDictionary.TryRemove(FileID, out _))
                                {
                                    // Log the error
                                    Logger.Instance?.Error(String.Format("Unable to remove {0} from TransferedFileDictionary", FileID));
                                }
                            }
                            else if (TransferedFileDetails.TotalParts > TransferedFileDetails.PartsReceived && TransferedFileDetails.TotalSize > TransferedFileDetails.SizeReceived)
                            {
                                // Store the transfer file details
                                TransferedFileDictionary[FileID] = TransferedFileDetails;

                                // Save the file
                                if (!FileHandler.AppendToFile(TransferedFileDetails.ZBData, TransferedFileDetails.FullWritePath))
                                {
                                    // Log the error
                                    Logger.Instance?.Error("File not fully transfered. But unable to write file to " + TransferedFileDetails.FullWritePath);
                                    // Show notification
                                    NotificationService.ShowNewNotification(NotificationSeverity.Failure, String.Format(((string)(Application.Current.Resources["Notify.UnableToWriteReceivedFile"])), TransferedFileDetails.FileName), String.Empty);
                                }
                                // Calculate percentage
                                int Percentage = (int)(((double)TransferedFileDetails.PartsReceived / (double)TransferedFileDetails.TotalParts) * 100);
                                // Delegate if needed
                                DelegateThread.PerformAsUIThread(() =>
                                {
                                    // Call the event
                                    UpdatePercentage?.Invoke(FileID, Percentage, false);
                                });

                                // Check if ACK needs to be send
                                if (PartNumber % 3 == 0)
                                {
                                    // Send ACK
                                    ProtocolHandler.SendProtocolToGateway(String.Format("{0} {1} {2} {3}", ProtocolDefinitions.FWD_FT_ACK, FileID, PartNumber, ZBSize));
                                }
                            }
                            else
                            {
                                // Log the error
                                Logger.Instance?.Error("Invalid file ZB");
                                // Cancel the file transfer
                                CancelFileTransfer(FileID);
                            }
                        }

                        // Only the first header line is handled per call. Anything after that
                        // part's payload is not read.
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                // Handle the crash
                CrashHandlerUtil.Instance?.HandleCrash(exc);
            }
        }

        // Function to cancel the file transfer
        public void CancelFileTransfer(long FileID)
        {
            // A stop is only sent for IDs still in the dictionary, so cancelling an unknown or
            // finished ID does nothing.
            try
            {
                // Check if Dictionary contains FileID
                if (TransferedFileDictionary.ContainsKey(FileID))
                {
                    // Ask gateway to stop sending
                    ProtocolHandler.SendProtocolToGateway(String.Format("{0} {1} 0", ProtocolDefinitions.FWD_FT_STOP, FileID));
                    // Log the message
                    Logger.Instance?.Info(String.Format("{0} cancelled while receiving", FileID));
                    // Remove the entry
                    if (!TransferedFileDictionary.TryRemove(FileID, out TransferedFileDetails FileDetails))
                    {
                        // Log the error
                        Logger.Instance?.Error(String.Format("Unable to remove {0} from TransferedFileDictionary", FileID));
                    }

                    // Check if file exists
                    if (FileDetails != null && FileHandler.IfFileExists(FileDetails.FullWritePath))
                    {
                        // Delete file if any
                        FileHandler.DeleteFile(FileDetails.FullWritePath);
                    }
                }
            }
            catch (Exception exc)
            {
                // Handle the crash
                CrashHandlerUtil.Instance?.HandleCrash(exc);
            }
        }
    }
}
