/*
 * Makes sure the audio client and file transfer executables are current before they run.
 * CheckUpdateAndDownloadDependency hashes the local executable and sends the hash to the
 * CheckUpdate API. If the response says an update is needed, it starts a thread that downloads the
 * zip (primary URL, then fallback), extracts it and copies the files into the working directory.
 * In either case the matching Execute event is raised, straight away or once the copy finishes.
 * isDownloadAndExtractionInProgress is shared between the caller and the download thread. It
 * blocks a second check until the download path clears it on success, failure or exception.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.FileUtils;
using CSharpUtils.HTTPClientUtils.HTTPClient;
using CSharpUtils.JsonUtils;
using CSharpUtils.Logger;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using System.Threading;
using QuaneVik.Services.HttpClient;
using System.Runtime.InteropServices;
using System.IO.Compression;
using System.IO;
using QuaneVik.Services.Notifications;
using QuaneVik.ViewModels;
using System.Windows;

namespace QuaneVik.Services.DependencyManager
{
    public class DependencyManager
    {
        private HttpClientService HttpClientService { get; set; }

        /// <summary>
        /// Relative paths, resolved against the working directory, which is also where the
        /// extracted files are copied.
        /// </summary>
        private string RemoteAudioEXEPath { get; } = "ZAAudioClient.exe";
        private string FileTransferEXEPath { get; } = "ZAFileTransfer.exe";

        public event Action ExecuteFileTransfer;
        public event Action ExecuteRemoteAudio;

        /// <summary>
        /// The delegate is kept in a field so it is not garbage collected. The function pointer
        /// made from it stays valid only while the delegate is alive.
        /// </summary>
        private HttpClientWrapper.DownloadPercentageHandler? DownloadPercentageHandlerDelegate { get; set; } = null;
        private IntPtr DownloadPercentageHandlerDelegatePtr { get; set; } = IntPtr.Zero;

        private bool isDownloadAndExtractionInProgress { get; set; } = false;

        private double DownloadPercentage { get; set; } = 0.00;

        public DependencyManager(HttpClientService HttpClientService)
        {
            try
            {
                isDownloadAndExtractionInProgress = false;
                DownloadPercentage = 0.00;
                this.HttpClientService = HttpClientService;
                DownloadPercentageHandlerDelegate = ShowProgress;
                DownloadPercentageHandlerDelegatePtr = Marshal.GetFunctionPointerForDelegate(DownloadPercentageHandlerDelegate);
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// Extracts the zip into ExtractionPath. It expects the archive to hold a top-level folder
        /// named like the zip without its extension, and copies six known files from that folder
        /// into the working directory. A failure goes to the crash handler and is not reported back
        /// to the caller.
        /// </summary>
        private void ExtractAdditionlDependencies(string ZipName, string ExtractionPath)
        {
            try
            {
                ZipFile.ExtractToDirectory(ZipName, ExtractionPath);
                string ExtractionFolderPath = ExtractionPath + "\\" + Path.GetFileNameWithoutExtension(ZipName);

                FileHandler.CopyFile(ExtractionFolderPath + "\\ZAAudioClient.exe", Directory.GetCurrentDirectory() + "\\ZAAudioClient.exe");
                FileHandler.CopyFile(ExtractionFolderPath + "\\ZAFileTransfer.exe", Directory.GetCurrentDirectory() + "\\ZAFileTransfer.exe");
                FileHandler.CopyFile(ExtractionFolderPath + "\\ClientSocket.dll", Directory.GetCurrentDirectory() + "\\ClientSocket.dll");
                FileHandler.CopyFile(ExtractionFolderPath + "\\XDMessaging.dll", Directory.GetCurrentDirectory() + "\\XDMessaging.dll");
                FileHandler.CopyFile(ExtractionFolderPath + "\\HttpClient.dll", Directory.GetCurrentDirectory() + "\\HttpClient.dll");
                FileHandler.CopyFile(ExtractionFolderPath + "\\RTCUtil.dll", Directory.GetCurrentDirectory() + "\\RTCUtil.dll");
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// async void and started on its own thread, so callers learn the outcome only through
        /// notifications and the Execute events. It always clears the in-progress flag before
        /// returning or on an exception.
        /// </summary>
        private async void DownloadDependency(string DownloadURL, string FallbackURL, AdditionalDependencies AdditionalDependency)
        {
            try
            {
                // The zip name is the last segment of the URL path; a path ending in /dl/deps.zip
                // gives "deps.zip" and folder "deps". Leftovers from an earlier run are removed
                // first, because extracting over existing files fails.
                string ZipName = Path.GetFileName(new Uri(DownloadURL).LocalPath);
                FileHandler.DeleteFile(ZipName);
                FileHandler.DeleteDirectory(Path.GetFileNameWithoutExtension(ZipName));

                bool isSuccess;
                isSuccess = await HttpClientService.MakeHttpRequestForFileDownload(DownloadURL, DownloadPercentageHandlerDelegatePtr, "", "");
                if(!isSuccess)
                {
                    // The fallback URL is tried only when the primary download fails.
                    isSuccess = await HttpClientService.MakeHttpRequestForFileDownload(FallbackURL, DownloadPercentageHandlerDelegatePtr, "", "");
                }

                // With both downloads failed, the user gets a failure notice naming the feature.
                // The flag is cleared so a later check can retry, and no Execute event is raised.
                if (!isSuccess)
                {
                    string CustomResponseMessage = string.Empty;
                    if (AdditionalDependency == AdditionalDependencies.RemoteAudio)
                    {
                        CustomResponseMessage = string.Format(Application.Current.Resources["Notify.UnableToDownloadAdditionalDependencies"]?.ToString(), Application.Current.Resources["Header.RemoteAudio"]?.ToString());
                    }
                    else if (AdditionalDependency == AdditionalDependencies.FileTransfer)
                    {
                        CustomResponseMessage = string.Format(Application.Current.Resources["Notify.UnableToDownloadAdditionalDependencies"]?.ToString(), Application.Current.Resources["FileTransferHeader"]?.ToString());
                    }
                    (Application.Current.MainWindow.DataContext as MainViewModel).NotifyUser(NotificationSeverity.Failure, CustomResponseMessage, HyperlinkID.DefaultHyperlinkCommand);
                    isDownloadAndExtractionInProgress = false;
                    return;
                }

                ExtractAdditionlDependencies(ZipName, Directory.GetCurrentDirectory());

                // Once the files are copied into place, the zip and its extracted folder are no
                // longer needed.
                FileHandler.DeleteFile(ZipName);
                FileHandler.DeleteDirectory(Path.GetFileNameWithoutExtension(ZipName));

                string DependenciesDownloadCompletedNotification = Application.Current.Resources["Notify.DependenciesDownloadCompleted"]?.ToString();
                if (AdditionalDependency == AdditionalDependencies.RemoteAudio)
                {
                    DependenciesDownloadCompletedNotification = string.Format(DependenciesDownloadCompletedNotification, Application.Current.Resources["Header.RemoteAudio"]?.ToString());
                }
                else if (AdditionalDependency == AdditionalDependencies.FileTransfer)
                {
                    DependenciesDownloadCompletedNotification = string.Format(DependenciesDownloadCompletedNotification, Application.Current.Resources["FileTransferHeader"]?.ToString());
                }
                NotificationService.ShowNewNotification(NotificationSeverity.Info, DependenciesDownloadCompletedNotification, string.Empty);

                if (AdditionalDependency == AdditionalDependencies.FileTransfer)
                {
                    ExecuteFileTransfer?.Invoke();
                }
                else if (AdditionalDependency == AdditionalDependencies.RemoteAudio)
                {
                    ExecuteRemoteAudio?.Invoke();
                }

                isDownloadAndExtractionInProgress = false;
            }
            catch (Exception e)
            {
                isDownloadAndExtractionInProgress = false;
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// Called through the function pointer with the download percentage. It records the value
        /// and logs it.
        /// </summary>
        private void ShowProgress(double Percentage)
        {
            try
            {
                DownloadPercentage = Percentage;
                Logger.Instance?.Debug(string.Format("{0} of additional dependencies downloaded", Percentage));
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        /// <summary>
        /// Returns the file's SHA-256 as 64 lowercase hex characters without dashes. It returns an
        /// empty string when the file is missing or reading fails, and the caller then sends "0".
        /// </summary>
        private string GetFileSha256CheckSum(string ExePath)
        {
            try
            {
                if (FileHandler.IfFileExists(ExePath))
                {
                    using (FileStream stream = File.OpenRead(ExePath))
                    {
                        using (SHA256 sha = SHA256.Create())
                        {
                            var ComputedHash = sha.ComputeHash(stream);

                            return BitConverter.ToString(ComputedHash).Replace("-", "").ToLowerInvariant();
                        }
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
                return string.Empty;
            }
        }
        /// <summary>
        /// Reads response.representation, then ZA_AUDIO_CLIENT or ZA_FILE_TRANSFER depending on the
        /// dependency, then update_needed, download_url and fallback_url. The outs are assigned
        /// first so every early return leaves no update and empty URLs. A response that isn't JSON
        /// throws, and the catch gives the same result plus a crash report.
        /// </summary>
        private void ParseCheckUpdateAPIResponse(AdditionalDependencies AdditionalDependency, string Response, out bool UpdateNeeded, out string DownloadURL, out string FallbackURL)
        {
            try
            {
                UpdateNeeded = false;
                DownloadURL = string.Empty;
                FallbackURL = string.Empty;

                JObject? ResponseObject = JObject.Parse(Response);
                if (!ResponseObject.ContainsKey("representation"))
                {
                    return;
                }

                JObject? ResponseRepresentationObject = ResponseObject["representation"]!.ToObject<JObject>();

                JObject? AdditionalDependencyObject = null;

                switch (AdditionalDependency)
                {
                    case AdditionalDependencies.RemoteAudio:
                        if (!ResponseRepresentationObject!.ContainsKey("ZA_AUDIO_CLIENT"))
                        {
                            return;
                        }

                        AdditionalDependencyObject = ResponseRepresentationObject["ZA_AUDIO_CLIENT"]!.ToObject<JObject>();
                        break;

                    case AdditionalDependencies.FileTransfer:
                        if (!ResponseRepresentationObject!.ContainsKey("ZA_FILE_TRANSFER"))
                        {
                            return;
                        }
                        AdditionalDependencyObject = ResponseRepresentationObject["ZA_FILE_TRANSFER"]!.ToObject<JObject>();
                        break;

                    default:
                        Logger.Instance?.Error(string.Format("Unhandled additional dependency received: {0}", AdditionalDependency));
                        break;
                }

                if (AdditionalDependencyObject != null)
                {
                    UpdateNeeded = JsonUtils.ReadJsonBoolValue(AdditionalDependencyObject, "update_needed", false);
                    DownloadURL = JsonUtils.ReadJsonStringValue(AdditionalDependencyObject, "download_url", string.Empty);
                    FallbackURL = JsonUtils.ReadJsonStringValue(AdditionalDependencyObject, "fallback_url", string.Empty);
                }
            }
            catch (Exception e)
            {
                UpdateNeeded = false;
                DownloadURL = string.Empty;
                FallbackURL = string.Empty;
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }

        public void CheckUpdateAndDownloadDependency(AdditionalDependencies AdditionalDependency)
        {
            string DownloadURL;
            string FallbackURL;
            try
            {
                // While a download is running, a second request only shows a wait notice and
                // raises no Execute event.
                if (isDownloadAndExtractionInProgress == true)
                {
                    string WaitNotification = Application.Current.Resources["Notify.KindlyWaitTillDependencyDownloadIsCompleted"]?.ToString();
                    NotificationService.ShowNewNotification(NotificationSeverity.Info, WaitNotification, string.Empty);
                    return;
                }

                int status_code;
                string httpResponse;
                JObject data = new JObject()
                    {
                        { "agent", "windows 32" },
                        { "format", "zip" }
                    };
                if (AdditionalDependency == AdditionalDependencies.RemoteAudio)
                {
                    string ExeSha256 = GetFileSha256CheckSum(RemoteAudioEXEPath);
                    // The checksum of the installed executable is sent so the server can decide
                    // whether an update is needed. "0" stands for no local copy.
                    data.Add("za_audio_client_checksum", string.IsNullOrEmpty(ExeSha256) ? "0" : ExeSha256);
                }
                else if(AdditionalDependency == AdditionalDependencies.FileTransfer)
                {
                    string ExeSha256 = GetFileSha256CheckSum(FileTransferEXEPath);
                    data.Add("za_file_transfer_checksum", string.IsNullOrEmpty(ExeSha256) ? "0" : ExeSha256);
                }

                // A synchronous call. The response body comes back through httpResponse and is
                // parsed on this thread.
                HttpClientService.MakeHttpRequestForNonFileContentType(APIType.CheckUpdate, data, null, ContentType.Json, HttpMethodType.Get, out status_code, out httpResponse);

                ParseCheckUpdateAPIResponse(AdditionalDependency, httpResponse, out bool UpdateNeeded, out DownloadURL, out FallbackURL);

                if (UpdateNeeded)
                {
                    // The flag is set before the thread starts, so a call arriving during the
                    // download sees it and shows the wait notice.
                    isDownloadAndExtractionInProgress = true;

                    string DependencyDownloadStarted = Application.Current.Resources["Notify.DependenciesDownloadStarted"]?.ToString();
                    if (AdditionalDependency == AdditionalDependencies.RemoteAudio)
                    {
                        DependencyDownloadStarted = string.Format(DependencyDownloadStarted, Application.Current.Resources["Header.RemoteAudio"]?.ToString());
                    }
                    else if (AdditionalDependency == AdditionalDependencies.FileTransfer)
                    {
                        DependencyDownloadStarted = string.Format(DependencyDownloadStarted, Application.Current.Resources["FileTransferHeader"]?.ToString());
                    }
                    NotificationService.ShowNewNotification(NotificationSeverity.Info, DependencyDownloadStarted, string.Empty);
                    System.Threading.Thread DownloadDependencyThread = new System.Threading.Thread(() => DownloadDependency(DownloadURL, FallbackURL, AdditionalDependency));
                    DownloadDependencyThread.Start();
                }
                else
                {
                    // No update needed, or the response could not be parsed: the existing
                    // executable is launched through the Execute event.
                    if (AdditionalDependency == AdditionalDependencies.FileTransfer)
                    {
                        ExecuteFileTransfer?.Invoke();
                    }
                    else if (AdditionalDependency == AdditionalDependencies.RemoteAudio)
                    {
                        ExecuteRemoteAudio?.Invoke();
                    }
                }
            }
            catch (Exception e)
            {
                CrashHandlerUtil.Instance?.HandleCrash(e);
            }
        }
        
    }
}
