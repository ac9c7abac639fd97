/*
 * Defines the command words and composed messages of a space-separated text protocol as static
 * read-only string properties, plus three integer codes. Longer messages are built by joining
 * shorter tokens with a single space; for example, CMD_FWD and "AGENT_SETTINGS" give "FWD
 * AGENT_SETTINGS". A change to a base token such as CMD_FWD, CMD_ZP2, ZB_FT or INIT_INVALID
 * therefore flows into every property built from it. The values are set once, in declaration
 * order, when the type is first used, so a composed property has to stay below the tokens it
 * reads. A few values hold a {0} placeholder that has to be filled in before the text is used.
 */
namespace QuaneVik.Resources
{
    /// <summary>
    /// The class is static and its members are get-only auto-properties, so it has no instances and
    /// no setters. Each value is fixed once the type initializer has run, and every read returns
    /// that same string.
    /// </summary>
    public static class ProtocolDefinitions
    {
        #region General
        /// <summary>
        /// This is the base token of the FWD family. Most FWD_ properties below are this text, a
        /// space and a word, so editing it renames all of them together; for example, FWD_CAD reads
        /// "FWD CTRL_ALT_DEL".
        /// </summary>
        public static string CMD_FWD { get; } = "FWD";
        /// <summary>
        /// This is a separate literal, not CMD_FWD with a prefix, so a change to CMD_FWD leaves it
        /// and the APP_FWD_ recording messages untouched.
        /// </summary>
        public static string CMD_APP_FWD { get; } = "APP_FWD";
        /// <summary>
        /// This is the first word of every ATT_ message in the ATT region.
        /// </summary>
        public static string CMD_ATT { get; } = "ATT";
        public static string CMD_ZS { get; } = "ZS";
        public static string CMD_ZB { get; } = "ZB";
        /// <summary>
        /// Only ZP3_ENABLE_RECORDING reads this token; it is the first word of "ZP3
        /// ENABLE_RECORDING".
        /// </summary>
        public static string CMD_ZP3 { get; } = "ZP3";
        /// <summary>
        /// This token starts the ZP2 messages of the idle-timeout, virtual-monitor and throttle
        /// regions. Most of them put a literal "-1" as the second word.
        /// </summary>
        public static string CMD_ZP2 { get; } = "ZP2";
        public static string CMD_ZP1 { get; } = "ZP1";
        public static string CMD_ZP5 { get; } = "ZP5";
        public static string CMD_ASYNC_ZS { get; } = "ASYNC_ZS";
        /// <summary>
        /// CMD_UP and CMD_DOWN are reused as the third word of ATT_AGENT_UP and ATT_AGENT_DOWN.
        /// </summary>
        public static string CMD_UP { get; } = "UP";
        public static string CMD_DOWN { get; } = "DOWN";
        public static string CMD_LOST { get; } = "LOST";
        public static string CMD_AGENT { get; } = "AGENT";
        public static string CMD_VIEWER { get; } = "VIEWER";
        public static string CMD_ACK { get; } = "ACK";
        public static string CMD_RES { get; } = "RES";
        /// <summary>
        /// This token is the second word of ATT_CHECK_GW and ATT_RSP_OK.
        /// </summary>
        public static string CMD_ECHO { get; } = "ECHO";
        public static string CMD_PINGGW { get; } = "PINGGW";
        public static string CMD_CURSOR { get; } = "CUR";
        public static string CMD_IMAGETIME { get; } = "IMAGETIME";
        public static string CMD_SCROLL_VERTICAL { get; } = "MS";
        public static string CMD_SCROLL_HORIZONTAL { get; } = "MH";
        public static string CMD_MOUSE { get; } = "M";
        public static string CMD_KEYBOARD { get; } = "K";
        public static string CMD_DIFFCONN { get; } = "DIFFCONN";
        public static string CMD_SWITCHGW { get; } = "SWITCHGW";
        public static string CMD_MONITOR_DETAILS { get; } = "MONITOR_DETAILS";
        public static string CMD_NUMOFMONITORS { get; } = "NUMOFMONITORS";
        public static string CMD_CUR_MONITOR { get; } = "CUR_MONITOR";
        /// <summary>
        /// The value has internal spaces, so code that splits text on spaces sees three words here,
        /// not one.
        /// </summary>
        public static string CMD_CHAT_MSG { get; } = "CMD CHAT MSG";
        public static string CMD_ERROR_NOT_SUPPORTED { get; } = "ERROR_NOT_SUPPORTED";
        public static string CMD_ERROR_SUCCESS { get; } = "ERROR_SUCCESS";
        public static string CMD_REFRESH { get; } = "REFRESH";
        /// <summary>
        /// The full text is spelled out rather than built from CMD_REFRESH. It starts with the same
        /// word today, but a change to CMD_REFRESH will not reach it.
        /// </summary>
        public static string REFRESH_FORCE_REFRESH { get; } = "REFRESH FORCE_REFRESH";
        #endregion

