/*
 * Raises UserConfirmedYes when executed, passing the user's yes answer on to its subscribers.
 */
using System;
using System.Timers;
using System.Windows;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using CSharpUtils.Logger;
using System.Threading.Tasks;
using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels.Commands
{
    public class UserConfirmedYesCommand : CommandBase
    {
        public event Action UserConfirmedYes;

        public async override void Execute(object parameter)
        {
            try
            {
                // The event is raised before the await, and since Task.Delay(0) is already
                // complete the whole method finishes synchronously.
                UserConfirmedYes?.Invoke();

                await Task.Delay(0);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
