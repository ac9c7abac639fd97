namespace QuaneVik.Services
{
    using System;
    using System.Diagnostics;
    using CSharpUtils.CrashHandlerUtil;

    /// <summary>
    /// Starts the helper processes of the app (rendering engine, audio client, file transfer app).
    /// </summary>
    public class ProcessService : IProcessService
    {
        public static ProcessService Instance { get; } = new ProcessService();

        private ProcessService()
        {
        }

        public Process Start(ProcessStartInfo psi)
        {
            try
            {
                return Process.Start(psi);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return null;
            }
        }

        public Process Start(string fileName, string arguments)
        {
            return Start(new ProcessStartInfo(fileName, arguments));
        }

        public int GetCurrentProcessID()
        {
            using (Process CurrentProcess = Process.GetCurrentProcess())
            {
                return CurrentProcess.Id;
            }
        }
    }
}