        #region ATT
        /// <summary>
        /// Concatenation gives "ATT CONN UP A". ATT_AGENT_DOWN differs only in its third word: "ATT
        /// CONN DOWN A".
        /// </summary>
        public static string ATT_AGENT_UP { get; } = CMD_ATT + " " + "CONN" + " " + CMD_UP + " " + "A";
        public static string ATT_AGENT_DOWN { get; } = CMD_ATT + " " + "CONN" + " " + CMD_DOWN + " " + "A";
        /// <summary>
        /// Gives "ATT ECHO CHECK GW"; the reply on the next line reads "ATT ECHO RESP OK".
        /// </summary>
        public static string ATT_CHECK_GW { get; } = CMD_ATT + " " + CMD_ECHO + " " + "CHECK GW";
        public static string ATT_RSP_OK { get; } = CMD_ATT + " " + CMD_ECHO + " " + "RESP OK";
        /// <summary>
        /// The literal repeats the name-like word ATT_STOP_ALL_RCVD inside the text, giving "ATT
        /// STOP NOW ATT_STOP_ALL_RCVD".
        /// </summary>
        public static string ATT_STOP_ALL_RCVD { get; } = CMD_ATT + " " + "STOP NOW ATT_STOP_ALL_RCVD";
        public static string ATT_STOP_ALL { get; } = CMD_ATT + " " + "STOP ALL";
        public static string ATT_SHARE_START { get; } = CMD_ATT + " " + "SHARE START";
        public static string ATT_SHARE_STOP { get; } = CMD_ATT + " " + "SHARE STOP";
        /// <summary>
        /// "ATT STOP" is a prefix of ATT_STOP_ALL and ATT_STOP_ALL_RCVD, so a StartsWith test
        /// against it also matches those two longer messages.
        /// </summary>
        public static string ATT_STOP { get; } = CMD_ATT + " " + "STOP";
        #endregion

        #region ZB
        /// <summary>
        /// These ZB sub-tokens are bare words that do not include CMD_ZB's text. They are joined
        /// with other tokens further down, as in ZB_FT_PERMIT ("FT PERMIT").
        /// </summary>
        public static string ZB_STREAMING { get; } = "S";
        public static string ZB_CLIPBOARD { get; } = "CL";
        public static string ZB_FT { get; } = "FT";
        public static string ZB_PERMIT { get; } = "PERMIT";
        public static string ZB_FB { get; } = "FB";
        public static string ZB_ID { get; } = "ID";
        public static string ZB_FILE { get; } = "FILE";
        /// <summary>
        /// ZB_END is the one value in this region that carries CMD_ZB, giving "ZB END". ZB_END_FT
        /// later extends it to "ZB END FT".
        /// </summary>
        public static string ZB_END { get; } = CMD_ZB + " " + "END";
        #endregion

        #region INIT
        /// <summary>
        /// This is a two-word literal, so code that splits on spaces sees "INIT" and "SESSION"
        /// separately.
        /// </summary>
        public static string CMD_INIT_SESSION { get; } = "INIT SESSION";
        public static string INIT_SUCCEEDED { get; } = "SUCCEEDED";
        public static string INIT_DISCONNECTED { get; } = "DISCONNECTED";
        public static string INIT_INVALID { get; } = "INVALID";
        /// <summary>
        /// Built from INIT_INVALID, these three read "INVALID KEY", "INVALID PROTOCOL" and "INVALID
        /// VERSION". INIT_INVALID alone is a prefix of all three.
        /// </summary>
        public static string INIT_INVALID_KEY { get; } = INIT_INVALID + " " + "KEY";
        public static string CMD_INVALID_PROTOCOL { get; } = INIT_INVALID + " " + "PROTOCOL";
        public static string INIT_INVALID_VERSION { get; } = INIT_INVALID + " " + "VERSION";

        /// <summary>
        /// These are bare field words with no INIT or FWD prefix.
        /// </summary>
        public static string INIT_FEATURES { get; } = "FEATURES";
        public static string INIT_SESSION_NOTES_DIGEST { get; } = "SESSION_NOTES_DIGEST";
        public static string INIT_CURRENT_DURATION { get; } = "CURRENT_DURATION";
        public static string INIT_START_TIME { get; } = "START_TIME";
        public static string INIT_DBPROXY { get; } = "DBPROXY";
        /// <summary>
        /// This value and INIT_SESSION_EXPIRED contain a space, unlike the underscore-joined words
        /// around them.
        /// </summary>
        public static string INIT_RECONNECT_LATER { get; } = "RECONNECT LATER";
        public static string INIT_SESSION_EXPIRED { get; } = "SESSION EXPIRED";
        public static string INIT_EXCEPTION { get; } = "EXCEPTION";
        public static string INIT_GW_REGION { get; } = "GW_REGION";
        public static string INIT_GW_COUNTRY_NAME { get; } = "GW_COUNTRY_NAME";
        #endregion

        #region FWD
        /// <summary>
        /// Each value in this region is CMD_FWD, a space and one underscore-joined word, for
        /// example "FWD CLEAR_CACHE".
        /// </summary>
        public static string FWD_AGENT_SETTINGS { get; } = CMD_FWD + " " + "AGENT_SETTINGS";
        public static string FWD_GENERAL_SETTINGS { get; } = CMD_FWD + " " + "GENERAL_SETTINGS";
        public static string FWD_AGENT_SERVICE_DETAILS { get; } = CMD_FWD + " " + "AGENT_SERVICE_DETAILS";
        public static string FWD_SHARING_STATUS { get; } = CMD_FWD + " " + "SHARING_STATUS";
        public static string FWD_DEVICE_DETAILS { get; } = CMD_FWD + " " + "DEVICE_DETAILS";
        public static string FWD_SEND_DEVICE_DETAILS { get; } = CMD_FWD + " " + "SEND_DEVICE_DETAILS";
        public static string FWD_CLEAR_CACHE { get; } = CMD_FWD + " " + "CLEAR_CACHE";
        #endregion

        #region General FWD messages
        /// <summary>
        /// Despite the region name, these values carry no FWD prefix; they are bare words.
        /// </summary>
        public static string CMD_CUST_CLOSED { get; } = "CUST_CLOSED";
        public static string CMD_SESSION_TIMEOUT { get; } = "SESSION_TIMEOUT";
        public static string CMD_REBOOT { get; } = "REBOOT";
        public static string CMD_LOGOUT { get; } = "LOGOUT";
        public static string CMD_LOGON { get; } = "LOGON";
        public static string CMD_TECH_REBOOT { get; } = "TECH_REBOOT";

