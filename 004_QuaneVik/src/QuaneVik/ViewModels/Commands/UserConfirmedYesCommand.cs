using System;
using System.Timers;
using System.Windows;
using PelmeVo.Services.Transport;
using QuaneVik.Services.Controls;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Session;
using QuaneVik.Services.Thread;
using ViewerControlLibrary.Controls.IFrame;
using ViewerControlLibrary.Controls.SidePanel.Files.TransferringFiles;
using CSharpUtils.Logger;
using CSharpUtils.AnalyticsUtils;
using QuaneVik.Controllers.SharedPanel.SharedPanel;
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
