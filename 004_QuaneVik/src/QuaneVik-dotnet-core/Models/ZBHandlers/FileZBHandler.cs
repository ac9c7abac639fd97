using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Models.ZBHandlers
{
    // Class to handle all file related ZBs
    public class FileZBHandler
    {
        // Declare RemotePrintZBHandler
        RemotePrintZBHandler RemotePrintZBHandler { get; set; }
        // Declare SendFilesCommand
        CommandBase SendFilesCommand { get; set; }
        // Declare ReceiveFileCommand
        CommandBase ReceiveFilesCommand { get; set; }
        // Constructor to register to file ZB events
        public FileZBHandler(MainViewModel MainViewModel, RemotePrintDetails RemotePrintDetails, CommandBase SendFilesCommand, CommandBase ReceiveFilesCommand)
        {
            // Subscribing here sends every file ZB raised by MainViewModel through this instance.
            try
            {
                // Print permits and print parts go to this handler. Parts are matched against its
                // PrintFileDictionary.
                this.RemotePrintZBHandler = new RemotePrintZBHandler(RemotePrintDetails);
                this.SendFilesCommand = SendFilesCommand;
                this.ReceiveFilesCommand = ReceiveFilesCommand;
                MainViewModel.HandleFileZB += MainViewModel_HandleFileZB;
            }
            catch (Exception exc)
            {
                // Handle the crash
                CrashHandlerUtil.Instance?.HandleCrash(exc);
            }
        }

        // Function to handle permit protocol
        public void HandlePermitProtocol(string Protocol)
        {
            try
            {
                // Split multiple permit request if any
                string[] PermitProtocols = Protocol.Split('\n');
                // Iterate through them
                for (int PermitIndex = 1; PermitIndex < PermitProtocols.Length - 1; PermitIndex++)
                {
                    // Check for remote print permit
                    if (PermitProtocols[PermitIndex].StartsWith(ProtocolDefinitions.ZB_FT_PERMIT_PRN))
                    {
                        // Pass it to remote print hadler
                        RemotePrintZBHandler.HandlePermitProtocol(PermitProtocols[PermitIndex]);
                    }
                    // Check for file transfer permit
                    else if (PermitProtocols[PermitIndex].StartsWith(ProtocolDefinitions.ZB_FT_PERMIT_FILE))
                    {
                        // Pass it to file transfer handler
                        (ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.HandlePermitProtocol(PermitProtocols[PermitIndex]);
                    }
                }
            }
            catch (Exception exc)
            {
                // Handle the crash
                CrashHandlerUtil.Instance?.HandleCrash(exc);
            }
        }

        // Func to handle file ZB's
        private async void MainViewModel_HandleFileZB(List<byte> ZBProtocol)
        {
            // Task.Delay(0) returns an already completed task, so the await continues without
            // yielding.
            try
            {
                // Delay briefly
                await Task.Delay(0);

                // Marshal it to main UI thread
                DelegateThread.PerformAsUIThread(() =>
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
                                // Check if this is file transfer permit
                                if (ProtocolSplit[3].StartsWith(ProtocolDefinitions.ZB_PERMIT))
                                {
                                    // Handle the protocol
                                    HandlePermitProtocol(Encoding.ASCII.GetString(ZBProtocol.ToArray()));
                                }
                                // Check if this is file transfer ACK
                                else if (ProtocolSplit[3].StartsWith(ProtocolDefinitions.ZB_ID))
                                {
                                    // Handle the ACK
                                    (SendFilesCommand as SendFilesCommand).HandleAckAccpeted(Encoding.ASCII.GetString(ZBProtocol.ToArray()));
                                }
                                else
                                {
                                    // Get the file ID
                                    long FileID;
                                    // The print dictionary is checked first, so an ID present in
                                    // both dictionaries goes to remote print.
                                    _ = long.TryParse(ProtocolSplit[4], out FileID);
                                    // Check if file ID exists in remote print
                                    if (RemotePrintZBHandler.PrintFileDictionary.ContainsKey(FileID))
                                    {
                                        RemotePrintZBHandler.HandleFileZB(ZBProtocol);
                                    }
                                    // Check if file ID exists in received files
                                    else if ((ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler.TransferedFileDictionary.ContainsKey(FileID))
                                    {
                                        ((ReceiveFilesCommand as ReceiveFilesCommand).FileTransferZBHandler).HandleFileZB(ZBProtocol);
                                    }
                                    else
                                    {
                                        // Log the error
                                        Logger.Instance?.Error(String.Format("Could not find file key: {0} in any file transfer dictionaries", FileID));
                                    }
                                }
                            }

                            return;
                        }
                    }
                });
            }
            catch (Exception exc)
            {
                // Handle the crash
                CrashHandlerUtil.Instance?.HandleCrash(exc);
            }
        }
    }
}