        #endregion

        #region ZP2

        /// <summary>
        /// The literal "-1" sits between the command and the topic, giving "ZP2 -1 IDLE_TIMEOUT".
        /// The two responses below extend this string.
        /// </summary>
        public static string ZP2_IDLE_TIMEOUT { get; } = CMD_ZP2 + " " + "-1" + " " + "IDLE_TIMEOUT";
        /// <summary>
        /// This value and SESSION_NOT_IDLE are bare words, not joined to ZP2_IDLE_TIMEOUT.
        /// </summary>
        public static string ZP2_IDLE_TIMEOUT_SESSION_END_CONFIRMATION { get; } = "SESSION_END_CONFIRMATION";
        public static string ZP2_IDLE_TIMEOUT_SESSION_NOT_IDLE { get; } = "SESSION_NOT_IDLE";
        public static string ZP2_IDLE_TIMEOUT_SESSION_END_CONFIRMATION_RESP { get; } = ZP2_IDLE_TIMEOUT + " " + "SESSION_END_CONFIRMATION_RESP";
        /// <summary>
        /// Traced through the chain, this reads "ZP2 -1 IDLE_TIMEOUT SESSION_END_CONFIRMATION_RESP
        /// KEEP_SESSION". The END_SESSION sibling differs only in its last word.
        /// </summary>
        public static string ZP2_IDLE_TIMEOUT_SESSION_END_CONFIRMATION_RESP_IDLE_KEEP_SESSION { get; } = ZP2_IDLE_TIMEOUT_SESSION_END_CONFIRMATION_RESP + " " + "KEEP_SESSION";
        public static string ZP2_IDLE_TIMEOUT_SESSION_END_CONFIRMATION_RESP_IDLE_END_SESSION { get; } = ZP2_IDLE_TIMEOUT_SESSION_END_CONFIRMATION_RESP + " " + "END_SESSION";

        #endregion

        #region ZP3
        /// <summary>
        /// These are built from CMD_APP_FWD, giving "APP_FWD START_RECORDING" and "APP_FWD
        /// STOP_RECORDING".
        /// </summary>
        public static string APP_FWD_START_RECORDING { get; } = CMD_APP_FWD + " " + "START_RECORDING";
        public static string APP_FWD_STOP_RECORDING { get; } = CMD_APP_FWD + " " + "STOP_RECORDING";
        /// <summary>
        /// Gives "ZP3 ENABLE_RECORDING".
        /// </summary>
        public static string ZP3_ENABLE_RECORDING { get; } = CMD_ZP3 + " " + "ENABLE_RECORDING";


        #endregion


        #region FWD SERVICE_MODE_*
		
		/// <summary>
		/// "FWD SERVICE_MODE" is a prefix of every FWD_SERVICE_MODE_* value in this region, so a
		/// prefix test against it also matches the longer ones.
		/// </summary>
		public static string FWD_SERVICE_MODE { get; } = CMD_FWD + " " + "SERVICE_MODE";
        /// <summary>
        /// "_OLD" is appended with no space, giving "FWD SERVICE_MODE_OLD" as a single second word.
        /// </summary>
        public static string FWD_SERVICE_MODE_OLD { get; } = FWD_SERVICE_MODE + "_OLD";

        //SERVICE_MODE_VIEWERCRED
        public static string FWD_SERVICE_MODE_VIEWERCRED { get; } = CMD_FWD + " " + "SERVICE_MODE_VIEWERCRED";
        /// <summary>
        /// This code is an int, not a string, so it has to be converted when it is placed in
        /// message text. It pairs with the "LOGIN" word on the next line.
        /// </summary>
        public static int SERVICEMODE_VIEWERCRED_REQUEST_CODE { get; } = 1001;
        public static string SERVICEMODE_VIEWERCRED_REQUEST_MESSAGE { get; } = "LOGIN";

        //RAS_VCRED
        public static string FWD_RAS_VCRED { get; } = CMD_FWD + " " + "RAS_VCRED";
        /// <summary>
        /// These outcome words have no prefix, unlike FWD_RAS_VCRED, which reads "FWD RAS_VCRED".
        /// </summary>
        public static string FWD_RAS_VCRED_LOGON_SUCCESS { get; } = "LOGON_SUCCESS";
        public static string FWD_RAS_VCRED_LOGON_FAILURE { get; } = "LOGON_FAILURE";

        public static string FWD_SERVICE_MODE_REQUEST { get; } = CMD_FWD + " " + "SERVICE_MODE_REQUEST";
        public static string FWD_SERVICE_MODE_RESPONSE { get; } = CMD_FWD + " " + "SERVICE_MODE_RESPONSE";
        /// <summary>
        /// Gives "FWD SERVICE_MODE_RESPONSE RETRY_LATER"; the next value ends in
        /// SUCCESS_CURRENT_ADMIN instead.
        /// </summary>
        public static string FWD_SERVICE_MODE_RESPONSE_RETRY_LATER { get; } = FWD_SERVICE_MODE_RESPONSE + " " + "RETRY_LATER";
        public static string FWD_SERVICE_MODE_RESPONSE_SUCCESS_CURRENT_ADMIN { get; } = FWD_SERVICE_MODE_RESPONSE + " " + "SUCCESS_CURRENT_ADMIN";
        /// <summary>
        /// CMD_CONTINUE must stay above the line that uses it, because static initializers run in
        /// text order. If it were moved below, the next property would be built from null and read
        /// "FWD SERVICE_MODE_RESPONSE " with a trailing space.
        /// </summary>
        public static string CMD_CONTINUE { get; } = "CONTINUE";
        public static string FWD_SERVICE_MODE_RESPONSE_CONTINUE { get; } = FWD_SERVICE_MODE_RESPONSE + " " + CMD_CONTINUE;
        /// <summary>
        /// This is another int code, kept next to the CONTINUE response.
        /// </summary>
        public static int FWD_SERVICE_MODE_RESPONSE_CONTINUE_ERROR_CODE { get; } = 1223;
        public static string FWD_ALREADY_SERVICE_AGENT_RUNNING_IGNORING_SERVICEMODE_REQUEST { get; } = CMD_FWD + " " + "ALREADY_SERVICE_AGENT_RUNNING_IGNORING_SERVICEMODE_REQUEST";
        public static string FWD_SERVICE_CONFIRM { get; } = CMD_FWD + " " + "SERVICE_CONFIRM";

