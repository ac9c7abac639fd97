/*
 * IPC command categories numbered implicitly from 0 in declaration order, so reordering changes
 * their integer values.
 */
namespace CSharpUtils.IPCDllUtils
{
    public enum IPCCommandCategory
    {
        DEFAULT,
        ZM_SVC_CONTROLS,
        ZA_AUDIO,
        IPC_CONTROLS,
        SESSION_AUDIT,
        ADUTILIZER,
        VDD_CONFIG,
        AGENT_UI
    }
}
