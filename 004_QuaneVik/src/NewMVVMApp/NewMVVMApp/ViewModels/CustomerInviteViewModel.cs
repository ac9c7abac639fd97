/*
 * Backs the customer invite screen: it turns the session details into a join URL, a guide message
 * and a dashed session ID for display, and counts down how long the session key stays valid. The
 * constructor parses the key lifetime and, when it is positive, starts a one-second
 * DispatcherTimer whose ticks reduce KeyValidTillTimeSpan and rewrite the KeyValidTill text. The
 * instance also registers with the protocol handler for ATT_AGENT_UP, and that message stops the
 * countdown. If the countdown reaches zero first, CustomerJoinDurationTimerExceeded is called on
 * the main window's MainViewModel. While under two minutes remain, each tick also raises
 * SessionExpiryTimerAboutToExpire.
 */
using System;
using System.Text;
using QuaneVik.ViewModels.Commands;
using CSharpUtils.Logger;
using CSharpUtils.CrashHandlerUtil;
using System.Windows.Threading;
using QuaneVik.Models.SessionDetails;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using System.Windows;
using QuaneVik.Resources;
using System.Threading.Tasks;

namespace QuaneVik.ViewModels
{
    public class CustomerInviteViewModel: ViewModelBase, IProtocolConsumer
    {
        #region Private Fields
        private readonly string _SessionID;
        /// <summary>
        /// Drives the key countdown. It is started here only for a positive lifetime and stopped
        /// either by ATT_AGENT_UP or by the tick that finds no time left.
        /// </summary>
        public readonly DispatcherTimer DispatcherTimer = new DispatcherTimer();
        #endregion
        #region Methods 
        /// <summary>
        /// The steps run in order inside one try, so an exception at any step skips everything
        /// after it. For example, if building GuideMessage throws, the timer is never configured,
        /// ProtocolHandler is never registered and both commands stay null.
        /// </summary>
        public CustomerInviteViewModel(SessionDetails SessionDetails, IProtocolHandler ProtocolHandler, CommandBase InviteCustomerViaEmailCommand, CommandBase CopyTextToClipboardCommand)
        {
            try
            {
                _SessionID = SessionDetails.SessionID;
                // The https scheme, then the join server, a slash and the raw session ID without
                // the dashes that the SessionID property adds.
                JoinURL = "https://" + SessionDetails.JoinServer + "/" + SessionDetails.SessionID;
                GuideMessage = Application.Current.Resources["CustomerInviteDialogGuideMsg1"].ToString() + " " +
                               SessionDetails.JoinServer + " " +
                               Application.Current.Resources["CustomerInviteDialogGuideMsg3"].ToString();
                ConfigureKeyValidTillTimer(SessionDetails.KeyValidTill);
                this.ProtocolHandler = ProtocolHandler;
                RegisterHandlers();
                this.InviteCustomerViaEmailCommand = InviteCustomerViaEmailCommand;
                this.CopyTextToClipboardCommand = CopyTextToClipboardCommand;
                
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        #endregion
        #region Timer
        /// <summary>
        /// Remaining key lifetime. It is set from the parsed milliseconds, lowered by one second
        /// per tick, and formatted by UpdateTimeDisplay.
        /// </summary>
        public TimeSpan KeyValidTillTimeSpan { get; set; }


        /// <summary>
        /// Raised on each tick, not once, from the moment fewer than two minutes remain.
        /// </summary>
        public event Action SessionExpiryTimerAboutToExpire;
        #endregion
        #region Event Handlers

        /// <summary>
        /// Subscribes this instance as the IProtocolConsumer for ATT_AGENT_UP. HandleProtocol is
        /// the consumer method where incoming protocol strings are examined.
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(
                    ProtocolDefinitions.ATT_AGENT_UP,
                    this
                );
            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller, so the inner catch is
        /// the only handling. Task.Delay(0) returns an already completed task, so the rest runs
        /// synchronously on the calling thread.
        /// </summary>
        public async void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            // Adding this line due to warning in build process
            await Task.Delay(0);
            try
            {
                string[] arrSplit = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // This is a prefix match, so any message beginning with the ATT_AGENT_UP token
                // stops the countdown. Every other message is only logged.
                if (Protocol.StartsWith(ProtocolDefinitions.ATT_AGENT_UP))
                {
                    StopCustomerJoinDurationTimer();
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + ex.StackTrace + "\nErrorMessage: " + ex.Message);
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        #endregion
        #region Properties 
        #region Timer
        /// <summary>
        /// Each call adds another Tick subscription. The constructor already calls this for a
        /// positive lifetime, so a second call would make one tick count down twice.
        /// </summary>
        public void StartKeyValidTillTimer()
        {
            try
            {
                DispatcherTimer.Interval = TimeSpan.FromSeconds(1);
                DispatcherTimer.Tick += DispatcherTimer_Tick;
                DispatcherTimer.Start();
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// While time remains, it subtracts one second and then redraws. The tick after the
        /// remaining time reaches zero stops the timer and runs the timeout path. Example with 3000
        /// ms: ticks show 02, 01 and 00 seconds, and the fourth tick stops and times out.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (KeyValidTillTimeSpan.TotalSeconds > 0)
                {
                    KeyValidTillTimeSpan = KeyValidTillTimeSpan.Subtract(TimeSpan.FromSeconds(1));
                    UpdateTimeDisplay();
                }
                else
                {
                    DispatcherTimer.Stop();
                    HandleKeyValidTimerRanOut();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        private void UpdateTimeDisplay()
        {
            try
            {
                // With TotalHours below 1, Minutes is the whole minutes left, so the event fires
                // on every tick from 1:59 down to 0:00.
                if(KeyValidTillTimeSpan.TotalHours < 1)
                {
                    if (KeyValidTillTimeSpan.Minutes < 2)
                    {
                        SessionExpiryTimerAboutToExpire?.Invoke();
                    }
                }

                // Each part is prefixed by a space. Hours and minutes are omitted when zero,
                // seconds are always present, and days are never shown. Example: 3725000 ms after
                // one tick is 1:02:04, which gives " 01 hour 02 minutes 04 seconds".
                string TimeString = "";

                if(KeyValidTillTimeSpan.Hours > 0)
                {
                    if(KeyValidTillTimeSpan.Hours > 1)
                    {
                        TimeString += $" {KeyValidTillTimeSpan.Hours:D2} hours";
                    }
                    else
                    {
                        TimeString += $" {KeyValidTillTimeSpan.Hours:D2} hour";
                    }
                }
                if(KeyValidTillTimeSpan.Minutes > 0)
                {
                    if (KeyValidTillTimeSpan.Minutes > 1)
                    {
                        TimeString += $" {KeyValidTillTimeSpan.Minutes:D2} minutes";
                    }
                    else
                    {
                        TimeString += $" {KeyValidTillTimeSpan.Minutes:D2} minute";
                    }
                }
                // Seconds of 0 or 1 take the singular, so zero prints " 00 second".
                if(KeyValidTillTimeSpan.Seconds > 1)
                {
                    TimeString += $" {KeyValidTillTimeSpan.Seconds:D2} seconds";
                }
                else
                {
                    TimeString += $" {KeyValidTillTimeSpan.Seconds:D2} second";
                }
                KeyValidTill = TimeString;
            }
            catch(Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// This requires the main window's DataContext to be a MainViewModel. Otherwise the as-cast
        /// yields null, and the call throws into the crash handler.
        /// </summary>
        private void HandleKeyValidTimerRanOut()
        {
            try
            {
                var main = System.Windows.Application.Current.MainWindow;
                (main.DataContext as MainViewModel).CustomerJoinDurationTimerExceeded();
                Logger.Instance?.Info("Moved to CustomerJoinDurationTimerExceeded page");
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// The IsEnabled check means that a repeated ATT_AGENT_UP, or one that arrives after the
        /// countdown ended, neither stops the timer nor logs again.
        /// </summary>
        private void StopCustomerJoinDurationTimer()
        {
            try
            {
                if (DispatcherTimer.IsEnabled)
                {
                    DispatcherTimer.Stop();
                    Logger.Instance?.Info("Customer join duration timer stopped");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
        /// <summary>
        /// The lifetime arrives as a string of milliseconds. "300000" becomes five minutes and
        /// starts the timer. "0" or "-5" only logs, leaving the timer stopped and KeyValidTill
        /// null. Non-integer text, including numbers beyond int range, shows the dash placeholder.
        /// With a valid value the display stays empty until the first tick, one second later.
        /// </summary>
        private void ConfigureKeyValidTillTimer(string KeyValidTill)
        {
            try
            {
                if (int.TryParse(KeyValidTill, out int KeyValidTillValue))
                {
                    if (KeyValidTillValue > 0)
                    {
                        KeyValidTillTimeSpan = TimeSpan.FromMilliseconds(KeyValidTillValue);
                        StartKeyValidTillTimer();
                    }
                    else
                    {
                        Logger.Instance?.Error($"KeyValidTill value is {KeyValidTillValue}");
                    }
                }
                else
                {
                    this.KeyValidTill = $"-- hours -- minutes -- seconds";
                    Logger.Instance?.Error($"Invalid input from rendering engine for KeyValidTill");
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        #endregion

        #region Language Files Properties
        #region KeyValidTill Section
        private string _KeyValidTill;
        public string KeyValidTill
        {
            get { return _KeyValidTill; }
            set
            {
                // Change notification is raised only when the text actually differs.
                if (_KeyValidTill != value)
                {
                    _KeyValidTill = value;
                    OnPropertyChanged("KeyValidTill");
                }

            }
        }
        #endregion
        #region Guide Message Section 
        private string _GuideMessage;
        public string GuideMessage
        {
            get { return _GuideMessage; }
            set
            {
                if (_GuideMessage != value)
                {
                    _GuideMessage = value;
                    OnPropertyChanged("GuideMessage");
                }
            }
        }
        #endregion
        #region Join URL Section
        private string _JoinURL;
        public string JoinURL
        {
            get { return _JoinURL; }
            set
            {
                // Unlike KeyValidTill, this notifies on every set, even with an unchanged value.
                _JoinURL = value;
                OnPropertyChanged("JoinURL");
            }
        }
        #endregion
        #region Copy Command 
        private CommandBase _CopyTextToClipboardCommand;
        public CommandBase CopyTextToClipboardCommand
        {
            get { return _CopyTextToClipboardCommand; }
            set
            {
                _CopyTextToClipboardCommand = value;
                OnPropertyChanged("CopyTextToClipboardCommand");
            }
        }
        #endregion
        #region Email Command
        private CommandBase _InviteCustomerViaEmailCommand;
        public CommandBase InviteCustomerViaEmailCommand
        {
            get { return _InviteCustomerViaEmailCommand; }
            set
            {
                _InviteCustomerViaEmailCommand = value;
                OnPropertyChanged("InviteCustomerViaEmailCommand");
            }
        }
        #endregion
        #endregion
        #region Session ID
        /// <summary>
        /// Groups the raw ID as 3-3-rest, so "ABCDEFGH" becomes "ABC-DEF-GH", and null or empty
        /// gives "". The ID needs at least six characters, because Substring(3, 3) throws otherwise
        /// and this getter has no catch.
        /// </summary>
        public string SessionID {
            get 
            {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(_SessionID))
                {
                    sb.Append(_SessionID.Substring(0, 3));
                    sb.Append('-');
                    sb.Append(_SessionID.Substring(3, 3));
                    sb.Append('-');
                    sb.Append(_SessionID.Substring(6));
                }
                return sb.ToString();
            }
        }
        #endregion
        #region ProtocolHandler
        /// <summary>
        /// Assigned only in the constructor and used by RegisterHandlers.
        /// </summary>
        private IProtocolHandler ProtocolHandler { get; }
        #endregion
        #endregion
    }
}
