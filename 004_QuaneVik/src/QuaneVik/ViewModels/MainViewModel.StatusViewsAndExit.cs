/*
 * Handles switches between status views, loads and formats the agent's location, and runs the
 * application exit sequence for the main view model. The event handlers await a navigation service
 * only when one is set, and they pass any exception to the crash handler with a report. This keeps
 * failures from escaping the async void methods. On exit, the unsubscribe delegate is invoked
 * first, then every window except the main window is closed on the UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;
using Newtonsoft.Json.Linq;
using QuaneVik.Services.HttpClient;
using QuaneVik.Services.Thread;
using APIType = QuaneVik.Services.HttpClient.APIType;
using ContentType = QuaneVik.Services.HttpClient.ContentType;
using HttpMethodType = QuaneVik.Services.HttpClient.HttpMethodType;
using CSharpUtils.Logger;
using CSharpUtils.WebSocketUtils;
using CSharpUtils.WebSocketUtils.ProtocolHandlers;

namespace QuaneVik.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IProtocolConsumer
    {
        /// <summary>
        /// Navigates first, then checks the current view model. The confirm call runs only if, once
        /// navigation has finished, CurrentViewModel is an ElevateToAdminModeStatusViewModel.
        /// Otherwise nothing is confirmed.
        /// </summary>
        public async void ElevateToAdminModeStatusViewCloseRequestedEventHandler()
        {
            try
            {
                if (null != this.ElevateToAdminModeStatusViewNavigationService)
                    await this.ElevateToAdminModeStatusViewNavigationService.Navigate();
                (this.CurrentViewModel as ElevateToAdminModeStatusViewModel)?.InvokeServiceConfirmSuccess();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception: ex, SendCrashReport: true);
            }
        }

        public async void CloseStartupStatusViewRequestedEventHandler()
        {
            try
            {
                if (null != this.StreamerViewNavigationService)
                    await this.StreamerViewNavigationService.Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception: ex, SendCrashReport: true);
            }
        }

        /// <summary>
        /// Navigates to the same elevation status view as the close handler above, but without the
        /// confirm call.
        /// </summary>
        public async void EscalateToAdminModeStatusViewOpenRequestedEventHandler()
        {
            try
            {
                if (null != this.ElevateToAdminModeStatusViewNavigationService)
                    await this.ElevateToAdminModeStatusViewNavigationService.Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception: ex, SendCrashReport: true);
            }
        }

        private async void GetAgentLocationRoutine()
        {
            try
            {
                // Task.Delay(0) completes at once. The request that follows blocks the caller and
                // returns its status code and body through out parameters.
                await Task.Delay(0);
                this.HttpClientService.MakeHttpRequestForNonFileContentType(
                    APIType: APIType.AgentLocation, QueryParamsDictionary: null, SerializedBody: null, ContentType: ContentType.PlainText,
                    HttpMethodType: HttpMethodType.Get, RequestStatusCode: out int responseCode, RequestResponse: out string responseBody);
                // Any status other than 200 is only logged, and AgentLocation keeps its previous
                // value.
                if (responseCode == 200)
                {
                    JObject jsonObj = JObject.Parse(json: responseBody);
                    // If "representation" or "map" is missing, the method ends quietly without
                    // changing the location.
                    if (jsonObj.ContainsKey(propertyName: "representation"))
                    {
                        JObject representationObj = jsonObj[key: "representation"].ToObject<JObject>();
                        if (representationObj.ContainsKey(propertyName: "map"))
                        {
                            JObject mapObj = representationObj[key: "map"].ToObject<JObject>();
                            // Title-cases the city by uppercasing the first character and
                            // lowercasing the rest, so "NEW YORK" becomes "New york". A missing or
                            // empty value throws here and goes to the crash handler.
                            string firstLetter = char.ToUpper(c: mapObj[key: "city"].ToObject<string>()[0]).ToString();
                            string remainingLettersInLower = mapObj[key: "city"].ToObject<string>().ToLower().Substring(startIndex: 1);
                            string city = $"{firstLetter}{remainingLettersInLower}";
                            
                            string firstLetterInCountry = char.ToUpper(c: mapObj[key: "country"].ToObject<string>()[0]).ToString();
                            string remainingLettersInLowerInCountry = mapObj[key: "country"].ToObject<string>().ToLower().Substring(startIndex: 1);
                            string country = $"{firstLetterInCountry}{remainingLettersInLowerInCountry}";
                            // For example, city "PARIS" and country "FRANCE" give "Paris, France".
                            this.AgentDetails.AgentLocation = $"{city}, {country}";

                        }

                    }
                }
                else
                    Logger.Instance?.Error(Message: "Get agent location api failed",
                        CallerMemberName: nameof(GetAgentLocationRoutine), CallerLineNumber: 2299);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception: ex, SendCrashReport: true);
            }
        }
        
        /// <summary>
        /// Initiates the application exit sequence.
        /// </summary>
        public async void DoExitSequence()
        {
            // Unsubscribing is awaited before windows are closed. Each routine catches its own
            // exceptions, so a failure in the first still lets the second run.
            await this.UnsubscribeAllEventsRoutine();
            await CloseOtherWindowsRoutine();
        }

        private async Task UnsubscribeAllEventsRoutine()
        {
            try
            {
                await Task.Delay(0);
                // If no delegate is attached, the null-conditional call does nothing.
                this.UnsubscribeAllEvents?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception: ex, SendCrashReport: true);
            }
        }

        private static async Task CloseOtherWindowsRoutine()
        {
            try
            {
                await Task.Delay(0);
                // Window access is marshalled to the UI thread. The main window is skipped, so
                // only the secondary windows are closed.
                DelegateThread.PerformAsUIThread(InvokedAction: () =>
                {
                    foreach (Window item in Application.Current.Windows)
                    {
                        if (item != Application.Current.MainWindow)
                        {
                            item.Close();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception: ex, SendCrashReport: true);
            }
        }
        
        public async Task CustomerJoinDurationTimerExceeded()
        {
            try
            {
                // This has no null check, unlike the handlers above. A missing service throws, and
                // the exception is sent to the crash handler.
                await this.CustomerJoinDurationTimerExceededViewNavigationService
                    .Navigate();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(Exception: ex, SendCrashReport: true);
            }
        }
    }
}
