/*
 * Starts the application by setting up logging from the command line, building the web-socket and
 * protocol handlers that session details are read through, and starting crash monitoring. It then
 * allows only one running instance per session ID before it builds the main window. OnStartup runs
 * these steps in order and passes the same handlers, stores and session details to MainViewModel.
 * OnExit later releases the session mutex taken in CreateOneAppMutex.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.FileUtils;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;
using CSharpUtils.WebSocketUtils.ProxyDetector;
using CSharpUtils.WebSocketUtils.WebSocketHandler;
using QuaneVik.Models;
using QuaneVik.Stores;
using QuaneVik.ViewModels;

namespace QuaneVik
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Mutex that allows only one application instance per session
        /// </summary>
        private Mutex QuaneVikMutex { get; set; }

        private NavigationStore NavigationStore { get; set; }

        private QuaneVikStates QuaneVikStates { get; set; }

        private bool IsLoggerCreatedSuccessfully { get; set; }

        private bool IsCrashHandlerCreatedSuccessfully { get; set; }

        /// <summary>
        /// The order matters: the logger comes first so later failures can be logged, and session
        /// details must exist before the crash handler and the mutex because both use the session
        /// ID. Any exception here is logged as fatal, reported in a message box and shuts the
        /// application down.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                CreateLogger(e);

                WebSocketHandler webSocketHandler = new WebSocketHandler();
                ProtocolHandler protocolHandler = new ProtocolHandler(webSocketHandler);
                Models.SessionDetails.SessionDetails sessionDetails = new Models.SessionDetails.SessionDetails(e, protocolHandler);

                // Crash monitoring starts only when the instance is created and its process
                // launches from the application's base directory; otherwise the failure is logged
                // and startup continues.
                IsCrashHandlerCreatedSuccessfully = CrashHandlerUtil.CreateInstance(sessionDetails.SessionID, sessionDetails.WebServer, sessionDetails.CommandLineArgs);
                if (IsCrashHandlerCreatedSuccessfully && CrashHandlerUtil.Instance.LaunchCrashHandlerProcess(AppDomain.CurrentDomain.BaseDirectory))
                {
                    CrashHandlerUtil.Instance?.ConnectToPipe();
                    CrashHandlerUtil.Instance?.InitiateAppMonitoring(true, false, 10);
                }
                else
                {
                    Logger.Instance?.Error("Unable to create crash handler");
                }

                // A false result means this session's mutex already existed or could not be
                // created, so no window is built and base.OnStartup is skipped.
                if (CreateOneAppMutex(sessionDetails.SessionID))
                {
                    ProxyDetector proxyDetector = new ProxyDetector();
                    proxyDetector.DetectProxy(sessionDetails.WebServer);

                    // The navigation store starts on the loading splash view model, and
                    // MainViewModel gets these same store, state and handler objects, so both
                    // sides share them.
                    NavigationStore = new NavigationStore();
                    QuaneVikStates = new QuaneVikStates();
                    NavigationStore.CurrentViewModel = new LoadingSplashViewModel();

                    this.MainWindow = new MainWindow()
                    {
                        DataContext = new MainViewModel(NavigationStore, sessionDetails, QuaneVikStates, proxyDetector, webSocketHandler, protocolHandler)
                    };

                    // The window is always created on this path but is shown only when
                    // MainViewModel reports a valid session.
                    if ((this.MainWindow.DataContext as MainViewModel).IsValidSession)
                    {
                        this.MainWindow?.Show();
                    }

                    base.OnStartup(e);
                }
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message);
                MessageBox.Show("Unable to startup application.\nQuiting application", "Evdeza Assist - Unhandled exception");
                Shutdown();
            }
        }

        /// <summary>
        /// Creates the logger and initializes it with a log file named after the "-k" command line argument.
        /// Older log files are cleaned up.
        /// </summary>
        /// <param name="e"></param>
        private void CreateLogger(StartupEventArgs e)
        {
            try
            {
                string logKey = "";
                string logFolder, logFilePath;

                // Only the first "-k" counts, and the argument after it becomes the key, so "-k
                // 42" gives "QuaneVik_42.log"; with no "-k" the key stays empty and the file is
                // "QuaneVik_.log".
                for (int index = 0; index < e.Args.Length; index++)
                {
                    if (e.Args[index].Equals("-k"))
                    {
                        logKey = e.Args[index + 1].ToString();
                        break;
                    }
                }

                // Failures in this method are shown in a message box but not rethrown, so
                // OnStartup carries on, and later logging goes through Logger.Instance with null
                // checks.
                IsLoggerCreatedSuccessfully = Logger.CreateLogger();

                logFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\EvdezaAssist\\NativeViewerLogs";
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                FileHandler.DeleteOlderFiles(logFolder, 50, "QuaneVik_*");
                FileHandler.DeleteOlderFiles(logFolder, 50, "ViewerRE_*");

                logFilePath = logFolder + "\\QuaneVik_" + logKey + ".log";
                Logger.Instance?.InitializeLogger(logFilePath);
            }
            catch (Exception Ex)
            {
                MessageBox.Show("ErrorMessage: " + Ex.Message + "\n\nQuiting application", "Evdeza Assist - Unhandled exception when creating logger");
            }
        }

        /// <summary>
        /// Creates a named mutex for the session, so only one application instance runs per session.
        /// </summary>
        /// <param name="SessionID"></param>
        /// <returns>True when the mutex was newly created</returns>
        private bool CreateOneAppMutex(string SessionID)
        {
            try
            {
                // Adding the session ID makes the lock per session: instances with different IDs
                // get separate mutexes, while a second instance with the same ID sees createdNew
                // as false.
                string mutexName = "QuaneVikMutex" + SessionID;
                bool initiallyOwned = true;
                bool createdNew;

                // With initiallyOwned set to true, this thread owns the mutex when it is newly
                // created, and OnExit depends on that when it calls ReleaseMutex.
                QuaneVikMutex = new Mutex(initiallyOwned, mutexName, out createdNew);
                if (!createdNew)
                {
                    Logger.Instance?.Info("App quit due to one app mutex failure. MutexName: " + mutexName);
                    MessageBox.Show("Another instance of the application for the same session is already running.", "Evdeza Assist");
                    Application.Current.Shutdown();
                }

                return createdNew;
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message);
                return false;
            }
        }

        /// <summary>
        /// base.OnExit runs first; errors from releasing or disposing the mutex are logged, not
        /// rethrown.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                base.OnExit(e);
                QuaneVikMutex?.ReleaseMutex();
                QuaneVikMutex?.Dispose();
            }
            catch (Exception Ex)
            {
                Logger.Instance?.Fatal("Fatal Error: " + Ex.StackTrace + "\nErrorMessage: " + Ex.Message);
            }
        }
    }
}