        #endregion

        #region RESOLUTION

        /// <summary>
        /// Unlike its neighbours, this value ends with a trailing space, so text appended to it is
        /// already separated. Comparisons have to keep or trim that space consistently.
        /// </summary>
        public static string FWD_MONITOR_RESOLUTION_DETAILS { get; } = CMD_FWD + " " + "MONITOR_RESOLUTION_DETAILS" + " ";
        public static string FWD_VIEWER_RES { get; } = CMD_FWD + " " + "VIEWER_RES";
        public static string FWD_REQUEST_RESOLUTION { get; } = CMD_FWD + " " + "REQUEST_RESOLUTION";
        public static string FWD_CURRENT_RESOLUTION { get; } = CMD_FWD + " " + "CURRENT_RESOLUTION";
        public static string FWD_SCREEN_RES_CHANGED { get; } = CMD_FWD + " " + "SCREEN_RES_CHANGED";
        public static string FWD_MONITOR_CONNECTED { get; } = CMD_FWD + " " + "MONITOR_CONNECTED";
        public static string FWD_MONITOR_DISCONNECTED { get; } = CMD_FWD + " " + "MONITOR_DISCONNECTED";
        
        #endregion Fwd RESOLUTION

        #region REMOTE PRINT

        /// <summary>
        /// Despite the ZB_ name, the text has no ZB word: it reads "FT PERMIT PRN", built from
        /// ZB_FT and ZB_PERMIT.
        /// </summary>
        public static string ZB_FT_PERMIT_PRN { get; } = ZB_FT + " " + ZB_PERMIT + " " + "PRN";
        public static string FWD_REMOTE_PRINT { get; } = CMD_FWD + " " + "REMOTE_PRINT";
        /// <summary>
        /// The word repeats, giving "FWD REMOTE_PRINT REMOTE_PRINT_STATUS". The CONFIG and
        /// NOTIFICATION values follow the same pattern.
        /// </summary>
        public static string FWD_REMOTE_PRINT_STATUS { get; } = FWD_REMOTE_PRINT + " " + "REMOTE_PRINT_STATUS";
        public static string FWD_REMOTE_PRINT_CONFIG { get; } = FWD_REMOTE_PRINT + " " + "REMOTE_PRINT_CONFIG";
        public static string FWD_REMOTE_PRINT_NOTIFICATION { get; } = FWD_REMOTE_PRINT + " " + "REMOTE_PRINT_NOTIFICATION";

        #endregion

        #region REMOTE AUDIO

        public static string FWD_REMOTE_AUDIO { get; } = CMD_FWD + " " + "REMOTE_AUDIO";
        /// <summary>
        /// The value's word order, CAPTURE_CLIENT_SUPPORTED, differs from the property name's, so
        /// matching must go by the value: "FWD REMOTE_AUDIO CAPTURE_CLIENT_SUPPORTED".
        /// </summary>
        public static string FWD_REMOTE_AUDIO_CLIENT_CAPTURE_SUPPORTED { get; } = FWD_REMOTE_AUDIO + " " + "CAPTURE_CLIENT_SUPPORTED";
        public static string FWD_REMOTE_AUDIO_CLIENT_CAPTURE_NOT_SUPPORTED { get; } = FWD_REMOTE_AUDIO + " " + "CAPTURE_CLIENT_NOT_SUPPORTED";
        /// <summary>
        /// These two values do not start with CMD_ZP5's text; each is "REMOTE_AUDIO" followed by
        /// ENABLE or DISABLE.
        /// </summary>
        public static string ZP5_REMOTE_AUDIO_ENABLE { get; } = "REMOTE_AUDIO ENABLE";
        public static string ZP5_REMOTE_AUDIO_DISABLE { get; } = "REMOTE_AUDIO DISABLE";
        #endregion

