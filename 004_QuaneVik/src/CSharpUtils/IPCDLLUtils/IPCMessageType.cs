/*
 * IPC message kinds numbered 0 to 3, with DEFAULT as the zero value.
 */
namespace CSharpUtils.IPCDllUtils
{
    public enum IPCMessageType
    {
        DEFAULT,
        ACK,
        COMMAND,
        MESSAGE
    }
}
