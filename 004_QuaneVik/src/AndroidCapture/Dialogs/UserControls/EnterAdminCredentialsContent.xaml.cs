/*
 * Collects administrator credentials for an elevation request, either typed into the user name and
 * password fields or picked from saved credentials, and hands them to the injected commands.
 * Loaded attaches to the commands' events and to the elevation result notification, and Unloaded
 * detaches them. Asking for saved credentials runs a command whose ParseCredentialDetails event
 * returns JSON; that JSON fills CredentialsInCredentialManager, adds menu items and sets
 * ViewerPublicKey. Picking an item sends that entry straight to the agent, while Apply validates
 * the typed fields first. The result notification then either closes the dialog, saving typed
 * credentials in the background if requested, or re-enables the form so the user can retry.
 */
using CSharpUtils.CrashHandlerUtil;
using CSharpUtils.Logger;
using CSharpUtils.RegistryUtils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ViewerControlLibrary;
using QuaneVik.Models.FeatureDetails;
using QuaneVik.ViewModels.Commands;

namespace QuaneVik.Dialogs.UserControls
{
    /// <summary>
    /// Interaction logic for EnterAdminCredentialsContent.xaml
    /// </summary>
    public partial class EnterAdminCredentialsContent : UserControl
    {
        /// <summary>
        /// Only invoking this event closes the dialog; it is raised after a successful elevation
        /// result and when the prompt-at-customer-end command raises its own CloseDialog.
        /// </summary>
        public event Action CloseDialog;
        internal EnterAdminCredentials EnterAdminCredentials { get; set; }
        private ElevateToAdminModeDetails ElevateToAdminModeDetails { get; set; }
        private CommandBase ChooseFromCredentialManagerCommand { get; set; }
        private CommandBase ApplyCredentialsCommand { get; set; }
        private CommandBase PromptAtCustomerEndCommand { get; set; }
        /// <summary>
        /// Saved credentials keyed by credential_id, each value being the whole JSON object from
        /// the response. ParseIndividualCredential fills it and HeaderOnlyMenuItem_Click reads it.
        /// Duplicate ids are skipped and nothing is removed here, so repeated fetches only add ids
        /// not seen before.
        /// </summary>
        public Dictionary<string, JObject> CredentialsInCredentialManager { get; set; }
        public bool CanShowChooseFromCredentialManager { get; set; }
        /// <summary>
        /// Taken from the public_key field of the last parsed response and passed with every
        /// credential picked from the menu; it stays null until a response carrying that field
        /// arrives.
        /// </summary>
        private string ViewerPublicKey { get; set; }
        /// <summary>
        /// Records whether the last credentials sent came from a saved entry. A menu pick sets it
        /// and Apply clears it; a successful result reads it to decide whether the save checkbox
        /// applies.
        /// </summary>
        private bool IsCredentialsProvidedFromCredentialManager { get; set; }