        #region QUICK LAUNCH
        public static string FWD_QUICK_LAUNCH { get; } = CMD_FWD + " " + "QUICK_LAUNCH";
        /// <summary>
        /// The three option families read "FWD QUICK_LAUNCH QO", "FWD QUICK_LAUNCH PO" and "FWD
        /// QUICK_LAUNCH AT". FWD_QUICK_LAUNCH is a prefix of each.
        /// </summary>
        public static string FWD_QUICK_OPTION { get; } = FWD_QUICK_LAUNCH + " " + "QO";
        public static string FWD_POWER_OPTION { get; } = FWD_QUICK_LAUNCH + " " + "PO";
        public static string FWD_ADMIN_TASK { get; } = FWD_QUICK_LAUNCH + " " + "AT";
        //Power Options
        public static string PO_LockScreen { get; } = "PO_LOCK_USER";
        /// <summary>
        /// The PO_ values are standalone words. "REBOOT_REQUEST" is a suffix of both
        /// NORMAL_REBOOT_REQUEST and SAFE_MODE_REBOOT_REQUEST, so an EndsWith or Contains test
        /// matches all three.
        /// </summary>
        public static string PO_LogOff { get; } = "PO_LOGOFF_USER";
        public static string PO_ShutDown { get; } = "PO_SHUTDOWN";
        public static string PO_Reboot_Request { get; } = "REBOOT_REQUEST";
        public static string PO_Normal_Reboot { get; } = "NORMAL_REBOOT_REQUEST";
        public static string PO_Safe_Reboot { get; } = "SAFE_MODE_REBOOT_REQUEST";
        //Quick Launch Options
        public static string QO_TaskManager { get; } = "QO_TASK_MANAGER";
        /// <summary>
        /// Each quick-launch value here begins with "QO_". The wire text is abbreviated and
        /// sometimes differs from the property name, so renaming a property does not change what is
        /// sent.
        /// </summary>
        public static string QO_ControlPanel { get; } = "QO_CONTROL_PANEL";
        public static string QO_Registry { get; } = "QO_REGISTRY";
        public static string QO_EventViewer { get; } = "QO_EVENT_VIEWER";
        public static string QO_Services { get; } = "QO_SERVICES";
        public static string QO_PerformanceMonitor { get; } = "QO_PERF_MONITOR";
        public static string QO_DeviceManager { get; } = "QO_DEVICE_MANAGER";
        public static string QO_GroupPolicyEditor { get; } = "QO_GROUP_POLICY";
        public static string QO_LocalSecurityPolicy { get; } = "QO_LOCAL_SEC_POLICY";
        public static string QO_ComputerManagerment { get; } = "QO_COMP_MANAGEMENT";
        public static string QO_CommandPrompt { get; } = "QO_CMD_WINDOW";
        public static string QO_NSLookup { get; } = "QO_NS_LOOKUP";
        public static string QO_NetworkConnections { get; } = "QO_NTW_CONNECTIONS";
        public static string QO_SystemProperties { get; } = "QO_SYSTEM_PROPS";
        public static string QO_SystemInformation { get; } = "QO_SYSTEM_INFO";
        public static string QO_Firewall { get; } = "QO_FIREWALL";
        public static string QO_HelpCentre { get; } = "QO_HELP_CENTRE";
        public static string QO_DisplaySettings { get; } = "QO_DISP_SETTINGS";
        public static string QO_FileShareManagement { get; } = "QO_FILESHARE_MGMT";
        public static string QO_AddRemovePrograms { get; } = "QO_ADD_REM_PROGRAM";
        public static string QO_CharacterMap { get; } = "QO_CHARACTER_MAP";
        public static string QO_FileShareProperty { get; } = "QO_FSHARE_PROPERTY";
        public static string QO_ImageMounter { get; } = "QO_IMAGE_MOUNTER";
        public static string QO_LanguageSelector { get; } = "QO_LANGUAGE_SELECTOR";
        public static string QO_PowerStatistics { get; } = "QO_POWER_STATICS";
        public static string QO_SessionProperty { get; } = "QO_SESSION_PROPERTY";
        public static string QO_Software { get; } = "QO_SYSTEM_SOFTWARE";
        public static string QO_SystemContacts { get; } = "QO_SYSTEM_CONTACTS";
        public static string QO_SystemDisk { get; } = "QO_SYSTEM_DISK";
        public static string QO_SystemHelp { get; } = "QO_SYSTEM_HELP";
        public static string QO_SystemLog { get; } = "QO_SYSTEM_LOG";
        public static string QO_SystemMonitor { get; } = "QO_SYSTEM_MONITOR";
        public static string QO_SystemTerminal { get; } = "QO_SYSTEM_TERMINAL";
        public static string QO_ActivityMonitor { get; } = "QO_ACTIVITY_MONITOR";
        public static string QO_DiskUtility { get; } = "QO_DISK_UTILS";
        public static string QO_Terminal { get; } = "QO_TERMINAL";
        public static string QO_ConsoleLog { get; } = "QO_CONSOLE_LOG";
        public static string QO_NetworkPreference { get; } = "QO_NETWORK_PREF";
        public static string QO_DisplayPreference { get; } = "QO_DISPLAY_PREF";
        public static string QO_EnergySaver { get; } = "QO_ENERGY_PREF";
        public static string QO_SecurityPrivacy { get; } = "QO_SECURITY_PREF";
        public static string QO_SharingPrefernce { get; } = "QO_SHARING_PREF";
        //Admin Task Options
        public static string AT_CleanupDisk { get; } = "AT_DELETE_TEMP";
        /// <summary>
        /// Each admin-task value begins with "AT_". As with the QO_ list, the text, not the
        /// property name, is what a comparison sees.
        /// </summary>
        public static string AT_ConfigureCleanup { get; } = "AT_DELTEMP_CONFIG";
        public static string AT_TaskScheduler { get; } = "AT_SCHEDULT_TASK";
        public static string AT_UpdateGroupPolicy { get; } = "AT_GP_UPDATE";

        #endregion

        #region Image Quality details

        /// <summary>
        /// Reads "FWD IMG_QUALITY SET {0}". Filling the placeholder with IMG_QUALITY_75, for
        /// example, gives "FWD IMG_QUALITY SET 75_PERCENT".
        /// </summary>
        public static string FWD_SET_IMAGE_QUALITY { get; } = CMD_FWD + " " + "IMG_QUALITY" + " " + "SET" + " " + "{0}";
        public static string IMG_QUALITY_AUTO { get; } = "AUTOMATIC";
        public static string IMG_QUALITY_100 { get; } = "100_PERCENT";
        public static string IMG_QUALITY_75 { get; } = "75_PERCENT";
        public static string IMG_QUALITY_50 { get; } = "50_PERCENT";
        public static string IMG_QUALITY_25 { get; } = "25_PERCENT";

