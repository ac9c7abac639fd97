/*
 * Administrator task commands numbered 0 to 3, from CleanupDisk to UpdateGroupPolicy.
 */
namespace QuaneVik.ViewModels.Commands
{
    public enum AdministratorTasksCommands
    {
        CleanupDisk,
        ConfigureCleanup,
        TaskScheduler,
        UpdateGroupPolicy
    }
}
