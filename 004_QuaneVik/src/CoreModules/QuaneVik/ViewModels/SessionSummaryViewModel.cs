/*
 * Holds what the session summary view shows after a session ends: the session and agent details,
 * an ended message, and two commands supplied by the caller. The constructor only stores the
 * commands, so PopulateSessionSummaryView must be called afterwards to set the details and build
 * the message. That method fills an application resource format string with the device name for
 * URS sessions and the agent name otherwise. Exceptions in either step are logged as fatal and
 * swallowed rather than thrown.
 */
using CSharpUtils.Logger;
using System;
using System.Windows;
using QuaneVik.Models.AgentDetails;
using QuaneVik.Models.SessionDetails;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.ViewModels
{
    public class SessionSummaryViewModel : ViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Both detail properties are set only by PopulateSessionSummaryView and raise no change
        /// notification, unlike the properties below.
        /// </summary>
        public SessionDetails SessionDetails { get; set; }
        public AgentDetails AgentDetails { get; set; }



        private string _SessionEndedMessage;
        public string SessionEndedMessage
        {
            get { return _SessionEndedMessage; }
            set
            {
                // Reassigning the same text raises no notification.
                if (_SessionEndedMessage != value)
                {
                    _SessionEndedMessage = value;

                    OnPropertyChanged(nameof(SessionEndedMessage));
                }
            }
        }

        private CommandBase _SessionNotesCommand;
        public CommandBase SessionNotesCommand
        {
            get { return _SessionNotesCommand; }
            set
            {
                // Unlike SessionEndedMessage, this setter raises a notification even when the same
                // command is assigned again.
                _SessionNotesCommand = value;

                OnPropertyChanged(nameof(SessionNotesCommand));
            }
        }

        private CommandBase _LeaveFeedbackCommand;
        public CommandBase LeaveFeedbackCommand
        {
            get { return _LeaveFeedbackCommand; }
            set
            {
                _LeaveFeedbackCommand = value;

                OnPropertyChanged(nameof(LeaveFeedbackCommand));
            }
        }
        #endregion Public Properties
        public SessionSummaryViewModel(CommandBase SessionNotesCommand, CommandBase LeaveFeedbackCommand)
        {
            try
            {
                this.SessionNotesCommand = SessionNotesCommand;
                this.LeaveFeedbackCommand = LeaveFeedbackCommand;
            }
            catch (Exception ex)
            {
                // If Logger.Instance is null, nothing is logged and the exception is still
                // swallowed.
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
            }
        }
        public void PopulateSessionSummaryView(SessionDetails SessionDetails, AgentDetails AgentDetails)
        {
            try
            {
                // The details are stored before the message is built, so if formatting fails they
                // stay set while SessionEndedMessage keeps its old value.
                this.SessionDetails = SessionDetails;
                this.AgentDetails = AgentDetails;

                // An absent key gives null here, so ToString throws and the catch below logs it.
                string SessionEndedMessageFormat = Application.Current.Resources["YourSessionWithCustomerHasEnded"].ToString();

                string message = "";
                // Either branch passes one argument, which fills placeholder {0}; a format with a
                // higher index throws FormatException.
                if (SessionDetails.IsSessionURS)
                {
                    message = string.Format(SessionEndedMessageFormat, AgentDetails.AgentDeviceName);
                }
                else
                {
                    message = string.Format(SessionEndedMessageFormat, AgentDetails.AgentName);
                }

                SessionEndedMessage = message;

            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
            }
        }
    }
}