        /// <summary>
        /// This is a plain two-word value with no placeholder, unlike FWD_SET_IMAGE_QUALITY.
        /// </summary>
        public static string FWD_IMAGE_QUALITY_DETAILS { get; } = CMD_FWD + " " + "IMAGE_QUALITY_DETAILS";

        #endregion

        #region Remote Cursor

        /// <summary>
        /// Reads "FWD ENABLE_REMOTE_CURSOR {0}". The placeholder has to be filled before use, or
        /// the braces stay in the text.
        /// </summary>
        public static string FWD_ENABLE_REMOTE_CURSOR { get; } = CMD_FWD + " " + "ENABLE_REMOTE_CURSOR" + " " + "{0}";

        #endregion Remote Cursor

        #region Blanking

        /// <summary>
        /// Gives "FWD BLANK".
        /// </summary>
        public static string FWD_BLACKEN_MONITOR { get; } = CMD_FWD + " " + "BLANK";

        #endregion Blanking

        #region CAD

        /// <summary>
        /// Unlike the FWD_ commands, this value is a human-readable sentence with no FWD prefix.
        /// </summary>
        public static string FWD_UNBLANK_DUE_TO_CAD { get; } = "The screen is unblanked due to CAD!";

        #endregion

        #region BLOCK_INPUT

        /// <summary>
        /// Gives "FWD BLOCK_INPUT".
        /// </summary>
        public static string FWD_BLOCK_INPUT { get; } = CMD_FWD + " " + "BLOCK_INPUT";

        #endregion BLOCK_INPUT

        #region CAD in BLOCK_INPUT

        /// <summary>
        /// This is a plain sentence, not a prefixed command, like FWD_UNBLANK_DUE_TO_CAD.
        /// </summary>
        public static string FWD_UNBLOCK_DUE_TO_CAD { get; } = "Input is unblocked due to CAD!";

        #endregion CAD in BLOCK_INPUT
 
        #region AUTOLOGON

        //AUTOLOGON
        public static string FWD_AUTOLOGON { get; } = CMD_FWD + " " + "AUTOLOGON";
        /// <summary>
        /// This is an int code for the AUTOLOGON exchange, converted to text wherever it is sent.
        /// PUBLIC_KEY on the next line is a bare word.
        /// </summary>
        public static int FWD_AUTOLOGON_REQUEST_CODE { get; } = 1000;
        public static string FWD_AUTOLOGON_PUBLIC_KEY { get; } = "PUBLIC_KEY";

        #endregion AUTOLOGON

        #region IMAGE_ACCESS_DENIED

        //IMAGE_ACCESS_DENIED
        public static string FWD_ERROR_IMG_ACCESS_DENIED { get; } = CMD_FWD + " " + "ERROR_IMG_ACCESS_DENIED";
        /// <summary>
        /// "FWD ERROR_IMG_ACCESS_DENIED" is a prefix of this value, so a StartsWith test on the
        /// shorter one also matches the RDP variant.
        /// </summary>
        public static string FWD_ERROR_IMG_ACCESS_DENIED_ON_RDP { get; } = CMD_FWD + " " + "ERROR_IMG_ACCESS_DENIED_ON_RDP";

        #endregion IMAGE_ACCESS_DENIED

        #region REBOOT

        /// <summary>
        /// These read "FWD REBOOT_STATUS INITIATED" and "FWD REBOOT_STATUS RECONNECTED".
        /// </summary>
        public static string FWD_REBOOT_STATUS_INITIATED { get; } = CMD_FWD + " " + "REBOOT_STATUS" + " " + "INITIATED"; 
        public static string FWD_REBOOT_STATUS_RECONNECTED { get; } = CMD_FWD + " " + "REBOOT_STATUS" + " " + "RECONNECTED";
        public static string CMD_APPSERVER_NOTIFICATION { get; } = "APPSERVER_NOTIFICATION";
        /// <summary>
        /// Unlike the int codes above, this id is held as a string, so it is compared as text.
        /// </summary>
        public static string CMD_APPSERVER_NOTIFICATION_REBOOT_MSG_ID { get; } = "4052";

        #endregion Reboot

        #region Request

        /// <summary>
        /// These are bare REQUESTING_ words and two status words, with no command prefix.
        /// </summary>
        public static string RE_REQUEST_VIEWER_RES { get; } = "REQUESTING_VIEWER_RES";
        public static string RE_REQUEST_FIT_TO_SCREEN { get; } = "REQUESTING_FIT_TO_SCREEN";
        public static string RE_REQUEST_ACTUAL_SIZE { get; } = "REQUESTING_ACTUAL_SIZE";
        public static string RE_REQUEST_SHOW_REMOTE_CURSOR { get; } = "REQUESTING_SHOW_REMOTE_CURSOR";
        public static string RE_REQUEST_HIDE_REMOTE_CURSOR { get; } = "REQUESTING_HIDE_REMOTE_CURSOR";
        public static string RE_SESSION_ENDED { get; } = "SESSION_ENDED";
        public static string RE_HOSTED_SUCCESSFULLY { get; } = "HOSTED_SUCCESSFULLY";

        #endregion Reqest

        #region FILE TRANSFER

