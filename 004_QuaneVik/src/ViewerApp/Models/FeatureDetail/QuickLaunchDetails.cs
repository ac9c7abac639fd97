/*
 * Shows the outcome of quick-launch requests and publishes the quick-launch features a Linux agent
 * supports. Forwarded quick-launch messages are split on spaces: the fifth token decides whether
 * to stay silent and the sixth selects one of four error notifications. Every other message is
 * only logged. The Linux list is copied from the agent details whenever they update, provided the
 * agent is Linux and reports a list.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System;
using System.Collections.Generic;
using System.Windows;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Resources;
using QuaneVik.Services.Notifications;
using QuaneVik.Services.Thread;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.FeatureDetails
{
    public class QuickLaunchDetails : ViewModelBase, IProtocolConsumer
    {
        private readonly AgentDetails.AgentDetails AgentDetails;
        private readonly IProtocolHandler ProtocolHandler;

        /// <summary>
        /// Null until Linux agent details arrive. The setter compares references, so assigning the
        /// same list instance raises nothing.
        /// </summary>
        private List<string> _QuickLaunchLinuxList = null;
        public List<string> QuickLaunchLinuxList
        {
            get { return _QuickLaunchLinuxList; }
            set
            {
                if (_QuickLaunchLinuxList != value)
                {
                    _QuickLaunchLinuxList = value;
                    OnPropertyChanged("QuickLaunchLinuxList");
                }
            }
        }

        public QuickLaunchDetails(AgentDetails.AgentDetails AgentDetails, IProtocolHandler ProtocolHandler)
        {
            try
            {
                this.AgentDetails = AgentDetails;
                this.AgentDetails.AgentDetailsUpdated += AgentDetails_AgentDetailsUpdated;

                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }

        }

        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_QUICK_LAUNCH, this);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        private void AgentDetails_AgentDetailsUpdated()
        {

            try
            {
                // Only sets the list, never clears it. An update for a non-Linux agent, or one
                // with no list, keeps the previous value.
                if (AgentDetails.IsLinuxAgent && AgentDetails.LinuxSupportedQuickLaunchFeatures != null)
                {
                    QuickLaunchLinuxList = AgentDetails.LinuxSupportedQuickLaunchFeatures;
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }

        }

        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                string[] tokens = Protocol.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // At least six space-separated tokens are needed because tokens[4] and tokens[5]
                // are read. A shorter message with this prefix goes to the log branch.
                if (Protocol.StartsWith(ProtocolDefinitions.FWD_QUICK_LAUNCH) && tokens.Length >= 6)
                {
                    // A value of 1 in the fifth token ends handling without any notification. A
                    // value that is not an integer throws and goes to the crash handler.
                    if (int.Parse(tokens[4]) == 1) return;
                    string messageIDOrMessage = tokens[5];
                    // The admin-privilege case goes through the main view model on the UI thread
                    // so it can carry a link to elevation. The other cases use NotificationService
                    // directly.
                    if (messageIDOrMessage.Equals(ProtocolDefinitions.CMD_ERROR_ADMIN_PREVILEGE_REQUIRED))
                    {
                        DelegateThread.PerformAsUIThread(() =>
                        {
                            return (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Failure, Application.Current.Resources["ElevateToAdminModeRequiredForQuickLaunch"].ToString(), HyperlinkID.ElevateToAdminMode);
                        });
                    }
                    else if (messageIDOrMessage.Equals(ProtocolDefinitions.CMD_ERROR_CONFIG_PRESENT))
                    {
                        // Any sixth token other than these four error ids produces no notification
                        // and no log entry.
                        NotificationService.ShowNewNotification(NotificationSeverity.Info, Application.Current.Resources["QuickLaunchAlreadyExecuted"].ToString());
                    }
                    else if (messageIDOrMessage.Equals(ProtocolDefinitions.CMD_ERROR_NOT_SUPPORTED))
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Warning, Application.Current.Resources["QuickLaunchNotSupported"].ToString());
                    }
                    else if (messageIDOrMessage.Equals(ProtocolDefinitions.CMD_ERROR_UNKNOWN))
                    {
                        NotificationService.ShowNewNotification(NotificationSeverity.Failure, Application.Current.Resources["UnknownError"].ToString());
                    }
                }
                else
                {
                    // Also logs messages that match the prefix but have fewer than six tokens.
                    Logger.Instance?.Info($"Unhandled protocol: \n{Protocol}\n");
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
    }
}
