/*
 * Sends the user's chat text to the gateway, then raises ClearMessageBox with that text.
 */
using System;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using QuaneVik.Resources;

namespace QuaneVik.ViewModels.Commands
{
    public class SendChatCommand : CommandBase
    {
        public event Action<string> ClearMessageBox;

        public override void Execute(object parameter)
        {
            try
            {
                string message = parameter as string;

                // Null, empty or whitespace-only input is ignored: nothing is sent and the box is
                // not cleared.
                if (message != null && !string.IsNullOrWhiteSpace(message))
                {
                    // The message is URI-escaped, so spaces and reserved characters travel as
                    // percent codes, e.g. "hi there" becomes "hi%20there".
                    ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.CMD_CHAT_MSG + " -1 " + Uri.EscapeDataString(message));
                    ClearMessageBox?.Invoke(message);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
