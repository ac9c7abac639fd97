/*
 * Runs a delegate on the WPF application's dispatcher thread: directly when the caller is already
 * on it, otherwise through Dispatcher.Invoke, which blocks the caller until the delegate finishes.
 * Exceptions, whether from the delegate or a missing Application.Current, are logged and become
 * false or the default of T.
 */
using System;
using System.Windows;
using CSharpUtils.Logger;

namespace QuaneVik.Services.Thread {
    public static class DelegateThread {

        public static bool PerformAsUIThread(Action InvokedAction) {
            try {
                if(Application.Current.Dispatcher.CheckAccess()) {
                    InvokedAction.Invoke();
                } else {
                    Application.Current.Dispatcher.Invoke(() => {
                        InvokedAction.Invoke();
                    });
                }
                return true;
            } catch (Exception E) {
                Logger.Instance?.Fatal("Fatal Error: " + E.StackTrace + "\nErrorMessage: " + E.Message);
                return false;
            }
        }

        /// <summary>
        /// Failure returns default(T), so for value types a failure looks the same as a genuine 0
        /// or false result.
        /// </summary>
        public static T PerformAsUIThread<T>(Func<T> InvokedFunc) {
            T RetVal = default(T);
            try {
                if(Application.Current.Dispatcher.CheckAccess()) {
                    RetVal = InvokedFunc.Invoke();
                } else {
                    RetVal = Application.Current.Dispatcher.Invoke(() => {
                        return InvokedFunc.Invoke();
                    });
                }
                return RetVal;
            } catch (Exception E) {
                Logger.Instance?.Fatal("Fatal Error: " + E.StackTrace + "\nErrorMessage: " + E.Message);
                return RetVal;
            }
        }
    }
}
