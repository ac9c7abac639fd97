/*
 * Gathers launch and connection timestamps and, from the inherited PerformanceTrackingUtil data,
 * per-process CPU, memory, thread count, duration and version, and turns them into JSON monitoring
 * payloads. ReportMonitoring stops all tracking, while ReportREMonitoring stops only the rendering
 * engine's. Both build the same timestamp-plus-process payload and hand it to
 * SendMonitoringRequest subscribers instead of sending it. GetMonitoringInformation and
 * SendFeatureTrackingInformation wrap data in the envelope from FrameMonitoringInformation, and
 * only the feature path sends it itself, as a JSON PUT to the Monitoring API through the shared
 * HttpClientService.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.PerformanceTrackingUtil;
using QuaneVik.Models.SessionDetails;
using Newtonsoft.Json.Linq;
using QuaneVik.Services.HttpClient;
using QuaneVik.ViewModels;
using Newtonsoft.Json;

namespace QuaneVik.Services.PerformanceTracker {
    public sealed class PerformanceTracker : PerformanceTrackingUtil {
        /// <summary>
        /// These timestamps are set by other code and copied into payloads as they stand. Nothing
        /// here checks their order, and unset ones report as 0.
        /// </summary>
        public long AppLaunchTime { get; set; }
        public long SessionConfigAPIHitTime { get; set; }
        public long SessionConfigAPIResponseTime { get; set; }
        public long GatewayInitRequestedTime { get; set; }
        public long GatewayInitResponseTime { get; set; }
        public long RenderingEngineLaunchTime { get; set; }
        public long RenderingEngineHostedTime { get; set; }
        /// <summary>
        /// These three reach a payload only through GetMonitoringInformation; neither Report method
        /// includes them.
        /// </summary>
        public long NetworkUnavailableStart { get; set; }
        public long NetworkUnavailableEnd { get; set; }
        public long NetworkConnectionEstablishedTime { get; set; }

        /// <summary>
        /// Raised at most once per Report call with the finished payload. With no subscriber the
        /// payload is dropped.
        /// </summary>
        public event Action<JObject> SendMonitoringRequest;
        private HttpClientService HttpClientService { get; set; }
        private SessionDetails SessionDetails { get; set; }

        public PerformanceTracker(HttpClientService HttpClientService, SessionDetails SessionDetails, int TrackingIntervalInMilliseconds) {
            try {
                this.HttpClientService = HttpClientService;
                this.SessionDetails = SessionDetails;
                // Inherited setting, stored for the base tracking logic.
                this.TrackingIntervalInMilliseconds = TrackingIntervalInMilliseconds;
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        public void ReportMonitoring() {
            try {
                Logger.Instance?.Info("Reporting perfromance tracking");
                // All tracking stops before the figures are read. ReportREMonitoring, by contrast,
                // stops only the rendering engine.
                StopAllTracking();
                var ApiRequestContent = new JObject() {
                    { "APP_LAUNCH_TIME", AppLaunchTime },
                    { "SESSION_CONFIG_HIT_TIME", SessionConfigAPIHitTime },
                    { "SESSION_CONFIG_RESPONSE_TIME", SessionConfigAPIResponseTime },
                    { "RENDERING_ENGINE_LAUNCH_TIME", RenderingEngineLaunchTime },
                    { "RENDERING_ENGINE_HOST_TIME", RenderingEngineHostedTime },
                    { "GW_CONNECTION_REQUESTED_TIME", GatewayInitRequestedTime},
                    { "GW_INIT_RESPONSE_TIME", GatewayInitResponseTime},
                    { "ZUID", SessionDetails.Zuid },
                    { "ZSOID", SessionDetails.Zsoid }
                };
                // Entries are keyed by process ID and matched by exact, case-sensitive process
                // name. "QuaneVik" fills the UI keys, "RenderingEngine" fills the RE keys, and
                // anything else is only logged. Two entries with the same name would make
                // JObject.Add throw on the repeated key, which sends control to the crash handler
                // before the dictionary is cleared or the event fires.
                foreach(var PerfromanceDetails in ProcessPerformanceDictionary) {
                    if(PerfromanceDetails.Value.ProcessName.Equals("QuaneVik")) {
                        ApiRequestContent.Add("AVG_CPU_FOR_UI", PerfromanceDetails.Value.AverageCPUUsage);
                        ApiRequestContent.Add("AVG_MEMORY_FOR_UI", PerfromanceDetails.Value.AverageMemoryUsage);
                        ApiRequestContent.Add("PEAK_CPU_FOR_UI", PerfromanceDetails.Value.PeakCPUUsage);
                        ApiRequestContent.Add("PEAK_MEMORY_FOR_UI", PerfromanceDetails.Value.PeakMemoryUsage);
                        ApiRequestContent.Add("APP_UI_DURATION", PerfromanceDetails.Value.TrackingDuration);
                        ApiRequestContent.Add("UI_MAXIMUM_NO_OF_THREADS", PerfromanceDetails.Value.MaxNumberOfThreadSpawned);
                        ApiRequestContent.Add("UI_VERSION", PerfromanceDetails.Value.Version);
                    } else if(PerfromanceDetails.Value.ProcessName.Equals("RenderingEngine")) {
                        ApiRequestContent.Add("AVG_CPU_FOR_RE", PerfromanceDetails.Value.AverageCPUUsage);
                        ApiRequestContent.Add("AVG_MEMORY_FOR_RE", PerfromanceDetails.Value.AverageMemoryUsage);
                        ApiRequestContent.Add("PEAK_CPU_FOR_RE", PerfromanceDetails.Value.PeakCPUUsage);
                        ApiRequestContent.Add("PEAK_MEMORY_FOR_RE", PerfromanceDetails.Value.PeakMemoryUsage);
                        ApiRequestContent.Add("APP_RE_DURATION", PerfromanceDetails.Value.TrackingDuration);
                        ApiRequestContent.Add("RE_MAXIMUM_NO_OF_THREADS", PerfromanceDetails.Value.MaxNumberOfThreadSpawned);
                        ApiRequestContent.Add("RE_VERSION", PerfromanceDetails.Value.Version);
                    } else {
                        Logger.Instance?.Error($"Unknown process name found in ProcessPerformanceDictionary:{PerfromanceDetails.Value.ProcessName} {PerfromanceDetails.Key}");
                    }
                }
                // Emptied after every successful build, so a later report contains only processes
                // tracked after this point.
                ProcessPerformanceDictionary.Clear();
                SendMonitoringRequest?.Invoke(ApiRequestContent);
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Forms the monitoring API payload of a performance report (see <see cref="SendMonitoringRequest"/>) of the given process.
        /// </summary>
        public async Task<string> GetMonitoringInformation(Process Process, JObject PerformanceDetails) {
            try {
                await Task.Delay(0);
                // Writes into the caller's own JObject, replacing any existing values under these
                // keys, so the caller sees the change. Process is used only for the log line.
                PerformanceDetails["NETWORK_UNAVAILABLE_START_TIME"] = NetworkUnavailableStart;
                PerformanceDetails["NETWORK_UNAVAILABLE_END_TIME"] = NetworkUnavailableEnd;
                PerformanceDetails["GW_CONNECTION_ESTABLISHED_TIME"] = NetworkConnectionEstablishedTime;
                Logger.Instance?.Info($"Monitoring information formed for {Process.ProcessName}");
                // Returns the compact envelope string for the performance table, or an empty
                // string on any exception.
                return FrameMonitoringInformation(MainViewModel.PerformanceTrackingTableName, PerformanceDetails);
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
                return string.Empty;
            }
        }

        /// <summary>
        /// Sends a used feature to the monitoring API.
        /// </summary>
        public void SendFeatureTrackingInformation(JObject FeatureDetails) {
            try {
                string Message = FrameMonitoringInformation(MainViewModel.FeatureTrackingTableName, FeatureDetails);
                // The message is framed first, so its ID time is the moment of this call. The PUT
                // then runs on the thread pool, and the method returns before the request is made;
                // the outcome is only logged.
                Task.Run(() => {
                    HttpClientService.MakeHttpRequestForNonFileContentType(APIType.Monitoring, null, Message, ContentType.Json, HttpMethodType.Put, out int StatusCode, out string _);
                    if(StatusCode != 200) Logger.Instance?.Error("Feature tracking api failed");
                });
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }

        /// <summary>
        /// Wraps Data with the target table, an UPDATE operation and an ID of session ID plus
        /// current UTC Unix milliseconds. For example, session "abc" at 1234 ms gives "abc_1234",
        /// so two frames for one session within the same millisecond share an ID. The result is
        /// serialized without indentation.
        /// </summary>
        private string FrameMonitoringInformation(string TableName, JObject Data) {
            return new JObject() {
                { "REPORTS_TABLE", TableName },
                { "ID", $"{SessionDetails.SessionID}_{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}" },
                { "OPERATION", "UPDATE" },
                { "DATA", Data }
            }.ToString(Formatting.None);
        }

        /// <summary>
        /// Unlike ReportMonitoring, only the rendering engine's tracking is stopped and only its
        /// entry is removed. The UI entry stays, so a later ReportMonitoring still includes the UI
        /// figures.
        /// </summary>
        public void ReportREMonitoring() {
            try {
                Logger.Instance?.Error("Reporting perfromance tracking due to rendering engine crash");
                var ApiRequestContent = new JObject() {
                    { "APP_LAUNCH_TIME", AppLaunchTime },
                    { "SESSION_CONFIG_HIT_TIME", SessionConfigAPIHitTime },
                    { "SESSION_CONFIG_RESPONSE_TIME", SessionConfigAPIResponseTime },
                    { "RENDERING_ENGINE_LAUNCH_TIME", RenderingEngineLaunchTime },
                    { "RENDERING_ENGINE_HOST_TIME", RenderingEngineHostedTime },
                    { "GW_CONNECTION_REQUESTED_TIME", GatewayInitRequestedTime},
                    { "GW_INIT_RESPONSE_TIME", GatewayInitResponseTime},
                    { "ZUID", SessionDetails.Zuid },
                    { "ZSOID", SessionDetails.Zsoid }
                };
                // Stays 0 when no RenderingEngine entry exists, in which case the TryRemove below
                // fails and is logged.
                int ProcessID = 0;
                foreach(var PerfromanceDetails in ProcessPerformanceDictionary) {
                    if(PerfromanceDetails.Value.ProcessName.Equals("QuaneVik")) {
                        ApiRequestContent.Add("AVG_CPU_FOR_UI", PerfromanceDetails.Value.AverageCPUUsage);
                        ApiRequestContent.Add("AVG_MEMORY_FOR_UI", PerfromanceDetails.Value.AverageMemoryUsage);
                        ApiRequestContent.Add("PEAK_CPU_FOR_UI", PerfromanceDetails.Value.PeakCPUUsage);
                        ApiRequestContent.Add("PEAK_MEMORY_FOR_UI", PerfromanceDetails.Value.PeakMemoryUsage);
                        ApiRequestContent.Add("APP_UI_DURATION", PerfromanceDetails.Value.TrackingDuration);
                        ApiRequestContent.Add("UI_MAXIMUM_NO_OF_THREADS", PerfromanceDetails.Value.MaxNumberOfThreadSpawned);
                        ApiRequestContent.Add("UI_VERSION", PerfromanceDetails.Value.Version);
                    } else if(PerfromanceDetails.Value.ProcessName.Equals("RenderingEngine")) {
                        ProcessID = PerfromanceDetails.Key;
                        // The engine's tracking is stopped before its figures are copied into the
                        // payload.
                        StopTrackingProcess(ProcessID);
                        ApiRequestContent.Add("AVG_CPU_FOR_RE", PerfromanceDetails.Value.AverageCPUUsage);
                        ApiRequestContent.Add("AVG_MEMORY_FOR_RE", PerfromanceDetails.Value.AverageMemoryUsage);
                        ApiRequestContent.Add("PEAK_CPU_FOR_RE", PerfromanceDetails.Value.PeakCPUUsage);
                        ApiRequestContent.Add("PEAK_MEMORY_FOR_RE", PerfromanceDetails.Value.PeakMemoryUsage);
                        ApiRequestContent.Add("APP_RE_DURATION", PerfromanceDetails.Value.TrackingDuration);
                        ApiRequestContent.Add("RE_MAXIMUM_NO_OF_THREADS", PerfromanceDetails.Value.MaxNumberOfThreadSpawned);
                        ApiRequestContent.Add("RE_VERSION", PerfromanceDetails.Value.Version);
                    } else {
                        Logger.Instance?.Error($"Unknown process name found in ProcessPerformanceDictionary:{PerfromanceDetails.Value.ProcessName} {PerfromanceDetails.Key}");
                    }
                }
                // Removes only the engine's entry. The rest of the dictionary is kept, unlike the
                // full Clear in ReportMonitoring.
                if(!ProcessPerformanceDictionary.TryRemove(ProcessID, out PerformanceDetails PDetails)) {
                    Logger.Instance?.Error($"Unable to remove process from ProcessPerformanceDictionary {ProcessID}");
                }
                SendMonitoringRequest?.Invoke(ApiRequestContent);
            } catch (Exception E) {
                CrashHandlerUtil.Instance?.HandleCrash(E);
            }
        }
    }
}
