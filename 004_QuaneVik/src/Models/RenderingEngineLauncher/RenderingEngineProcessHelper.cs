/*
 * Starts the rendering engine executable, or attaches to an already running one by process ID, and
 * then polls until that process has a main window. The handle it finds is published through
 * RenderingEngineHandle, whose change event lets other code react, for example to embed the
 * window. Both entry points end in RetrieveMainHandle, so the Process field must be set before
 * that method runs. Failures are passed to the crash handler and not rethrown.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using QuaneVik.Models.SessionDetails;
using QuaneVik.Services;
using QuaneVik.Services.NativeMethods;

namespace QuaneVik.Models.RenderingEngineLauncher
{
    public class RenderingEngineProcessHelper
    {
        private Process RenderingEngineProcess { get; set; }

        public int RenderingEngineProcessID { get; private set; }

        private nint _RenderingEngineHandle;

        private QuaneVik.Models.SessionDetails.SessionDetails SessionDetails { get; }

        public event Action<nint> RenderingEngineHandleUpdatedEvent;

        /// <summary>
        /// The event fires only when the value really changes; assigning the same handle twice
        /// raises it once.
        /// </summary>
        public nint RenderingEngineHandle
        {
            get { return _RenderingEngineHandle; }
            set
            {
                if (_RenderingEngineHandle!=value)
                {
                    _RenderingEngineHandle = value;
                    RenderingEngineHandleUpdatedEvent?.Invoke(value);
                }
            }
        }

        public bool IsAmdGpuUsed { get; private set; }

        public IProcessService ProcessService { get; }

        public string RenderingEngineEXEName { get; } = "RenderingEngine.exe";

        public RenderingEngineProcessHelper(QuaneVik.Models.SessionDetails.SessionDetails SessionDetails, IProcessService ProcessService)
        {
            try
            {
                this.SessionDetails = SessionDetails;
                IsAmdGpuUsed = CodecChecker.IsAmdGpuUsed();
                // A null service argument falls back to the shared ProcessService instance.
                this.ProcessService = ProcessService ?? QuaneVik.Services.ProcessService.Instance;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }           
        }

        public async Task SpawnProcess()
        {
            try
            {
                // The executable is looked up next to the application's own files and gets the
                // session's command line; no shell and no console window are used.
                ProcessStartInfo StartInfo = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + RenderingEngineEXEName)
                {
                    Arguments = SessionDetails.CommandLineArgs,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                RenderingEngineProcess = ProcessService.Start(StartInfo);

                RenderingEngineProcessID = RenderingEngineProcess.Id;

                await RetrieveMainHandle();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }  
        }

        public async Task UpdateProcessAndReceiveMainHandle(int ProcessID)
        {
            try
            {
                RenderingEngineProcessID = ProcessID;
                // Attaches to a process started elsewhere; an ID with no live process throws, and
                // the crash handler takes it, so no handle is retrieved.
                RenderingEngineProcess = Process.GetProcessById(RenderingEngineProcessID);
                await RetrieveMainHandle();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
            }
        }

        /// <summary>
        /// Returns true once a main window handle is stored, and false if the process exits first
        /// or any call throws.
        /// </summary>
        public async Task<bool> RetrieveMainHandle()
        {
            try
            {
                // Task.Delay(0) is already complete, so this await does not yield and the blocking
                // wait below runs on the caller's thread.
                await Task.Delay(0);
                RenderingEngineProcess.WaitForInputIdle();
                // Polls every 5 ms; Refresh drops the cached process data so MainWindowHandle is
                // read again, and a process that exits without a window ends the loop.
                while (RenderingEngineProcess.MainWindowHandle == IntPtr.Zero)
                {
                    if (RenderingEngineProcess.HasExited)
                    {
                        return false;
                    }
                    await Task.Delay(5);
                    RenderingEngineProcess.Refresh();
                }

                RenderingEngineHandle = RenderingEngineProcess.MainWindowHandle;
                Logger.Instance?.Info("RE process handle obtained");
                return true;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex);
                return false;
            }
        }
    }
}
