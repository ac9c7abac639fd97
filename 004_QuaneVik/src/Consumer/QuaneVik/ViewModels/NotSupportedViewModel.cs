/*
 * Supplies the title, message and learn-more flag for a screen telling the user the target is not
 * supported. PopulateReason picks localized strings from the application resources for each case.
 * Each property raises PropertyChanged only when its value actually changes, so bound views update
 * once per real change.
 */
using System;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.ViewModels
{
    public class NotSupportedViewModel : ViewModelBase
    {
        private String _Title = string.Empty;
        private String _Message = string.Empty;
        private bool _LearnMoreVisible = false;

        public String Title
        {
            get => _Title;
            set
            {
                // Setting the same text again raises no change notification.
                if(_Title != value)
                {
                    _Title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        public String Message
        {
            get => _Message;
            set
            {
                if(_Message != value)
                {
                    _Message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        public Boolean LearnMoreVisible
        {
            get => _LearnMoreVisible;
            set
            {
                if (_LearnMoreVisible != value)
                {
                    _LearnMoreVisible = value;
                    this.OnPropertyChanged("LearnMoreVisible");
                }
            }
        }

        public void PopulateReason(Boolean isLinuxWayland, Boolean isMobileAgent)
        {
            try
            {
                // Wayland is checked first, so if both flags are true the Wayland text and the
                // learn-more link win. If neither flag is true, nothing changes.
                if (isLinuxWayland)
                {
                    Title = Application.Current.Resources["LinuxWaylandNotSupportedTitle"].ToString();
                    Message = Application.Current.Resources["LinuxWaylandNotSupportedMessage"].ToString();
                    LearnMoreVisible = true;
                }
                else if (isMobileAgent)
                {
                    Title = Application.Current.Resources["MobileAgentNotSupportedTitle"].ToString();
                    Message = Application.Current.Resources["MobileAgentNotSupportedMessage"].ToString();
                    LearnMoreVisible = false;
                }
            }
            catch (Exception ex)
            {
                // A failed lookup after Title was assigned leaves Title updated and Message at its
                // old value.
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
