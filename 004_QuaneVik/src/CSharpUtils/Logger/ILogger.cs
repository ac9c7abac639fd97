/*
 * Logging contract with one method for each severity, set up by InitializeLogger with a log file
 * path and ended by DestroyLogger.
 */
namespace CSharpUtils.Logger
{
    using System.Runtime.CompilerServices;

    public interface ILogger
    {
        void InitializeLogger(string LogFile);
        /// <summary>
        /// The compiler fills CallerMemberName and CallerLineNumber at each call site, so callers
        /// pass only the message.
        /// </summary>
        void Debug(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0);
        void Info(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0);
        void Warning(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0);
        void Error(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0);
        void Fatal(string Message, [CallerMemberName] string CallerMemberName = "", [CallerLineNumber] int CallerLineNumber = 0);
        void DestroyLogger();
    }
}
