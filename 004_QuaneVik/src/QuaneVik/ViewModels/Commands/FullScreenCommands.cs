/*
 * Full-screen commands, with FullScreenMode at 0 and ExitFullScreenMode at 1.
 */
namespace QuaneVik.ViewModels.Commands
{
    public enum FullScreenCommands
    {
        FullScreenMode,
        ExitFullScreenMode,
    }
}
