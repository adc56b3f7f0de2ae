/*
 * Backs the page for one saved project entry. It shows the entry's name, description and any
 * downloaded logo, and offers updating or deleting the project. Updating downloads the
 * configuration, may make this project the default, saves settings and closes the page. Deleting
 * removes the entry and its stored data, saves settings and closes the page. Both paths change
 * Configuration.settings and persist it through SaveSettings.
 */
using System;
using System.IO;

using Xamarin.Forms;

using CaldaNo.Helpers;
using CaldaNo.Models.Projects;

namespace CaldaNo.ViewModels
{
    class ProjectViewModel : LoadingViewModel
    {
        private ProjectEntry    project;
        private ImageSource     _Logo;

        public SimpleCommand    UpdateProjectClicked    { get; private set; }
        public SimpleCommand    DeleteProjectClicked    { get; private set; }

        public string           Name                    { get { return project.name;        } }
        public string           Description             { get { return project.description; } }

        public ImageSource      Logo
        {
            get
            {
                return _Logo;
            }
            private set
            {
                _Logo = value;
                OnPropertyChanged("Logo");
                OnPropertyChanged("HasLogo");
            }
        }
        public bool HasLogo
        {
            get
            {
                return Logo != null;
            }
        }
        public bool IsDefaultProject
        {
            get
            {
                return project.uuid == Configuration.settings.defaultProject;
            }
        }
        public bool IsNotDefaultProject
        {
            get
            {
                return !IsDefaultProject;
            }
        }
        /// <summary>
        /// When true, updating always makes this project the default. When false, it does so only
        /// if no usable default exists.
        /// </summary>
        public bool SetDefaultProject
        {
            get; set;
        }

        public ProjectViewModel(ProjectEntry project)
        {
            this.project = project;
            UpdateProjectClicked = new SimpleCommand(OnUpdateProjectClicked);
            DeleteProjectClicked = new SimpleCommand(OnDeleteProjectClicked);

            try
            {
                // HasLogo is true only when the downloaded logo file exists.
                var logofile = Path.Combine(Storage.folder.Path, project.uuid + ".logo");
                Logo = File.Exists(logofile) ? ImageSource.FromFile(logofile) : null;
            }
            catch (Exception)
            {
                Logo = null;
            }
        }

        /// <summary>
        /// On failure IsLoading is cleared before the alert appears. On success it is cleared only
        /// after saving and navigation finish.
        /// </summary>
        async void OnUpdateProjectClicked()
        {
            IsLoading = true;
            LoadingText = "Downloading project configuration";
            // The progress text shows the raw count of bytes received so far; totalBytes is not
            // used.
            Http.DownloadProgress = ((bytes, totalBytes) =>
            {
                LoadingText = "Downloading project configuration: " + bytes.ToString();
            });

            // A failed download is shown, and settings are left as they were.
            if (!await Storage.DownloadProject(project.uuid, project.configurationUrl))
            {
                IsLoading = false;
                await DisplayAlert("Error", "Error downloading configuration", "Ok");
                return;
            }

            // For example, if no default is set, or the default's "<uuid>.project" file is
            // missing, the project just downloaded becomes the default even when SetDefaultProject
            // is false.
            bool setdefaultproject = SetDefaultProject;
            if (!setdefaultproject)
            {
                setdefaultproject = string.IsNullOrEmpty(Configuration.settings.defaultProject) || ! await Storage.Exists(Configuration.settings.defaultProject + ".project");
            }

            if (setdefaultproject)
            {
                Configuration.settings.defaultProject = project.uuid;
            }

            LoadingText = "Saving settings";

            await Configuration.SaveSettings();
            await Navigation.PopAsync();
            IsLoading = false;
        }

        /// <summary>
        /// After the user confirms, the entry leaves the settings table first, then its stored
        /// files are deleted, then settings are saved and the page closes.
        /// </summary>
        async void OnDeleteProjectClicked()
        {
            // They can't delete the active project
            if (project.uuid == Configuration.settings.defaultProject) { return; }

            bool sure = await Application.Current.MainPage.DisplayAlert("Confirm?", "Are you sure you want to delete this project? Any pending records for this project will be deleted as well.", "Yes", "No");
            if (sure)
            {
                Configuration.settings.projects.Remove(project.uuid);

                await Storage.DeleteProject(project.uuid);
                await Configuration.SaveSettings();
                await Navigation.PopAsync();
            }
        }
    }
}