        //init
        public static string FWD_INIT_FILETRANSFER_AGENT { get; } = CMD_FWD + " " + "INIT_FILETRANSFER_APP" + " " + "AGENT";
        /// <summary>
        /// Gives "FWD INIT_FILETRANSFER_APP VIEWER"; the agent variant above ends in AGENT instead.
        /// </summary>
        public static string FWD_INIT_FILETRANSFER_VIEWER { get; } = CMD_FWD + " " + "INIT_FILETRANSFER_APP" + " " + "VIEWER";
        //permit prompt
        public static string ZB_FT_PERMIT { get; } = ZB_FT + " " + ZB_PERMIT ;
        /// <summary>
        /// Built from ZB_FT_PERMIT declared just above, this reads "FWD FT PERMIT CANCEL". It
        /// depends on that property being initialized first.
        /// </summary>
        public static string FWD_FT_PERMIT_CANCEL { get; } = CMD_FWD + " " + ZB_FT_PERMIT + " " + "CANCEL";
        //permit response
        public static string FWD_FT_ACK { get; } = CMD_FWD + " " + ZB_FT + " " + "ACK";
        /// <summary>
        /// Gives "FWD FT STOP"; the ACK value above reads "FWD FT ACK".
        /// </summary>
        public static string FWD_FT_STOP { get; } = CMD_FWD + " " + ZB_FT + " " + "STOP";
        /// <summary>
        /// Gives "FT PERMIT FILE". ZB_FT_PERMIT ("FT PERMIT") is a prefix of both this value and
        /// ZB_FT_PERMIT_PRN.
        /// </summary>
        public static string ZB_FT_PERMIT_FILE { get; } = ZB_FT_PERMIT + " " + "FILE";
        //end 
        public static string ZB_END_FT { get; } = ZB_END + " " + ZB_FT;
        //sendfile
        public static string FWD_FT_OPEN_SEND_FILE { get; } = CMD_FWD + " " + ZB_FT + " " + "OPEN" + " " + "SEND_FILE";
        /// <summary>
        /// Gives "FT TRANSFER_START", with no ZB word, unlike ZB_END_FT above ("ZB END FT").
        /// </summary>
        public static string FT_TRANSFER_START { get; } = ZB_FT + " " + "TRANSFER_START";
        #endregion

        #region VIRTUAL_MONITOR
        public static string CMD_VIRTUAL_MONITOR { get; } = "VIRTUAL_MONITOR";
        /// <summary>
        /// These give "VIRTUAL_MONITOR CREATE" and "VIRTUAL_MONITOR DESTROY". The ZP2 values below
        /// wrap them.
        /// </summary>
        public static string CMD_VIRTUAL_MONITOR_CREATE { get; } = CMD_VIRTUAL_MONITOR + " " + "CREATE";
        public static string CMD_VIRTUAL_MONITOR_DESTROY { get; } = CMD_VIRTUAL_MONITOR + " " + "DESTROY";
        /// <summary>
        /// Reads "ZP2 -1 VIRTUAL_MONITOR". It is a prefix of the CREATE, DESTROY, CLONED and
        /// OPEN_DISPLAY_SETTINGS values that use "-1".
        /// </summary>
        public static string ZP2_VIRTUAL_MONITOR { get; } = CMD_ZP2 + " " + "-1" + " " + CMD_VIRTUAL_MONITOR;
        public static string ZP2_VIRTUAL_MONITOR_CREATE { get; } = CMD_ZP2 + " " + "-1" + " " + CMD_VIRTUAL_MONITOR_CREATE;
        public static string ZP2_VIRTUAL_MONITOR_DESTROY { get; } = CMD_ZP2 + " " + "-1" + " " + CMD_VIRTUAL_MONITOR_DESTROY;
        /// <summary>
        /// The "-1" slot becomes a placeholder here: filling it with 7 gives "ZP2 7 VIRTUAL_MONITOR
        /// CREATE", and filling it with -1 reproduces ZP2_VIRTUAL_MONITOR_CREATE.
        /// </summary>
        public static string ZP2_CID_VIRTUAL_MONITOR_CREATE { get; } = CMD_ZP2 + " " + "{0}" + " " + CMD_VIRTUAL_MONITOR_CREATE;
        public static string ZP2_CID_VIRTUAL_MONITOR_DESTROY { get; } = CMD_ZP2 + " " + "{0}" + " " + CMD_VIRTUAL_MONITOR_DESTROY;

        /// <summary>
        /// Gives "ZP2 -1 VIRTUAL_MONITOR CLONED".
        /// </summary>
        public static string ZP2_VIRTUAL_MONITOR_CLONED { get; } = ZP2_VIRTUAL_MONITOR + " " + "CLONED";
        public static string ZP2_VIRTUAL_MONITOR_OPEN_DISPLAY_SETTINGS { get; } = ZP2_VIRTUAL_MONITOR + " " + "OPEN_DISPLAY_SETTINGS";
        /// <summary>
        /// Reads "ZP2 -1 HEADLESS_DEVICE", the same "-1" form as the virtual-monitor values.
        /// </summary>
        public static string ZP2_HEADLESS_DEVICE { get; } = CMD_ZP2 + " " + "-1" + " " + "HEADLESS_DEVICE";
        #endregion

        #region THROTTLE
        /// <summary>
        /// Reads "ZP2 -1 VIDEO_CODEC". The next value is a bare word with no prefix.
        /// </summary>
        public static string VIDEO_CODEC { get; } = CMD_ZP2 + " " + "-1" + " " + "VIDEO_CODEC";
        public static string URL_FIXED_THROTTLES_LIMIT_EXCEEDED { get; } = "URL_FIXED_THROTTLES_LIMIT_EXCEEDED";
        #endregion

        #region Ctrl_ALT
        public static string CMD_CTRL { get; } = "CTRL";
        #endregion

        #region CAD
        /// <summary>
        /// Gives "FWD CTRL_ALT_DEL".
        /// </summary>
        public static string FWD_CAD { get; } = CMD_FWD + " " + "CTRL_ALT_DEL";
        #endregion

