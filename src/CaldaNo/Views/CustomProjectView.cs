/*
 * Builds a form for editing a project's username, API key and configuration URL, which can also be
 * filled from a scanned QR code, plus a switch that marks the project as default. Saving downloads
 * the project's configuration through Storage.DownloadProject, then writes the credentials into
 * Configuration.settings.projects and persists the settings. Http.DownloadProgress is set before
 * the download and cleared after it, whether it succeeds or fails. While
 * Configuration.settings.defaultProject is empty, the page cannot be left: Cancel is hidden, the
 * hardware back button is swallowed, and saving does not navigate away. When the page is opened
 * with forced set, leaving it opens the main menu instead of popping back.
 */
using System;
using Xamarin.Forms;
using CaldaNo.Helpers;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.ViewModels;
using ZXing.Net.Mobile.Forms;


namespace CaldaNo.Views
{
    public class CustomProjectView : ContentPage
    {
        private ProjectEntry project;
        private LoadingViewModel vm;
        /// <summary>
        /// When true, GoBack replaces this page with a new MainMenuView instead of popping back to
        /// whatever page pushed it.
        /// </summary>
        private bool forced { get; set; }
        private Entry entryUsername;
        private Entry entryApikey;
        private Entry entryURL;
        private Switch switchDefault;
        private Button buttonScanCode;
        private Button buttonSaveSettings;
        private Button buttonDeleteProject;
        private Button buttonCancel;

        /// <summary>
        /// One scanner page is created per view and reused on every scan click; its result handler
        /// is attached once in the constructor.
        /// </summary>
        private ZXing.Net.Mobile.Forms.ZXingScannerPage scannerPage;

        public CustomProjectView(ProjectEntry project, bool forced = false)
        {
            vm = new LoadingViewModel();
            entryUsername = new Entry();
            entryApikey = new Entry() { IsPassword = true };
            entryURL = new Entry();
            switchDefault = new Switch();
            buttonScanCode = new Button() { Text = "Scan QR Code" };
            buttonSaveSettings = new Button() { Text = "Save Settings" };
            buttonDeleteProject = new Button() { Text = "Delete This Project" };
            buttonCancel = new Button() { Text = "Cancel" };
            scannerPage = new ZXingScannerPage();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            this.project = project;
            this.forced = forced;

            if(string.IsNullOrEmpty(project.name))
            {
                Title = "Add Project";
            }
            else
            {
                Title = project.name;
            }

            BindingContext = vm;

            var usernameLabel   = new Label() { Text = "Username / E-mail Address" };
            var apikeyLabel     = new Label() { Text = "Password / API Key" };
            var configURLLabel  = new Label() { Text = "Configuration URL" };

            // The switch starts on only when this project's uuid equals the stored default
            // project.
            switchDefault.IsToggled = Configuration.settings.defaultProject == project.uuid;
            entryUsername.Text      = project.username;
            entryApikey.Text        = project.apikey;
            entryURL.Text           = project.configurationUrl;

            buttonScanCode.Clicked += OnScanCodeClicked;
            buttonSaveSettings.Clicked += OnSaveSettingsClicked;
            buttonDeleteProject.Clicked += OnDeleteProjectClicked;
            buttonCancel.Clicked += OnCancelClicked;
            // Delete is hidden for a project with no name (one being added) and for the current
            // default project; OnDeleteProjectClicked repeats the default check.
            if (string.IsNullOrEmpty(this.project.name) || this.project.uuid == Configuration.settings.defaultProject) {
                buttonDeleteProject.IsVisible = false;
            }

            scannerPage.OnScanResult += (result) =>
            {

                // Scanning is turned off before the scanner page is popped.
                scannerPage.IsScanning = false;

                // Navigation and control updates are moved onto the main thread, since the result
                // handler itself may not run there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();

                    try {
                        // The QR text must be JSON matching QRCodeResult. Any failure, such as
                        // non-JSON text or a literal null that leaves qrCode null, throws before
                        // the first entry is assigned, so the fields keep their old values and
                        // only the alert is shown.
                        var qrCode = Newtonsoft.Json.JsonConvert.DeserializeObject<QRCodeResult>(result.Text);
                        entryUsername.Text  = qrCode.username;
                        entryApikey.Text    = qrCode.apikey;
                        entryURL.Text       = qrCode.configurationUrl;
                    } catch (Exception) {
                        Application.Current.MainPage.DisplayAlert("Error", "Invalid QR code.", "OK");
                    }
                });

            };

