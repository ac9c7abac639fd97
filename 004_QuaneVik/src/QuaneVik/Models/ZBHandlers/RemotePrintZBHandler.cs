/*
 * Receives remote print jobs as XPS files over the file-transfer protocol and prints them on the
 * selected local or network printer. HandlePermitProtocol registers a file by id in
 * PrintFileDictionary and acknowledges it. HandleFileZB then takes each data chunk for that id,
 * appends it to a file in the downloads directory and acknowledges progress. When the part count
 * and byte count both match the announced totals, the file is added to the printer queue dialog
 * and printed on a separate thread with the stored configuration. Its entry is then removed, as it
 * also is for malformed or inconsistent chunks.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.FileUtils;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using QuaneVik.Dialogs;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;

namespace QuaneVik.Models.ZBHandlers {
    public class RemotePrintZBHandler {
        /// <summary>
        /// Per-file transfer state from the permit message through the last chunk; ZBData holds
        /// only the most recent chunk, not the whole file.
        /// </summary>
        public class PrintFileDetails
        {
            public int TotalParts { get; set; }
            public int PartsReceived { get; set; }
            public long TotalSize { get; set; }
            public long SizeReceived { get; set; }
            public string PrintConfiguration { get; set; }
            public string FileName { get; set; }
            public string FullWritePath { get; set; }
            public List<byte> ZBData { get; set; }

            public PrintFileDetails()
            {
                try
                {
                    TotalParts = 0;
                    PartsReceived = 0;
                    TotalSize = 0;
                    SizeReceived = 0;
                    PrintConfiguration = string.Empty;
                    FileName = string.Empty;
                    FullWritePath = string.Empty;
                    ZBData = new List<byte>();
                }
                catch (Exception ex)
                {
                    CrashHandlerUtil.Instance?.HandleCrash(ex, true);
                }
            }
        }

        private RemotePrintDetails RemotePrintDetails { get; set; }
        /// <summary>
        /// Keyed by the file id from the permit message; an entry lives from HandlePermitProtocol
        /// until the last chunk is handled or a chunk is rejected.
        /// </summary>
        public ConcurrentDictionary<long, PrintFileDetails> PrintFileDictionary { get; private set; } = new();

        public RemotePrintZBHandler(RemotePrintDetails RemotePrintDetails)
        {
            try
            {
                this.RemotePrintDetails = RemotePrintDetails;

                // The downloads directory has to exist before chunks are appended to files in it.
                if (!Directory.Exists(FileHandler.DownloadsDirectoryPath))
                {
                    Directory.CreateDirectory(FileHandler.DownloadsDirectoryPath);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Reuses the first open PrinterQueue window if there is one, adding the file and bringing
        /// it to the front; otherwise creates a new one owned by the main window.
        /// </summary>
        private void ShowPrinterQueueDialog(string FileName, long TotalSize)
        {
            try
            {
                if (Application.Current.Windows.OfType<PrinterQueue>().Any())
                {
                    PrinterQueue PrinterQueueDialog = Application.Current.Windows.OfType<PrinterQueue>().First();
                    PrinterQueueDialog.AddToQueue(FileName, TotalSize);
                    PrinterQueueDialog.Show();
                    PrinterQueueDialog.Activate();
                }
                else
                {
                    PrinterQueue PrinterQueueDialog = new()
                    {
                        Owner = Application.Current.MainWindow
                    };
                    PrinterQueueDialog.AddToQueue(FileName, TotalSize);
                    PrinterQueueDialog.Show();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Reads space-separated fields by position: 3 is the requester's client id, 4 the file id,
        /// 5 the total size, 6 the URL-escaped file name and 10 the URL-escaped print configuration
        /// JSON. A number that fails to parse becomes 0.
        /// </summary>
        public void HandlePermitProtocol(string Protocol)
        {
            try
            {
                string[] Parts = Protocol.Split(' ');

                PrintFileDetails p = new();

                long.TryParse(Parts[3], out long RequesterClientID);
                long.TryParse(Parts[4], out long FileID);
                long.TryParse(Parts[5], out long TotalSize);
                string FileName = Uri.UnescapeDataString(Parts[6]);
                string PrintConfiguration = Uri.UnescapeDataString(Parts[10]);

                p.TotalSize = TotalSize;
                p.FileName = FileName;
                // The file is written under its numeric id, e.g. file id 42 goes to 42.xps in the
                // downloads directory; the sender's file name is kept only for the acknowledgement
                // and messages.
                p.FullWritePath = Path.Combine(FileHandler.DownloadsDirectoryPath, $"{FileID}.xps");
                p.PrintConfiguration = PrintConfiguration;

                // A duplicate file id is not added and gets no acknowledgement, so the existing
                // transfer's state is kept.
                if (PrintFileDictionary.TryAdd(FileID, p))
                {
                    SendPermitAck(RequesterClientID, FileID, FileName);
                }
                else
                {
                    Logger.Instance?.Error($"Unable to add {FileID} to PrintFileDictionary");
                }

            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Builds one ZB frame: an outer header carrying the inner payload's length (in chars,
        /// trailing newline included) twice, the inner payload naming the file, then a termination
        /// line for the viewer. Sending runs on a thread-pool task so the caller doesn't wait on
        /// the gateway.
        /// </summary>
        private void SendPermitAck(long ViewerClientID, long FileID, string FileName)
        {
            try
            {
                string ZB_Inner = $"{ProtocolDefinitions.ZB_FT} " +
                    $"{ProtocolDefinitions.ZB_ID} " +
                    $"{ProtocolDefinitions.ZB_FILE} " +
                    $"{FileID} " +
                    $"-1 " +
                    $"{FileName}\n";

                string ZB_Outer = $"{ProtocolDefinitions.CMD_ZB} " +
                    $"{ZB_Inner.Length} " +
                    $"{ProtocolDefinitions.ZB_FT} " +
                    $"{ProtocolDefinitions.ZB_ID} " +
                    $"{ViewerClientID} 1 1 " +
                    $"0 " +
                    $"{ZB_Inner.Length}\n";

                string ZB_TerminationString = $"{ProtocolDefinitions.ZB_END_FT} {ViewerClientID} 1";

                string Protocol = ZB_Outer + ZB_Inner + ZB_TerminationString;

                _ = Task.Run(() =>
                {
                    ProtocolHandler.SendProtocolToGateway(Protocol);
                });
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Blocks the calling thread until printing finishes, because the work runs on a dedicated
        /// thread that is joined; an empty printer name returns before any printing or file
        /// deletion.
        /// </summary>
        private void PrintFile(string FilePath, string PrinterName, string PrintConfig, bool DeleteAfterPrint = true)
        {
            try
            {
                if (string.IsNullOrEmpty(PrinterName))
                {
                    Logger.Instance?.Error("Printer name is empty or null.");
                    return;
                }
                
                Thread PrintingThread = new(() =>
                {
                    try
                    {
                        using (XpsDocument XpsDoc = new(FilePath, FileAccess.Read))
                        {
                            FixedDocumentSequence FixDocSeq = XpsDoc.GetFixedDocumentSequence();

                            PrintServer PrintServer;
                            // A name starting with two backslashes is a network printer: for
                            // \\srv\Office the server address is \\srv and the queue name is
                            // Office. Other names are looked up on the local print server.
                            if (PrinterName.StartsWith("\\\\"))
                            {
                                string[] Split = PrinterName.Split(new[] { '\\' }, 2, StringSplitOptions.RemoveEmptyEntries);
                                string Address = "\\\\" + Split[0];
                                PrinterName = Split[1];
                                PrintServer = new PrintServer(Address);
                            }
                            else
                            {
                                PrintServer = new LocalPrintServer();
                            }
                            PrintQueue PrintQueue = PrintServer.GetPrintQueue(PrinterName);

                            // Missing orientation or color keys read as 0; only the value 2
                            // selects landscape or color, so 0 or 1 prints portrait and monochrome
                            // on top of the queue's default ticket.
                            JObject JsonObject = JObject.Parse(PrintConfig);
                            int Orientation = JsonUtils.ReadJsonIntValue(JsonObject, "orientation", 0);
                            int Color = JsonUtils.ReadJsonIntValue(JsonObject, "color", 0);

                            PrintTicket PrintTicket = PrintQueue.DefaultPrintTicket;
                            PrintTicket.PageOrientation = Orientation == 2 ? PageOrientation.Landscape : PageOrientation.Portrait;
                            PrintTicket.OutputColor = Color == 2 ? OutputColor.Color : OutputColor.Monochrome;

                            PrintQueue.CreateXpsDocumentWriter(PrintQueue).Write(FixDocSeq, PrintTicket);
                        }

                        // The file is deleted only if printing completed without an exception,
                        // since an exception skips to the catch.
                        if (DeleteAfterPrint)
                        {
                            if (!FileHandler.DeleteFile(FilePath))
                            {
                                Logger.Instance?.Error($"Unable to delete file {FilePath}");
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        CrashHandlerUtil.Instance?.HandleCrash(ex, true);
                    }
                });

                // Set to STA before starting because the WPF document and printing objects used
                // inside need a single-threaded apartment.
                PrintingThread.SetApartmentState(ApartmentState.STA);
                PrintingThread.Start();
                PrintingThread.Join();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Handles one chunk per call: the bytes up to the first newline are a space-separated
        /// header (field 1 payload length, 4 file id, 6 part number, 7 total parts), and the
        /// payload follows that newline. Every branch leaves the loop after this first line, so
        /// later lines in the same buffer are not read.
        /// </summary>
        public void HandleFileZB(List<byte> ZBProtocol)
        {
            try
            {
                int IdStartIndex = 0;
                for (int i = 0; i < ZBProtocol.Count; i++)
                {
                    if (ZBProtocol[i] == (byte)'\n')
                    {
                        // A buffer whose first 9 bytes start with ZB_END_FT is a termination line,
                        // not data, so nothing is recorded.
                        if (Encoding.ASCII.GetString(ZBProtocol.GetRange(IdStartIndex, 9).ToArray()).StartsWith(ProtocolDefinitions.ZB_END_FT))
                        {
                            break;
                        }
                        string[] Parts = Encoding.ASCII.GetString(ZBProtocol.GetRange(IdStartIndex, i).ToArray()).Split(' ');
                        if (Parts.Length < 8)
                        {
                            Logger.Instance?.Error("Invalid file ZB");
                            break;
                        }

                        long.TryParse(Parts[4], out long FileID);
                        long.TryParse(Parts[1], out long Length);
                        long.TryParse(Parts[6], out long Part);
                        int.TryParse(Parts[7], out int Total);

                        if (!PrintFileDictionary.TryGetValue(FileID, out PrintFileDetails PrintFileDetails))
                        {
                            Logger.Instance?.Error($"{FileID} not found in PrintFileDictionary");
                            break;
                        }

                        // Rejects a negative length, a length longer than the bytes left after the
                        // header, or a non-positive total, and drops the file's state.
                        if (Length < 0 || Length > ZBProtocol.Count - (i + 1) || Total <= 0)
                        {
                            Logger.Instance?.Error("Invalid file ZB");
                            if (!PrintFileDictionary.TryRemove(FileID, out _))
                            {
                                Logger.Instance?.Error($"Unable to remove {FileID} from PrintFileDictionary");
                            }
                            break;
                        }

                        // Example: total size 3000 sent as 3 parts of 1000 bytes. After part 1 the
                        // file has 1 of 3 parts and 1000 of 3000 bytes, below both totals, so the
                        // chunk is appended; after part 3 both counts match and the file is
                        // completed.
                        PrintFileDetails.SizeReceived += Length;
                        PrintFileDetails.PartsReceived++;
                        PrintFileDetails.TotalParts = Total;
                        // Cleared first so only this chunk is appended to the file below.
                        PrintFileDetails.ZBData.Clear();
                        PrintFileDetails.ZBData.AddRange(ZBProtocol.GetRange(i + 1, (int)Length));

                        // Both counts must match exactly; if one total is reached but not the
                        // other, or a count overshoots, the last branch drops the file as invalid.
                        if (PrintFileDetails.TotalParts == PrintFileDetails.PartsReceived && PrintFileDetails.TotalSize == PrintFileDetails.SizeReceived)
                        {
                            // The final acknowledgement goes out before the file is written, so
                            // the sender gets it even if the write below fails.
                            ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_FT_ACK} {FileID} {Part} {Length}");
                            if (FileHandler.AppendToFile(PrintFileDetails.ZBData, PrintFileDetails.FullWritePath))
                            {
                                ShowPrinterQueueDialog(FileID + ".xps", PrintFileDetails.TotalSize);

                                // PrintFile joins its own STA thread, so it runs on another thread
                                // here to keep this handler from waiting on the printer.
                                Thread PrintThread = new(() => 
                                {
                                    PrintFile(PrintFileDetails.FullWritePath, RemotePrintDetails.SelectedPrinter, PrintFileDetails.PrintConfiguration);
                                });
                                PrintThread.Start();
                            }
                            else
                            {
                                Logger.Instance?.Error("XPS document transfered. But unable to write file to " + PrintFileDetails.FullWritePath);
                                NotificationService.ShowNewNotification(NotificationSeverity.Failure,
                                    string.Format(Application.Current.Resources["Notify.UnableToWriteReceivedFile"].ToString(), FileID + ".xps"));
                            }

                            // Removed whether or not the write succeeded; later chunks for this id
                            // will log as not found.
                            if (!PrintFileDictionary.TryRemove(FileID, out _))
                            {
                                Logger.Instance?.Error($"Unable to remove {FileID} from PrintFileDictionary");
                            }
                        }
                        else if (PrintFileDetails.TotalParts > PrintFileDetails.PartsReceived && PrintFileDetails.TotalSize > PrintFileDetails.SizeReceived)
                        {
                            // Stores back the same object already updated above.
                            PrintFileDictionary[FileID] = PrintFileDetails;
                            if (!FileHandler.AppendToFile(PrintFileDetails.ZBData, PrintFileDetails.FullWritePath))
                            {
                                Logger.Instance?.Error("File not fully transfered. But unable to write file to " + PrintFileDetails.FullWritePath);
                                NotificationService.ShowNewNotification(NotificationSeverity.Failure,
                                    string.Format(Application.Current.Resources["Notify.UnableToWriteReceivedFile"].ToString(), PrintFileDetails.FileName));
                            }
                            // Intermediate chunks are acknowledged only when the part number is a
                            // multiple of 3, e.g. parts 3, 6 and 9.
                            if (Part % 3 == 0)
                            {
                                ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_FT_ACK} {FileID} {Part} {Length}");
                            }
                        }
                        else
                        {
                            Logger.Instance?.Error("Invalid file ZB");
                            if (!PrintFileDictionary.TryRemove(FileID, out _))
                            {
                                Logger.Instance?.Error($"Unable to remove {FileID} from PrintFileDictionary");
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
