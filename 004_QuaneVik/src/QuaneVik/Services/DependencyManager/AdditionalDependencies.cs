/*
 * Extra dependency kinds, with RemoteAudio at 0 and FileTransfer at 1.
 */
namespace QuaneVik.Services.DependencyManager
{
    public enum AdditionalDependencies
    {
        RemoteAudio,
        FileTransfer
    }
}
