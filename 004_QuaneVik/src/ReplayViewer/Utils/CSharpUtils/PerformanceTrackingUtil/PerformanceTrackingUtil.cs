/*
 * Samples the CPU, private memory and thread count of other processes once per interval, each on
 * its own dedicated thread, and keeps the running figures per process ID. StartTrackingProcess
 * checks that the process exists and puts a fresh PerformanceDetails into
 * ProcessPerformanceDictionary. It then puts a ThreadDetails (thread plus cancellation source)
 * into ProcessThreadDictionary and starts the thread running TrackProcess. TrackProcess fills in
 * the static details, samples until its source is cancelled, then stamps the end time and
 * duration. StopTrackingProcess and StopAllTracking cancel and join the threads, and the results
 * stay readable in ProcessPerformanceDictionary afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CSharpUtils.Logger;
using CSharpUtils.CrashHandlerUtil;

namespace CSharpUtils.PerformanceTrackingUtil
{
    public class PerformanceTrackingUtil
    {
        /// <summary>
        /// Live tracker threads keyed by process ID; an entry exists from a successful start until
        /// a stop removes it.
        /// </summary>
        private ConcurrentDictionary<int, ThreadDetails> ProcessThreadDictionary { get; set; } = new ConcurrentDictionary<int, ThreadDetails>();
        /// <summary>
        /// Sleep between samples, read afresh on every loop pass; only this class or a subclass can
        /// change it.
        /// </summary>
        public int TrackingIntervalInMilliseconds { get; protected set; } = 1000;
        /// <summary>
        /// Results keyed by process ID. Entries are not removed by the stop methods, so a second
        /// StartTrackingProcess for an ID tracked before fails this TryAdd and only logs an error.
        /// </summary>
        public ConcurrentDictionary<int, PerformanceDetails> ProcessPerformanceDictionary { get; set; } = new ConcurrentDictionary<int, PerformanceDetails>();

        public void StartTrackingProcess(int ProcessID)
        {
            CancellationTokenSource CancellationToken;

            try
            {
                // Looked up first, so a missing ID throws ArgumentException before anything is
                // added to either dictionary; after that the object is only used for the log line.
                Process CurrentProcess = Process.GetProcessById(ProcessID);

                if (ProcessPerformanceDictionary.TryAdd(ProcessID, new PerformanceDetails()))
                {
                    CancellationToken = new CancellationTokenSource();

                    // A new Thread is a foreground thread by default, so until it is stopped it
                    // can keep the application process alive.
                    Thread PerformanceTrackerThread = new Thread(() => { TrackProcess(ProcessID, CancellationToken); });

                    ThreadDetails CurrentThreadDetails = new ThreadDetails(PerformanceTrackerThread, CancellationToken);

                    // The thread starts only once both dictionaries hold the ID, so TrackProcess
                    // can find its PerformanceDetails and the stop methods can find the thread.
                    if (ProcessThreadDictionary.TryAdd(ProcessID, CurrentThreadDetails))
                    {
                        PerformanceTrackerThread.Start();

                        Logger.Logger.Instance?.Info($"Started performance monitoring process: {CurrentProcess.ProcessName} of ID: {CurrentProcess.Id}");
                    }
                    else
                        Logger.Logger.Instance?.Error($"Unable to add {ProcessID} to ProcessThreadDictionary");
                }
                else
                    Logger.Logger.Instance?.Error($"Unable to add {ProcessID} to ProcessPerformanceDictionary");
            }
            catch (ArgumentException ArgEx)
            {
                Logger.Logger.Instance?.Fatal($"No process of ID: {ProcessID} found to monitor");
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(ArgEx);
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        public void StopTrackingProcess(int ProcessID)
        {
            try
            {
                // Removing before cancelling means a second stop for the same ID finds nothing and
                // only logs.
                if (ProcessThreadDictionary.TryRemove(ProcessID, out var CurrentThreadDetail))
                {
                    CurrentThreadDetail.CancellationToken.Cancel();
                    // Join blocks the caller until TrackProcess returns. Cancellation is checked
                    // only after each sleep, so this can take up to one
                    // TrackingIntervalInMilliseconds plus one sample.
                    CurrentThreadDetail.PerformanceTrackerThread.Join();

                    Logger.Logger.Instance?.Error($"Stopped tracking for {ProcessID}");
                }
                else
                    Logger.Logger.Instance?.Error($"Unable to get {ProcessID} from ProcessThreadDictionary to stop tracking");
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        public void StopAllTracking()
        {
            try
            {
                // Threads are cancelled and joined one after another, so the wait grows with the
                // number of tracked processes; the dictionary is cleared only after all joins
                // finish.
                foreach (var Item in ProcessThreadDictionary)
                {
                    var CurrentThreadDetails = Item.Value;
                    CurrentThreadDetails.CancellationToken.Cancel();
                    CurrentThreadDetails.PerformanceTrackerThread.Join();
                }
                ProcessThreadDictionary.Clear();

                Logger.Logger.Instance?.Error("Stopped tracking for all process");
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Body of each tracker thread. It updates the PerformanceDetails entry that
        /// StartTrackingProcess added, and returns at once if that entry is missing.
        /// </summary>
        private void TrackProcess(int ProcessID, CancellationTokenSource CancellationToken)
        {
            try
            {
                if (!ProcessPerformanceDictionary.TryGetValue(ProcessID, out var CurrentPerfDetails))
                {
                    Logger.Logger.Instance?.Error($"Unable to get {ProcessID} from ProcessPerformanceDictionary to start tracking");
                    return;
                }

                // Get process details
                Process CurrentProcess = Process.GetProcessById(ProcessID);

                // Initialising details
                CurrentPerfDetails.ProcessStartTime = CurrentProcess.StartTime;
                CurrentPerfDetails.TrackingStartTime = DateTime.Now;
                CurrentPerfDetails.Version = FileVersionInfo.GetVersionInfo(CurrentProcess.MainModule.FileName).ProductVersion;
                CurrentPerfDetails.ProcessName = CurrentProcess.ProcessName;

                // Baseline processor time. Each sample takes the difference from the previous
                // reading, so the first sample covers the time since this point.
                TimeSpan PrevCPUTime = CurrentProcess.TotalProcessorTime;

                // Start timing the tracking for the accurate number of cpu cycles used by the process
                Stopwatch CPUCyclesClock = Stopwatch.StartNew();

                // Creating the local variable because exception can occur before this variable is reset
                bool TrackingFailed = true;

                // CPUUsage in percentage = Accumulated cpu cycles / Total number of cpu cycles possible in the tracking interval
                
                // Keep tracking until further notified
                try
                {
                    while (!CancellationToken.IsCancellationRequested)
                    {
                        Thread.Sleep(TrackingIntervalInMilliseconds);

                        // Get memory usage
                        CurrentProcess = Process.GetProcessById(ProcessID);
                        // PrivateMemorySize64 is in bytes, so this stores whole kilobytes, rounded
                        // down: 10,485,760 bytes becomes 10240.
                        long MemoryUsage = CurrentProcess.PrivateMemorySize64 / 1024;
                        CurrentPerfDetails.AddMemoryUsage(MemoryUsage);

                        // Get CPU usage (percentage)
                        TimeSpan CurrentCPUTime = CurrentProcess.TotalProcessorTime;
                        double ElapsedTime = CPUCyclesClock.Elapsed.TotalMilliseconds;
                        // Processor time used divided by the wall time available on all cores.
                        // With 4 processors, 1,000 ms elapsed and 800 ms of new CPU time, the
                        // result is 800 / (1000 × 4) × 100 = 20. The measured elapsed time is
                        // used, not the configured interval, so the time spent sampling is
                        // included.
                        double CPUPerc = (CurrentCPUTime - PrevCPUTime).TotalMilliseconds / (ElapsedTime * Environment.ProcessorCount) * 100;
                        PrevCPUTime = CurrentCPUTime;
                        // Restarting the clock at the same point where PrevCPUTime is stored keeps
                        // both differences over the same span.
                        CPUCyclesClock.Restart();
                        CurrentPerfDetails.AddCPUUsage((float)Math.Round(CPUPerc, 2));

                        // Track number of threads spawned
                        int CurrentThreadSpawned = CurrentProcess.Threads.Count;
                        // Only the highest count seen is kept, not a series.
                        CurrentPerfDetails.MaxNumberOfThreadSpawned = Math.Max(CurrentPerfDetails.MaxNumberOfThreadSpawned, CurrentThreadSpawned);
                    }
                    // Reached only when the loop ends through cancellation. An exception, such as
                    // GetProcessById throwing once the tracked process has exited, leaves this
                    // true and the end time and duration unset.
                    TrackingFailed = false;
                }
                catch (OperationCanceledException) { }
                catch (Exception Ex)
                {
                    Logger.Logger.Instance?.Error($"PerformanceCounter failed due to {Ex.Message}");
                }

                if (TrackingFailed)
                {
                    Logger.Logger.Instance?.Error($"PerformanceCounter failed for Process ID : {ProcessID}");
                    return;
                }

                CPUCyclesClock.Stop();
                CurrentPerfDetails.TrackingEndTime = DateTime.Now;
                TimeSpan TrackingDuration = CurrentPerfDetails.TrackingEndTime - CurrentPerfDetails.TrackingStartTime;
                // Rounded to whole milliseconds, so 5400.6 ms becomes 5401.
                CurrentPerfDetails.TrackingDuration = (long)Math.Round(TrackingDuration.TotalMilliseconds, 0);

                ProcessPerformanceDictionary[ProcessID] = CurrentPerfDetails;
            }
            catch (Exception Ex)
            {
                CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(Ex);
            }
        }

        /// <summary>
        /// Per-process figures written by the tracker thread; each add recomputes the average and
        /// peak from the full sample list.
        /// </summary>
        public sealed class PerformanceDetails
        {
            public float AverageCPUUsage { get; set; }
            public float PeakCPUUsage { get; set; }
            public long AverageMemoryUsage { get; set; }
            public long PeakMemoryUsage { get; set; }
            public long TrackingDuration { get; set; }
            public DateTime TrackingStartTime { get; set; }
            public DateTime TrackingEndTime { get; set; }
            public DateTime ProcessStartTime { get; set; }
            public int MaxNumberOfThreadSpawned { get; set; }
            public string Version { get; set; }
            public string ProcessName {  get; set; }

            /// <summary>
            /// Every sample is kept for the whole run, so memory use and the cost of each add grow
            /// with the number of samples.
            /// </summary>
            private List<float> CPUUsageList { get; } = new List<float >();
            private List<long> MemoryUsageList { get; } = new List<long>();

            public PerformanceDetails(int AverageCPUUsage = 0, int PeakCPUUsage = 0, long AverageMemoryUsage = 0, long PeakMemoryUsage = 0, int MaxNumberOfThreadSpawned = 0)
            {
                try
                {
                    this.AverageCPUUsage = AverageCPUUsage;
                    this.PeakCPUUsage = PeakCPUUsage;
                    this.AverageMemoryUsage = AverageMemoryUsage;
                    this.PeakMemoryUsage = PeakMemoryUsage;
                    this.MaxNumberOfThreadSpawned = MaxNumberOfThreadSpawned;
                    this.TrackingDuration = 0;
                    this.Version = string.Empty;
                    this.ProcessName = string.Empty;
                }
                catch (Exception Ex)
                {
                    CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(Ex);
                }
            }

            public void AddCPUUsage(float CPUUsage)
            {
                try
                {
                    CPUUsageList.Add(CPUUsage);
                    // Average over all samples, rounded to two decimals: samples 10, 20 and 35
                    // give 21.67, with a peak of 35.
                    AverageCPUUsage = (float)Math.Round(CPUUsageList.Average(), 2);
                    PeakCPUUsage = CPUUsageList.Max();
                }
                catch (Exception Ex)
                {
                    CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(Ex);
                }
            }

            public void AddMemoryUsage(long MemoryUsage)
            {
                try
                {
                    MemoryUsageList.Add(MemoryUsage);
                    // The cast to long truncates: samples of 100 and 101 KB give an average of
                    // 100.
                    AverageMemoryUsage = (long)MemoryUsageList.Average();
                    PeakMemoryUsage = MemoryUsageList.Max();
                }
                catch (Exception Ex)
                {
                    CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(Ex);
                }
            }
        }

        /// <summary>
        /// Pairs a tracker thread with the source that cancels it, so the stop methods can signal
        /// it and then join it.
        /// </summary>
        private sealed class ThreadDetails
        {
            public Thread PerformanceTrackerThread {  get; private set; }
            public CancellationTokenSource CancellationToken { get; private set; }

            public ThreadDetails(Thread PerformanceTrackerThread, CancellationTokenSource CancellationToken)
            {
                try
                {
                    this.PerformanceTrackerThread = PerformanceTrackerThread;
                    this.CancellationToken = CancellationToken;
                }
                catch (Exception Ex)
                {
                    CrashHandlerUtil.CrashHandlerUtil.Instance?.HandleCrash(Ex);
                }
            }
        }
    }
}
