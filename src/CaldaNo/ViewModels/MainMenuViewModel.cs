/*
 * Backs the main menu. Each button command opens its matching page, and starting a record first
 * makes sure the default project is loaded. The loaded project lives on the App instance as
 * currentProject and currentProjectUuid, which this class reads and replaces. UpdateView picks the
 * logo and refreshes the stored record count, whose setter also drives HavePendingRecords.
 */
using System;
using System.IO;
using System.Linq;

using Xamarin.Forms;

using CaldaNo.Helpers;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.Views;

namespace CaldaNo.ViewModels
{
    class MainMenuViewModel : LoadingViewModel
    {
        private ImageSource _Logo;
        private string      _Version;
        private int         _RecordCount;

        public SimpleCommand NewRecordClicked       { get; private set; }
        public SimpleCommand NewRecordForClicked    { get; private set; }
        public SimpleCommand PastRecordClicked      { get; private set; }
        public SimpleCommand PendingRecordsClicked  { get; private set; }
        public SimpleCommand SettingsClicked        { get; private set; }

        public ImageSource Logo
        {
            get { return _Logo; }
            set { _Logo = value; OnPropertyChanged("Logo"); }
        }
        public string Version
        {
            get { return _Version; }
            set { _Version = value; OnPropertyChanged("Version"); }
        }
        public bool HaveMultipleProjects
        {
            get
            {
                return Configuration.settings.projects.Keys.Count() > 1;
            }
        }
        public int RecordCount
        {
            get { return _RecordCount; }
            set
            {
                _RecordCount = value;
                OnPropertyChanged("RecordCount");
                // HavePendingRecords is computed from RecordCount, so it is announced here too.
                OnPropertyChanged("HavePendingRecords");
            }
        }
        public bool HavePendingRecords
        {
            get
            {
                return RecordCount > 0;
            }
        }
        public MainMenuViewModel()
        {
            NewRecordClicked       = new SimpleCommand(OnNewRecordClicked);
            NewRecordForClicked    = new SimpleCommand(OnNewRecordForClicked);
            PastRecordClicked      = new SimpleCommand(OnPastRecordClicked);
            PendingRecordsClicked  = new SimpleCommand(OnPendingRecordsClicked);
            SettingsClicked        = new SimpleCommand(OnSettingsClicked);

            // The version string comes from the platform-specific IPlatformTools service.
            Version = DependencyService.Get<IPlatformTools>().GetVersion();
        }

        /// <summary>
        /// Reuses the project the App already holds when its uuid matches the default, and
        /// otherwise loads it from storage while a loading message shows. Any failure appears as an
        /// alert and no page opens. IsLoading is cleared afterwards in both cases.
        /// </summary>
        async void OnNewRecordClicked()
        {
            try
            {
                var app = Application.Current as App;

                // First see if the default project is loaded
                if (app.currentProjectUuid != Configuration.settings.defaultProject)
                {
                    IsLoading = true;
                    LoadingText = "Loading project";

                    app.currentProject      = await Storage.LoadProject(Configuration.settings.defaultProject);
                    // The uuid is recorded only after the load succeeds, so a failed load is tried
                    // again on the next press.
                    app.currentProjectUuid  = Configuration.settings.defaultProject;
                }

                // Create a new record
                var record = new Record(app.currentProjectUuid);
                await Navigation.PushAsync(new LocationView(app.currentProject, record));
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
            IsLoading = false;
        }

        async void OnNewRecordForClicked()
        {
            await Navigation.PushAsync(new ChooseProjectView());
        }

        /// <summary>
        /// Opens the server's submit page in the browser, with the user's email and API key in the
        /// query string. Any exception is ignored.
        /// </summary>
        void OnPastRecordClicked()
        {
            try
            {
                // The email and API key are escaped for the query string.
                Device.OpenUri(new Uri(Configuration.baseURL + "/submit?email=" + System.Net.WebUtility.UrlEncode(Configuration.settings.email) + "&apikey=" + System.Net.WebUtility.UrlEncode(Configuration.settings.apikey)));
            }
            catch (Exception) { }
        }

        async void OnPendingRecordsClicked()
        {
            await Navigation.PushAsync(new PendingRecordsView());
        }

        async void OnSettingsClicked()
        {
            await Navigation.PushAsync(new SettingsView());
        }

        /// <summary>
        /// The logo is the default project's downloaded "&lt;uuid&gt;.logo" file, else a "logo.png"
        /// in storage, else the bundled "Logo.png". An exception leaves the previous logo and
        /// record count in place, and base.UpdateView still runs.
        /// </summary>
        public override async void UpdateView()
        {
            try
            {
                string logofile = string.Empty;
                bool haslogo = false;

                // Project settings and the default project have been set
                if (Configuration.settings != null && !string.IsNullOrEmpty(Configuration.settings.defaultProject))
                {
                    logofile = Configuration.settings.defaultProject + ".logo";
                    haslogo = await Storage.Exists(logofile);

                    if (!haslogo)
                    {
                        // Fall back on a default logo
                        logofile = "logo.png";
                        haslogo = await Storage.Exists(logofile);
                    }
                }

                if (haslogo)
                {
                    var path = Path.Combine(Storage.folder.Path, logofile);
                    Logo = ImageSource.FromFile(path);
                }
                else
                {
                    Logo = ImageSource.FromFile("Logo.png");
                }

                RecordCount = await Storage.CountRecords();
            }
            catch (Exception) { }

            base.UpdateView();
        }
    }
}