        /// <summary>
        /// The commands are typed as CommandBase, but Loaded and Unloaded cast them to concrete
        /// command types, so any other subclass makes those handlers throw into the crash handler.
        /// </summary>
        public EnterAdminCredentialsContent(bool CanShowChooseFromCredentialManager, CommandBase ChooseFromCredentialManagerCommand,
            CommandBase ApplyCredentialsCommand, CommandBase PromptAtCustomerEndCommand, ElevateToAdminModeDetails ElevateToAdminModeDetails)
        {
            try
            {
                this.InitializeComponent();
                IsCredentialsProvidedFromCredentialManager = false;
                CredentialsInCredentialManager = new Dictionary<string, JObject>();

                this.CanShowChooseFromCredentialManager = CanShowChooseFromCredentialManager;
                // The licence decides whether credentials may be chosen from the credential manager.
                ChooseFromCredentialManagerButton.Visibility = CanShowChooseFromCredentialManager ? Visibility.Visible : Visibility.Collapsed;
                this.ChooseFromCredentialManagerCommand = ChooseFromCredentialManagerCommand;
                this.ApplyCredentialsCommand = ApplyCredentialsCommand;
                this.PromptAtCustomerEndCommand = PromptAtCustomerEndCommand;
                this.ElevateToAdminModeDetails = ElevateToAdminModeDetails;

                // Command and child-element subscriptions wait for Loaded and are undone in
                // Unloaded. Both handlers remove themselves, so each runs at most once for an
                // instance, and a control loaded again after unloading stays unsubscribed.
                this.Loaded += EnterAdminCredentialsContent_Loaded;
                this.Unloaded += EnterAdminCredentialsContent_Unloaded;
            }
            catch (Exception ex)
            {
                // Every handler in the control catches and forwards to the crash handler with the
                // same flag, so a failure midway leaves the UI in whatever state the handler had
                // reached.
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void EnterAdminCredentialsContent_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Loaded -= EnterAdminCredentialsContent_Loaded;
                // From here on the result of each elevation attempt reaches
                // ElevateToAdminModeDetails_NotifyEnterAdminCredentialsResult.
                ElevateToAdminModeDetails.NotifyEnterAdminCredentialsResult += ElevateToAdminModeDetails_NotifyEnterAdminCredentialsResult;

                ((ChooseCredentialsFromCredentialManagerCommand)ChooseFromCredentialManagerCommand).ParseCredentialDetails += ChooseFromCredentialManager_ParseCredentialDetails;
                ((ApplyCredentialsCommand)ApplyCredentialsCommand).ApplyingCredentials += ApplyCredentials_ApplyingCredentials;
                ((PromptAtCustomerEndCommand)PromptAtCustomerEndCommand).CloseDialog += PromptAtCustomerEnd_CloseDialog;

                // The password starts masked; ShowOrHidePasswordButton_Click toggles this flag
                // together with the button icon.
                PasswordBox.HideText = true;

                ChooseCredentialsSearchBox.MyTextUpdated += ChooseCredentialsSearchBox_MyTextUpdated;
                UserNameBox.MyTextUpdated += UserNameBox_MyTextUpdated;
                PasswordBox.MyTextUpdated += PasswordBox_MyTextUpdated;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void EnterAdminCredentialsContent_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Unloaded -= EnterAdminCredentialsContent_Unloaded;
                // Detaching from ElevateToAdminModeDetails and the commands stops them from
                // keeping this control referenced and from calling its handlers after it has left
                // the view.
                ElevateToAdminModeDetails.NotifyEnterAdminCredentialsResult -= ElevateToAdminModeDetails_NotifyEnterAdminCredentialsResult;

                ((ChooseCredentialsFromCredentialManagerCommand)ChooseFromCredentialManagerCommand).ParseCredentialDetails -= ChooseFromCredentialManager_ParseCredentialDetails;
                ((ApplyCredentialsCommand)ApplyCredentialsCommand).ApplyingCredentials -= ApplyCredentials_ApplyingCredentials;
                ((PromptAtCustomerEndCommand)PromptAtCustomerEndCommand).CloseDialog -= PromptAtCustomerEnd_CloseDialog;

                ChooseCredentialsSearchBox.MyTextUpdated -= ChooseCredentialsSearchBox_MyTextUpdated;
                UserNameBox.MyTextUpdated -= UserNameBox_MyTextUpdated;
                PasswordBox.MyTextUpdated -= PasswordBox_MyTextUpdated;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void UserNameBox_MyTextUpdated()
        {
            try
            {
                // Editing either field clears that field's error highlight, set by Apply or
                // UpdateElevationFailureErrorMessage, and closes the saved-credentials popup.
                UserNameBox.IsInvalidValue = false;
                ChooseCredentialsPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void PasswordBox_MyTextUpdated()
        {
            try
            {
                PasswordBox.IsInvalidValue = false;
                ChooseCredentialsPopup.IsOpen = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ChooseCredentialsSearchBox_MyTextUpdated()
        {
            try
            {
                // Filters the saved-credentials menu as the search text changes; an empty search
                // shows every entry again.
                string SearchText = ChooseCredentialsSearchBox.ActualText;

                if (string.IsNullOrEmpty(SearchText))
                {
                    // A count of one is treated as the menu holding only the
                    // NoSavedCredentialsMenuItem placeholder, so the placeholder is shown instead
                    // of filtering.
                    if (ChooseCredentialsMenu.Items.Count > 1)
                    {
                        // The loop casts every item to HeaderOnlyMenuItem, so the menu must
                        // contain only that item type.
                        foreach (HeaderOnlyMenuItem MenuItem in ChooseCredentialsMenu.Items)
                        {
                            if (!MenuItem.Name.Equals("NoSavedCredentialsMenuItem"))
                                MenuItem.Visibility = Visibility.Visible;
                        }
                    }
                    else NoSavedCredentialsMenuItem.Visibility = Visibility.Visible;
                }
                else
                {
                    if (ChooseCredentialsMenu.Items.Count > 1)
                    {
                        foreach (HeaderOnlyMenuItem MenuItem in ChooseCredentialsMenu.Items)
                        {
                            // Case-insensitive prefix match on the shown name: typing "ad" keeps
                            // "Admin-Server" and "adm2" visible but hides "Local admin". The
                            // placeholder is hidden whenever entries are filtered.
                            if (!MenuItem.Name.Equals("NoSavedCredentialsMenuItem") && MenuItem.Header.ToString().StartsWith(SearchText, StringComparison.OrdinalIgnoreCase))
                            {
                                MenuItem.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                MenuItem.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                    else NoSavedCredentialsMenuItem.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ElevateToAdminModeDetails_NotifyEnterAdminCredentialsResult(bool EnterAdminCredentialsResult)
        {
            try
            {
                // True means the elevation succeeded with the credentials just sent; false means
                // it failed, and the error text arrives separately through
                // UpdateElevationFailureErrorMessage.
                if (EnterAdminCredentialsResult)
                {
                    // Only typed credentials are offered for saving; a pick from the menu has set
                    // the flag, so an entry that is already stored is not saved again.
                    if (!IsCredentialsProvidedFromCredentialManager)
                    {
                        if (SaveCredentialsCheckBox.IsChecked == true)
                        {
                            // The save runs on a new thread that is started and never joined, so
                            // the UI thread goes straight on to close the dialog.
                            Thread SaveCredentialsToCredentialManagerThread = new Thread(((ApplyCredentialsCommand)ApplyCredentialsCommand).SaveCredentialsToCredentialManager);
                            SaveCredentialsToCredentialManagerThread.Start();
                        }
                    }
                    CloseDialog?.Invoke();
                }
                else
                {
                    // Undoes what ApplyCredentials_ApplyingCredentials changed: the button label
                    // goes back to Apply and the border is enabled at full opacity, after which
                    // focus returns to the user name field.
                    Apply.Content = Application.Current.Resources["Apply"].ToString();
                    DialogBorder.IsEnabled = true;
                    DialogBorder.Opacity = 1;
                    UserNameBox.SetFocus();
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void HeaderOnlyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HeaderOnlyMenuItem MenuItem = sender as HeaderOnlyMenuItem;
                if (MenuItem != null)
                {
                    // PopulateChooseCredentialsMenu names items "Name_" + id, so the second part
                    // of a split on '_' is the id; "Name_42" gives "42". For an id such as "a_b"
                    // only "a" is taken, and the lookup below misses.
                    string CredentialID = MenuItem.Name.ToString().Split('_')[1];
                    if (CredentialsInCredentialManager.TryGetValue(CredentialID, out JObject CredentialDetail))
                    {
                        UserNameBox.ClearText();
                        PasswordBox.ClearText();

                        UserNameBox.SetText(CredentialDetail["username_plain_text"].ToObject<string>());
                        // The stored password is never put in the field; a fixed mask is shown,
                        // and the real values are read from the JSON entry and sent below.
                        PasswordBox.SetText("**********");

                        // This path sends the domain, user name and password of the saved entry
                        // with ViewerPublicKey directly, bypassing Apply's empty-field checks and
                        // SetCredentialNameAndPassword.
                        ChooseCredentialsPopup.IsOpen = false;

                        ((ApplyCredentialsCommand)ApplyCredentialsCommand).SendEncryptedCredentialsToAgent(CredentialDetail["domain_name"].ToObject<string>(),
                            CredentialDetail["user_name"].ToObject<string>(), CredentialDetail["password"].ToObject<string>(), ViewerPublicKey);

                        IsCredentialsProvidedFromCredentialManager = true;
                    }
                    else
                    {
                        // Reached when a menu item's id has no entry in the dictionary.
                        Logger.Instance?.Error("Credential details not available in CredentialsInCredentialManager for " + CredentialID,
                            "HeaderOnlyMenuItem_Click", 243);
                    }
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void PopulateChooseCredentialsMenu(string CredentialID, string CredentialName)
        {
            try
            {
                // The item name carries the credential id for HeaderOnlyMenuItem_Click to recover,
                // and the header is the display name that the search box matches against.
                HeaderOnlyMenuItem HeaderOnlyMenuItem = new HeaderOnlyMenuItem { Name = "Name_" + CredentialID, Header = CredentialName, Width = 450 };
                HeaderOnlyMenuItem.Click += HeaderOnlyMenuItem_Click;
                ChooseCredentialsMenu.Items.Add(HeaderOnlyMenuItem);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ChooseFromCredentialManager_ParseCredentialDetails(object sender, string CredentialDetails)
        {
            try
            {
                // JObject.Parse throws on malformed JSON. Control then jumps to the crash handler
                // before the popup opens, and the button stays at the disabled state set in
                // ChooseFromCredentialManagerButton_Click.
                ParseChooseFromCredentialManagerResponse(JObject.Parse(CredentialDetails));

                ErrorBox.Visibility = Visibility.Collapsed;
                UserNameBox.IsInvalidValue = false;
                PasswordBox.IsInvalidValue = false;

                ChooseCredentialsSearchBox.ClearText();
                // The popup opens even when the response had no credentials; in that case the
                // placeholder item is what the user sees.
                ChooseCredentialsPopup.IsOpen = true;
                ChooseFromCredentialManagerButton.Opacity = 1;
                ChooseFromCredentialManagerButton.IsEnabled = true;

                // The search box shows only for more than three saved entries: three keep it
                // hidden and four show it. The count includes entries from earlier fetches.
                if (CredentialsInCredentialManager.Count > 3) ChooseCredentialsSearchBox.Visibility = Visibility.Visible;
                else ChooseCredentialsSearchBox.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ApplyCredentials_ApplyingCredentials()
        {
            try
            {
                // Raised by the apply command when it starts. The whole dialog border is dimmed
                // and disabled until a failed result restores it; a successful result closes the
                // dialog instead.
                Apply.Content = Application.Current.Resources["Applying"].ToString();
                DialogBorder.IsEnabled = false;
                DialogBorder.Opacity = 0.6;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void PromptAtCustomerEnd_CloseDialog()
        {
            try
            {
                CloseDialog?.Invoke();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ChooseFromCredentialManagerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button stays dimmed and disabled after the command runs, and only
                // ChooseFromCredentialManager_ParseCredentialDetails re-enables it when a response
                // arrives.
                ChooseFromCredentialManagerCommand.Execute(this);
                ChooseFromCredentialManagerButton.Opacity = 0.6;
                ChooseFromCredentialManagerButton.IsEnabled = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void PromptAtCustomerEnd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PromptAtCustomerEndCommand.Execute(this);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void UserNameBox_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                UserNameBox.SetFocus();

                RegistryHandler registryHandler = new RegistryHandler();
                // The registry value acts as a shown-once marker under the current user for the
                // choose-credentials guide.
                registryHandler.Initialize(@"SOFTWARE\Evdeza Assist\NativeViewer", HKEY_MODES.HKEY_CURRENT_USER);

                object RegistryValue = null;
                registryHandler.GetDataFromRegistry("IsElevateToAdminModeChooseCredentialsGuideSeenAlready", out RegistryValue);

                // An absent value means the guide has not been shown, so the marker is written as
                // a DWord first and the guide opens for 5000 ms. Every later click finds the value
                // and skips it.
                if (RegistryValue == null)
                {
                    object value = true;
                    registryHandler.SetDataIntoRegistry("IsElevateToAdminModeChooseCredentialsGuideSeenAlready", value, Microsoft.Win32.RegistryValueKind.DWord);
                    ChooseCredentialsGuide.IsOpen = true;
                    // The task is discarded. It is started from the UI thread, so the continuation
                    // after the delay resumes there and can close the popup.
                    _ = CloseChooseCredentialsGuide(5000);
                }

                // Marking the event handled stops further routing of this mouse-down after focus
                // has been set by hand.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private async Task CloseChooseCredentialsGuide(int TimeInMilliseconds)
        {
            try
            {
                await Task.Delay(TimeInMilliseconds);
                ChooseCredentialsGuide.IsOpen = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void PasswordBox_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            try
            {
                PasswordBox.SetFocus();
                e.Handled = true;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ApplyCrendentials_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The user name must contain non-whitespace text, while the password only has to
                // be non-empty, so a password made only of spaces passes this check.
                if (string.IsNullOrWhiteSpace(UserNameBox.ActualText) || string.IsNullOrEmpty(PasswordBox.ActualText))
                {
                    ErrorBox.Visibility = Visibility.Visible;
                    TroubleshootElevateToAdminMode.Text = Application.Current.Resources["EmptyCredentials"].ToString();
                    TroubleshootElevateToAdminMode.Visibility = Visibility.Visible;

                    if (string.IsNullOrWhiteSpace(UserNameBox.ActualText))
                        UserNameBox.IsInvalidValue = true;
                    if (string.IsNullOrEmpty(PasswordBox.ActualText))
                        PasswordBox.IsInvalidValue = true;
                    return;
                }

                // The typed values are stored in the command before Execute, and the flag is then
                // cleared, so a later success offers these typed credentials for saving.
                ErrorBox.Visibility = Visibility.Collapsed;
                ((ApplyCredentialsCommand)ApplyCredentialsCommand).SetCredentialNameAndPassword(UserNameBox.ActualText, PasswordBox.ActualText);
                ApplyCredentialsCommand.Execute(this);
                IsCredentialsProvidedFromCredentialManager = false;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void LearnMoreHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the localized link through the shell's default handler; a missing resource
                // key throws on ToString and ends in the crash handler.
                System.Diagnostics.Process.Start(Application.Current.Resources["LearnMoreLink.SaveCredentials"].ToString());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ShowOrHidePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // While the text is hidden, a click reveals it and switches the button to the hide
                // icon and tooltip, offering the reverse action; the else branch does the
                // opposite.
                if (PasswordBox.HideText == true)
                {
                    ShowOrHidePasswordButton.Content = Application.Current.Resources["HideTextDrawingImage"] as DrawingImage;
                    ShowOrHidePasswordButton.ToolTip = Application.Current.Resources["HidePassword"].ToString();
                    PasswordBox.HideText = false;
                }
                else
                {
                    ShowOrHidePasswordButton.Content = Application.Current.Resources["ShowHiddenTextDrawingImage"] as DrawingImage;
                    ShowOrHidePasswordButton.ToolTip = Application.Current.Resources["ShowPassword"].ToString();
                    PasswordBox.HideText = true;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        /// <summary>
        /// Public so code outside the control can report why elevation failed; the message is shown
        /// as given in the error box.
        /// </summary>
        public void UpdateElevationFailureErrorMessage(string Message)
        {
            try
            {
                ErrorBox.Visibility = Visibility.Visible;
                TroubleshootElevateToAdminMode.Text = Message;
                TroubleshootElevateToAdminMode.Visibility = Visibility.Visible;

                // Only the exact localized "user name or password is incorrect" text marks both
                // fields invalid; any other message is shown without highlighting a field.
                if (Message.Equals(Application.Current.Resources["UserNameOrPasswordIsIncorrect"] as string))
                {
                    UserNameBox.IsInvalidValue = true;
                    PasswordBox.IsInvalidValue = true;
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ChooseCredentialsSearchBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ChooseCredentialsSearchBox.SetFocus();
                // Handled for the same reason as the other preview handlers: focus is set by hand
                // and the mouse-down goes no further.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ChooseCredentialsPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                // Each closing of the popup empties the search box, and a new response clears it
                // again before reopening.
                ChooseCredentialsSearchBox.ClearText();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ParseChooseFromCredentialManagerResponse(JObject ParsedMessage)
        {
            try
            {
                // A response without representation changes neither the credentials nor the key,
                // although the caller still opens the popup.
                if(!ParsedMessage.ContainsKey("representation"))
                    return;

                JObject Representation = ParsedMessage["representation"].ToObject<JObject>();
                ParseCredentials(Representation);
                // Credentials are read before the key. A response with no public_key leaves any
                // earlier ViewerPublicKey in place.
                ParsePublicKey(Representation);
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ParseCredentials(JObject Representation)
        {
            try
            {
                if(!Representation.ContainsKey("credentials"))
                    return;

                JArray Credentials = Representation["credentials"].ToObject<JArray>();
                // An empty array returns before the placeholder is hidden, so the menu keeps
                // whatever placeholder visibility it had.
                if(Credentials.Count == 0)
                    return;

                NoSavedCredentialsMenuItem.Visibility = Visibility.Collapsed;
                // OfType skips array elements that are not JSON objects instead of failing on
                // them.
                IEnumerable<JObject> CredentialDetails = Credentials.OfType<JObject>();

                foreach (JObject credentialDetails in CredentialDetails)
                {
                    ParseIndividualCredential(credentialDetails);
                }
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ParseIndividualCredential(JObject Credentials)
        {
            try
            {
                if (!Credentials.ContainsKey("credential_id"))
                {
                    Logger.Instance?.Error("There is no credential_name in Credentials", "ParseIndividualCredential", 593);
                    return;
                }

                string CredentialID = Credentials["credential_id"].ToObject<string>();
                // A credential_id seen in an earlier response is skipped, so fetching again does
                // not add a second menu item for the same entry.
                if (CredentialsInCredentialManager.ContainsKey(CredentialID)) return;

                CredentialsInCredentialManager.Add(CredentialID, Credentials);
                PopulateChooseCredentialsMenu(CredentialID, Credentials["credential_name"].ToObject<string>());
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }

        private void ParsePublicKey(JObject Representation)
        {
            try
            {
                if(!Representation.ContainsKey("public_key"))
                {
                    Logger.Instance?.Error("public_key not available in Representation of CredentialDetails",
                        "ParsePublicKey", 615);
                    return;
                }

                // Each response carrying a key replaces the previous one, and later menu picks are
                // sent with it.
                ViewerPublicKey = Representation["public_key"].ToObject<string>();
            }
            catch (Exception ex)
            {
                CrashHandlerUtil.Instance?.HandleCrash(ex, true);
            }
        }
    }
}