        #region CONCERN
        /// <summary>
        /// These give "FWD USER_CONCERN_REQUEST" and "FWD USER_CONCERN_RESPONSE". SHARE_MONITOR is
        /// a bare word.
        /// </summary>
        public static string FWD_CONCERN_REQUEST { get; } = CMD_FWD + " " + "USER_CONCERN_REQUEST";
        public static string FWD_CONCERN_RESPONSE { get; } = CMD_FWD + " " + "USER_CONCERN_RESPONSE";
        public static string CMD_SHARE_MONITOR { get; } = "SHARE_MONITOR";
        #endregion
 

        #region FEATURE_CONFIG

        /// <summary>
        /// "FWD SETUP_URS_STATUS" is a prefix of the five status values below; for example, the
        /// accepted one reads "FWD SETUP_URS_STATUS ACCEPTED".
        /// </summary>
        public static string FWD_SETUP_URS_STATUS { get; } = CMD_FWD + " " + "SETUP_URS_STATUS";
        public static string FWD_SETUP_URS_CONFIGURED { get; } = FWD_SETUP_URS_STATUS + " " + "ALREADY_CONFIGURED";
        public static string FWD_SETUP_URS_ACCEPTED { get; } = FWD_SETUP_URS_STATUS + " " + "ACCEPTED";
        public static string FWD_SETUP_URS_DENIED { get; } = FWD_SETUP_URS_STATUS + " " + "DENIED";
        public static string FWD_SETUP_URS_INSTALL_SUCCESS { get; } = FWD_SETUP_URS_STATUS + " " + "INSTALLATION_SUCCESS";
        public static string FWD_SETUP_URS_INSTALL_FAILED { get; } = FWD_SETUP_URS_STATUS + " " + "INSTALLATION_FAILED";

        #endregion

        #region CLIPBOARD

        /// <summary>
        /// Gives "FWD CLIP_FAILED".
        /// </summary>
        public static string FWD_CLIP_FAILED { get; } = CMD_FWD + " " + "CLIP_FAILED";

        #endregion

        #region HD_DISCONNECT

        /// <summary>
        /// Gives "FWD CONN_LOST_REASON".
        /// </summary>
        public static string FWD_CONN_LOST_REASON { get; } = CMD_FWD + " " + "CONN_LOST_REASON";

        #endregion

        #region ZSNEXT_ERROR

        /// <summary>
        /// These are bare response words with no prefix.
        /// </summary>
        public static string CMD_ERROR_ADMIN_PREVILEGE_REQUIRED { get; } = "ERROR_ADMIN_PREVILEGE_REQUIRED";
        public static string CMD_ERROR_CONFIG_PRESENT { get; } = "ERROR_CONFIG_PRESENT";
        public static string CMD_ERROR_UNKNOWN { get; } = "ERROR_UNKNOWN";
        public static string CMD_ACCEPT { get; } = "ACCEPT";
        public static string CMD_REJECT { get; } = "REJECT";
        public static string CMD_REVOKE { get; } = "REVOKE";
        public static string CMD_REQUEST { get; } = "REQUEST";
        public static string CMD_SIZE_EXCEEDED { get; } = "SIZE_EXCEEDED";
        public static string CMD_CLIENT_INACTIVE { get; } = "CLIENT_INACTIVE";
        /// <summary>
        /// This holds the same text as CMD_CUST_CLOSED, "CUST_CLOSED", so a comparison cannot tell
        /// the two properties apart.
        /// </summary>
        public static string CMD_CUSTOMER_CLOSED { get; } = "CUST_CLOSED";

        #endregion


		#region WINDOW_FOCUS

        public static string FWD_WINDOW_FOCUS { get; } = CMD_FWD + " " + "WINDOW_FOCUS";
        /// <summary>
        /// These give "FWD WINDOW_FOCUS REGAIN_FOCUS" and "FWD WINDOW_FOCUS LOST_FOCUS";
        /// FWD_WINDOW_FOCUS is a prefix of both.
        /// </summary>
        public static string FWD_REGAIN_FOCUS { get; } = FWD_WINDOW_FOCUS + " " + "REGAIN_FOCUS";
        public static string FWD_LOST_FOCUS { get; } = FWD_WINDOW_FOCUS + " " + "LOST_FOCUS";
        public static string FWD_APPLICATION_SHARING { get; } = CMD_FWD + " " + "APPLICATION_SHARING";
        /// <summary>
        /// This is a two-word literal not built from any other token.
        /// </summary>
        public static string ACT_ROLE_CHANGE { get; } = "ACT ROLE_CHANGE";
        
		#endregion WINDOW_FOCUS



        #region ScreenShare

        /// <summary>
        /// These give "FWD RESUME_SCREEN_SHARE" and "FWD SUSPEND_SCREEN_SHARE".
        /// </summary>
        public static string FWD_SCREENSHARE_RESUME { get; } = CMD_FWD + " " + "RESUME_SCREEN_SHARE";
        public static string FWD_SCREENSHARE_SUSPEND { get; } = CMD_FWD + " " + "SUSPEND_SCREEN_SHARE";
        public static string CMD_SWITCHED_TO_OTHER_CLIENT { get; } = "SWITCHED_TO_OTHER_CLIENT";
        #endregion ScreenShare
        
        #region NERD_STATS_RSP
        public static string CMD_NERD_STATS { get; } = "NERD_STATS";
        /// <summary>
        /// "_RSP" is appended with no space, giving "NERD_STATS_RSP". CMD_NERD_STATS is therefore a
        /// prefix of it.
        /// </summary>
        public static string CMD_NERD_STATS_RSP { get; } = CMD_NERD_STATS + "_RSP";
        #endregion NERD_STATS_RSP
    }
}
