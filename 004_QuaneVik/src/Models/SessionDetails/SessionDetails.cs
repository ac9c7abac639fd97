/*
 * Holds one session's settings and state: it reads them from the startup command line and fills in
 * more as gateway protocol lines arrive. The constructor first registers this object for four
 * protocol prefixes with the protocol handler. It then rebuilds the argument string and parses the
 * known flags. HandleProtocol later routes each incoming line by its prefix, and
 * RequestAutoLogonPublicKey's reply comes back through it into ParseAutoLogonPublicKey.
 * FormRemoteControlInitProtocol turns the stored start time back into the same START_TIME line
 * format, so the value survives reconnections. Only SessionDuration, SessionTitle and IsSessionURS
 * raise PropertyChanged, and ClientID raises its own event.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq.Expressions;
using System.Windows;
using QuaneVik.Resources;
using QuaneVik.ViewModels;

namespace QuaneVik.Models.SessionDetails
{
    public class SessionDetails : ViewModelBase, IProtocolConsumer
    {
        public int CrashRelaunchedCount { get; set; }
        public string CommandLineArgs { get; set; } = string.Empty;
        public string SessionID { get; set; } = string.Empty;
        public string TechnicianEmail { get; set; } = string.Empty;
        public string Group { get; set; } = string.Empty;
        public string WebSocketPath { get; set; } = string.Empty;
        public string GatewayServer { get; set; } = string.Empty;
        public string AlternateGatewayServer { get; set; } = string.Empty;
        public string FileTransferGateway { get; set; } = string.Empty;
        public string AlternateFileTransferGateway { get; set; } = string.Empty;
        public string WebServer { get; set; } = string.Empty;
        public string JoinServer { get; set; } = string.Empty;


        /// <summary>
        /// Setting ClientID to a different value raises ClientIDChanged with the new value, not
        /// PropertyChanged. Setting the same value raises nothing.
        /// </summary>
        private string _ClientID = string.Empty;
        public string ClientID
        {
            get { return _ClientID; }
            set
            {
                if (_ClientID != value)
                {
                    _ClientID = value;
                    ClientIDChanged?.Invoke(this, value);
                }
            }
        }

        public string SessionNotesDigest { get; set; } = string.Empty;
        public string AutoLogonPublicKey { get; set; } = string.Empty;
        public string SessionToken { get; set; } = string.Empty;
        public string ClientToken { get; set; } = string.Empty;
        public string KeyValidTill { get; set; } = string.Empty;
        /// <summary>
        /// Zuid and Zsoid start as "0", not empty like the other string fields, and nothing in this
        /// class assigns them.
        /// </summary>
        public string Zuid { get; set; } = "0";
        public string Zsoid { get; set; } = "0";

        public event EventHandler<string> ClientIDChanged;

        public DateTime SharingStartedTime { get; set; }


        /// <summary>
        /// Kept in hh:mm:ss form. It is set from INIT_CURRENT_DURATION in HandleProtocol, and only
        /// a changed value notifies bindings.
        /// </summary>
        private string _SessionDuration = "00:00:00";
        public string SessionDuration
        {
            get { return _SessionDuration; }
            set
            {
                if (_SessionDuration != value)
                {
                    _SessionDuration = value;
                    OnPropertyChanged("SessionDuration");
                }
            }
        }


        /// <summary>
        /// Held as the concrete ProtocolHandler, cast from the interface passed in. If the argument
        /// is another implementation, the cast yields null and registration fails inside
        /// RegisterHandlers' catch.
        /// </summary>
        private readonly ProtocolHandler ProtocolHandler;

        private string _SessionTitle;
        public string SessionTitle
        {
            get => _SessionTitle;
            set
            {
                if (_SessionTitle != value)
                {
                    _SessionTitle = value;
                    OnPropertyChanged("SessionTitle");
                }
            }
        }

        private bool _IsSessionURS;
        public bool IsSessionURS
        {
            get => _IsSessionURS;
            set
            {
                if (_IsSessionURS != value)
                {
                    _IsSessionURS = value;
                    OnPropertyChanged("IsSessionURS");
                }
            }
        }

        public bool IsDemoOptionEnabled { get; set; }

        /// <summary>
        /// Feature tracking goes to the monitoring API of the web server (-ms).
        /// </summary>
        public bool IsMonitoringServerEnabled => !string.IsNullOrEmpty(WebServer);

        public SessionDetails(StartupEventArgs e, IProtocolHandler ProtocolHandler)
        {
            try
            {
                // This must come first, because RegisterHandlers uses this field.
                this.ProtocolHandler = (ProtocolHandler as ProtocolHandler)!;
                RegisterHandlers();
                // This runs before the flag loop, so CommandLineArgs holds every argument except
                // the ones it filters out, whether or not the loop recognizes them.
                FormCommandLineArguments(e);
                CrashRelaunchedCount = 0;
                IsSessionURS = false;
                IsDemoOptionEnabled = false;

                // Each recognized flag takes the next argument as its value and advances i past
                // it. If a flag is the last argument, reading its value throws. The catch logs it,
                // and later flags stay unparsed.
                for (int i = 0; i < e.Args.Length; i++)
                {
                    switch (e.Args[i])
                    {
                        case "-k":
                            SessionID = e.Args[i + 1];
                            Logger.Instance?.Info("Session key received");
                            i++;
                            break;

                        case "-email":
                            TechnicianEmail = e.Args[i + 1];
                            i += 1;
                            break;

                        case "-ms":
                            WebServer = e.Args[i + 1];
                            i += 1;
                            break;

                        case "-js":
                            JoinServer = e.Args[i + 1];
                            i += 1;
                            break;

                        case "-session_token":
                            SessionToken = e.Args[i + 1];
                            i++;
                            break;

                        case "-CrashRelaunchedCount":
                            // int.Parse throws on a non-numeric value, which ends parsing through
                            // the catch below.
                            CrashRelaunchedCount = int.Parse(e.Args[i + 1]);
                            i += 1;
                            break;

                        default:
                            Logger.Instance?.Debug("Unhandled command line argument: " + e.Args[i]);
                            break;
                    }
                }

                Logger.Instance?.Debug("Session details initialized successfully");
            }
            catch (Exception exception)
            {
                Logger.Instance?.Fatal("Fatal Error: " + exception.StackTrace + "\nErrorMessage: " + exception.Message);
            }
        }

        /// <summary>
        /// Appends the arguments to CommandLineArgs, each followed by a space. It drops
        /// -NewUICrashed, and drops -SharingStartedTime together with the value after it. For
        /// example, "-k abc -SharingStartedTime 123 -NewUICrashed" becomes "-k abc ". Because it
        /// appends, calling it again duplicates the content.
        /// </summary>
        public void FormCommandLineArguments(StartupEventArgs e)
        {
            try
            {
                for (int i = 0; i < e.Args.Length; i++)
                {
                    if (e.Args[i].Equals("-NewUICrashed"))
                    {
                        continue;
                    }

                    if (e.Args[i].Equals("-SharingStartedTime"))
                    {
                        i += 1;
                        continue;
                    }

                    CommandLineArgs += e.Args[i] + " ";
                }

                Logger.Instance?.Debug("CommandLineArgs: " + CommandLineArgs);
            }
            catch (Exception exception)
            {
                Logger.Instance?.Fatal("Fatal Error: " + exception.StackTrace + "\nErrorMessage: " + exception.Message);
            }
        }

        /// <summary>
        /// Subscribes this object to the four prefixes that HandleProtocol branches on. A failure
        /// is logged as fatal and passed to the crash handler.
        /// </summary>
        private void RegisterHandlers()
        {
            try
            {
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.FWD_AUTOLOGON, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_SESSION_NOTES_DIGEST, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_START_TIME, this);
                ProtocolHandler.RegisterToProtocol(ProtocolDefinitions.INIT_CURRENT_DURATION, this);
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// Splits the line on spaces, dropping empty entries, and checks the prefixes in this
        /// order, so the first matching prefix wins. Every branch except FWD_AUTOLOGON reads the
        /// second token. A line with no second token throws, and the catch passes it to the crash
        /// handler.
        /// </summary>
        public void HandleProtocol(string Protocol, string RemainingProtocolToBeProcessed = "")
        {
            try
            {
                string[] SplittedProtocol = Protocol.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (Protocol.StartsWith(ProtocolDefinitions.FWD_AUTOLOGON))
                {
                    // The auto logon reply is JSON carried in RemainingProtocolToBeProcessed, not
                    // in the split tokens.
                    ParseAutoLogonPublicKey(RemainingProtocolToBeProcessed);
                }
                else if(Protocol.StartsWith(ProtocolDefinitions.INIT_SESSION_NOTES_DIGEST))
                {
                    SessionNotesDigest = SplittedProtocol[1];
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.INIT_START_TIME))
                {
                    // A value that fails to parse leaves startTimeMilliseconds at 0, so it is
                    // treated the same as an explicit 0: sharing has not started.
                    long.TryParse(SplittedProtocol[1], out long startTimeMilliseconds);
                    if (startTimeMilliseconds != 0) { 
                        // Epoch milliseconds become local time. For example, 1000 is 00:00:01 UTC
                        // on 1 Jan 1970, shifted to the machine's zone.
                        SharingStartedTime = DateTimeOffset.FromUnixTimeMilliseconds(startTimeMilliseconds).LocalDateTime;
                    }
                    else
                    {
                        // default is DateTime.MinValue, which FormRemoteControlInitProtocol maps
                        // back to 0.
                        SharingStartedTime = default;

                    }
                }
                else if (Protocol.StartsWith(ProtocolDefinitions.INIT_CURRENT_DURATION))
                {
                    if (long.TryParse(SplittedProtocol[1], out long initDurationMilliseconds))
                    {
                        // The hh specifier is the TimeSpan's Hours component, which runs 0 to 23.
                        // For example, 3723000 ms gives "01:02:03", and 90000000 ms (25 h) gives
                        // "01:00:00".
                        SessionDuration =
                         TimeSpan.FromMilliseconds(initDurationMilliseconds).ToString(@"hh\:mm\:ss");
                    }
                }
                else
                {
                    Logger.Instance?.Info("Unhandled protocol: \n" + Protocol + "\n");
                }
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// Sends the key request only when no key is held yet. The reply arrives later as an
        /// FWD_AUTOLOGON line handled by ParseAutoLogonPublicKey.
        /// </summary>
        public void RequestAutoLogonPublicKey()
        {
            try
            {
                if (!string.IsNullOrEmpty(AutoLogonPublicKey))
                {
                    return;
                }

                JObject jsonObject = new JObject()
                {
                    { "requestCode", ProtocolDefinitions.FWD_AUTOLOGON_REQUEST_CODE },
                    { "requestMessage", ProtocolDefinitions.FWD_AUTOLOGON_PUBLIC_KEY },
                }; 

                // Formatting.None keeps the JSON on one line, so the whole message is the prefix,
                // one space and the JSON.
                string JsonString = jsonObject.ToString(Formatting.None);
                ProtocolHandler.SendProtocolToGateway(ProtocolDefinitions.FWD_AUTOLOGON + " " + JsonString);
                Logger.Instance?.Info("Requested auto logon public key");
            }
            catch (Exception e)
            {
                Logger.Instance?.Fatal("Fatal Error: " + e.StackTrace + "\nErrorMessage: " + e.Message);
            }
        }

        /// <summary>
        /// Asks the agent for its auto logon public key, against which the admin credentials are encrypted.
        /// </summary>
        public void RequestAuthChallenge()
        {
            RequestAutoLogonPublicKey();
        }

        /// <summary>
        /// Forms the START_TIME init line of this session (0 while sharing has not started), handed to the protocol consumers
        /// on every (re)connection so that the session timer keeps the time sharing started.
        /// </summary>
        public string FormRemoteControlInitProtocol()
        {
            // MinValue maps to 0, matching how HandleProtocol stores 0. Otherwise the local time
            // goes back to epoch milliseconds, so parsing and forming the line round-trip to the
            // same number.
            long StartTimeMilliseconds = SharingStartedTime == DateTime.MinValue ? 0 : new DateTimeOffset(SharingStartedTime).ToUnixTimeMilliseconds();
            return $"{ProtocolDefinitions.INIT_START_TIME} {StartTimeMilliseconds}";
        }

        /// <summary>
        /// Stores the responseData string from the JSON reply. An empty value clears the key, so a
        /// later RequestAutoLogonPublicKey asks again. Unparsable JSON or a missing responseData
        /// leaves the current key unchanged.
        /// </summary>
        private void ParseAutoLogonPublicKey(string AutoLogonResponse)
        {
            try
            {
                object parsedResponseJson;
                if (JsonUtils.ParseJsonString(AutoLogonResponse, out parsedResponseJson))
                {
                    string receivedAutoLogonPublicKey;
                    if (JsonUtils.TryGetString(parsedResponseJson, "responseData", out receivedAutoLogonPublicKey))
                    {
                        if (string.IsNullOrEmpty(receivedAutoLogonPublicKey))
                        {
                            AutoLogonPublicKey = string.Empty;
                            Logger.Instance?.Info("Received auto logon public key is empty.Reponse: " + AutoLogonResponse);
                        }
                        else
                        {
                            AutoLogonPublicKey = receivedAutoLogonPublicKey;
                            Logger.Instance?.Info("Received auto logon public key");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }
    }
}
