using System;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.Resources;
using QuaneVik.Services;
using QuaneVik.Services.Notifications;
using CSharpUtils.Logger;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;

namespace QuaneVik.ViewModels.Commands
{
    public class QuickLaunchCommand : CommandBase
    {
        RemoteControlDetails RemoteControlDetails { get; }

        public QuickLaunchCommand(RemoteControlDetails RemoteControlDetails)
        {
            try
            {
                this.RemoteControlDetails = RemoteControlDetails;

            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }

        }

        string GetQuickLaunchCommand(object QuickOption)
        {
            try
            {
                switch ((QuickLaunchCommands)QuickOption)
                {
                    case QuickLaunchCommands.AddRemovePrograms:
                        return ProtocolDefinitions.QO_AddRemovePrograms;

                    case QuickLaunchCommands.CommandPrompt:
                        return ProtocolDefinitions.QO_CommandPrompt;

                    case QuickLaunchCommands.ComputerManagerment:
                        return ProtocolDefinitions.QO_ComputerManagerment;

                    case QuickLaunchCommands.ControlPanel:
                        return ProtocolDefinitions.QO_ControlPanel;

                    case QuickLaunchCommands.DeviceManager:
                        return ProtocolDefinitions.QO_DeviceManager;

                    case QuickLaunchCommands.DisplaySettings:
                        return ProtocolDefinitions.QO_DisplaySettings;

                    case QuickLaunchCommands.EventViewer:
                        return ProtocolDefinitions.QO_EventViewer;

                    case QuickLaunchCommands.FileShareManagement:
                        return ProtocolDefinitions.QO_FileShareManagement;

                    case QuickLaunchCommands.Firewall:
                        return ProtocolDefinitions.QO_Firewall;

                    case QuickLaunchCommands.GroupPolicyEditor:
                        return ProtocolDefinitions.QO_GroupPolicyEditor;

                    case QuickLaunchCommands.NSLookup:
                        return ProtocolDefinitions.QO_NSLookup;

                    case QuickLaunchCommands.NetworkConnections:
                        return ProtocolDefinitions.QO_NetworkConnections;

                    case QuickLaunchCommands.PerformanceMonitor:
                        return ProtocolDefinitions.QO_PerformanceMonitor;

                    case QuickLaunchCommands.Registry:
                        return ProtocolDefinitions.QO_Registry;

                    case QuickLaunchCommands.Services:
                        return ProtocolDefinitions.QO_Services;

                    case QuickLaunchCommands.SystemInformation:
                        return ProtocolDefinitions.QO_SystemInformation;

                    case QuickLaunchCommands.SystemProperties:
                        return ProtocolDefinitions.QO_SystemProperties;

                    case QuickLaunchCommands.TaskManager:
                        return ProtocolDefinitions.QO_TaskManager;

                    case QuickLaunchCommands.SystemMonitor:
                        return ProtocolDefinitions.QO_SystemMonitor;

                    case QuickLaunchCommands.Terminal:
                        return ProtocolDefinitions.QO_Terminal;

                    case QuickLaunchCommands.PowerStatistics:
                        return ProtocolDefinitions.QO_PowerStatistics;

                    case QuickLaunchCommands.SystemHelp:
                        return ProtocolDefinitions.QO_SystemHelp;

                    case QuickLaunchCommands.Software:
                        return ProtocolDefinitions.QO_Software;

                    case QuickLaunchCommands.CharacterMap:
                        return ProtocolDefinitions.QO_CharacterMap;

                    case QuickLaunchCommands.SystemContacts:
                        return ProtocolDefinitions.QO_SystemContacts;

                    case QuickLaunchCommands.ImageMounter:
                        return ProtocolDefinitions.QO_ImageMounter;

                    case QuickLaunchCommands.SessionProperty:
                        return ProtocolDefinitions.QO_SessionProperty;

                    case QuickLaunchCommands.SystemDisk:
                        return ProtocolDefinitions.QO_SystemDisk;

                    case QuickLaunchCommands.LanguageSelector:
                        return ProtocolDefinitions.QO_LanguageSelector;

                    case QuickLaunchCommands.SystemLog:
                        return ProtocolDefinitions.QO_SystemLog;

                    case QuickLaunchCommands.FileShareProperty:
                        return ProtocolDefinitions.QO_FileShareProperty;

                    case QuickLaunchCommands.ActivityMonitor:
                        return ProtocolDefinitions.QO_ActivityMonitor;

                    case QuickLaunchCommands.DiskUtility:
                        return ProtocolDefinitions.QO_DiskUtility;

                    case QuickLaunchCommands.NetworkPreference:
                        return ProtocolDefinitions.QO_NetworkPreference;

                    case QuickLaunchCommands.DisplayPreference:
                        return ProtocolDefinitions.QO_DisplayPreference;

                    case QuickLaunchCommands.EnergySaver:
                        return ProtocolDefinitions.QO_EnergySaver;

                    case QuickLaunchCommands.SecurityPrivacy:
                        return ProtocolDefinitions.QO_SecurityPrivacy;

                    case QuickLaunchCommands.SharingPrefernce:
                        return ProtocolDefinitions.QO_SharingPrefernce;

                    case QuickLaunchCommands.ConsoleLog:
                        return ProtocolDefinitions.QO_ConsoleLog;

                    case QuickLaunchCommands.SystemTerminal:
                        return ProtocolDefinitions.QO_SystemTerminal;

                    default:
                        Logger.Instance?.Error($"Unhandled QuickLaunch Option");
                        return null;
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
                return null;
            }
        }

        public override async void Execute(object parameter)
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(0);

                if (RemoteControlDetails.CheckIfControlAvailable(true))
                {

                    string MenuOption = GetQuickLaunchCommand(parameter);
                    //Track Event
                    TrackFeatureEvent(MenuOption);

                    Logger.Instance?.Info($"{MenuOption} clicked");

                    if (MenuOption != null)
                    {
                        ProtocolHandler.SendProtocolToGateway($"{ProtocolDefinitions.FWD_QUICK_OPTION} {MenuOption}");
                    }
                    else
                    {
                        Logger.Instance?.Error($"GetQuickLaunchCommand returned empty");
                    }
                }
                else
                {
                    Logger.Instance?.Error("Permission not available for the action performed");
                }
            }
            catch (Exception Exception)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception);
            }
        }
    }
}