            var layout = new StackLayout()
            {
                Padding = new Thickness(15, 15, 15, 15),

                Children = {
                    usernameLabel,
                    entryUsername,
                    apikeyLabel,
                    entryApikey,
                    configURLLabel,
                    entryURL,

                    new StackLayout() {
                        Padding = new Thickness(0, 15, 0, 15),
                        Orientation = StackOrientation.Horizontal,

                        Children = {
                            switchDefault,
                            new Label() { Text = "Use as default project" }
                        }
                    },

                    buttonScanCode,

                    buttonSaveSettings,
                    buttonDeleteProject,
                    buttonCancel
                }
            };

            // The page's BindingContext is the LoadingViewModel whose IsLoading and LoadingText
            // the save handler changes while it works.
            Content = Util.CreateLayoutWithLoadingIndicator(new ScrollView() { Content = layout });

            // With no default project yet, Cancel is hidden, so the user must save a project
            // before leaving.
            if (string.IsNullOrEmpty(Configuration.settings.defaultProject))
            {
                buttonCancel.IsVisible = false;
            }
        }

        /// <summary>
        /// In the forced case, the main menu is pushed first and this page is then removed, so back
        /// navigation from the menu does not return to this form.
        /// </summary>
        protected async void GoBack()
        {
            if (forced)
            {
                await Navigation.PushAsync(new MainMenuView());
                Navigation.RemovePage(this);
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        public async void OnScanCodeClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(scannerPage);
        }

        /// <summary>
        /// Awaiting DownloadProject and SaveSettings inside one try means any failure skips the
        /// remaining steps and lands in the single catch, which reports the exception message.
        /// </summary>
        protected async void OnSaveSettingsClicked(object sender, EventArgs args)
        {
            vm.LoadingText  = "Downloading configuration";
            vm.IsLoading    = true;

            try
            {
                vm.LoadingText              = "Downloading configuration";
                // The handler is static, so it is cleared after a successful download and on
                // failure.
                Http.DownloadProgress       = (bytes, totalBytes) => vm.LoadingText = "Downloading configuration: " + bytes;

                // Only after a successful download are the username and API key stored, through
                // the projects dictionary keyed by uuid. If that key is absent, the indexer throws
                // and the catch shows the message.
                var success = await Storage.DownloadProject(project.uuid, entryURL.Text);
                if (success)
                {
                    Configuration.settings.projects[project.uuid].username  = entryUsername.Text;
                    Configuration.settings.projects[project.uuid].apikey    = entryApikey.Text;

                    // The first project saved becomes the default even if the switch is off.
                    if (string.IsNullOrEmpty(Configuration.settings.defaultProject))
                    {
                        Configuration.settings.defaultProject = project.uuid;
                    }
                }
                else
                {
                    // Throwing here sends a failed download through the same catch that clears the
                    // progress handler and shows the alert.
                    throw new Exception("Error downloading configuration");
                }


                Http.DownloadProgress = null;

                // Turning the switch off never clears an existing default; only an "on" switch
                // changes it.
                if (switchDefault.IsToggled)
                {
                    Configuration.settings.defaultProject = project.uuid;
                }

                vm.LoadingText = "Saving settings";
                await Configuration.SaveSettings();
            }
            catch (Exception e)
            {
                Http.DownloadProgress = null;
                await DisplayAlert("Error", e.Message, "Ok");
            }

            // This runs on both paths because the catch does not rethrow.
            vm.IsLoading = false;

            // The page is left whenever a default project exists, even after an error. With none,
            // the user stays on the form to try again.
            if (!string.IsNullOrEmpty(Configuration.settings.defaultProject))
            {
                GoBack();
            }
        }

        protected async void OnDeleteProjectClicked(object sender, EventArgs args)
        {
            // Deleting the default project is refused, matching the hidden Delete button.
            if (project.uuid == Configuration.settings.defaultProject) {
                return;
            }
            // After confirmation, the project is removed from settings, its stored data is
            // deleted, settings are saved, and only then is the page popped.
            if (await Application.Current.MainPage.DisplayAlert("Confirm?", "Are you sure you want to delete this project? Any pending records for this project will be deleted as well.", "Yes", "No"))
            {
                Configuration.settings.projects.Remove(project.uuid);
                await Storage.DeleteProject(project.uuid);
                await Configuration.SaveSettings();
                await Navigation.PopAsync();
            }
        }

        protected async void OnCancelClicked(object sender, EventArgs args)
        {
            if (!string.IsNullOrEmpty(Configuration.settings.defaultProject))
            {
                GoBack();
            }
        }

        /// <summary>
        /// Returning true consumes the back press while no default project exists, so the page
        /// stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (string.IsNullOrEmpty(Configuration.settings.defaultProject))
            {
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
