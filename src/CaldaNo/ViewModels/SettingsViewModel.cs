/*
 * Adds commands to the project list that open the login page or the custom project page for a new
 * entry.
 */
using CaldaNo.Helpers;
using CaldaNo.Models.Projects;
using CaldaNo.Views;

namespace CaldaNo.ViewModels
{
    class SettingsViewModel : ProjectsViewModel
    {
        public SimpleCommand UpdateLoginClicked { get; private set; }
        public SimpleCommand AddProjectClicked  { get; private set; }

        public SettingsViewModel()
        {
            UpdateLoginClicked  = new SimpleCommand(OnUpdateLoginClicked);
            AddProjectClicked   = new SimpleCommand(OnAddProjectClicked);
        }

        public void OnUpdateLoginClicked()
        {
            Navigation.PushAsync(new LoginView(false));
        }

        public void OnAddProjectClicked()
        {
            // The new ProjectEntry receives a fresh uuid from its constructor.
            Navigation.PushAsync(new CustomProjectView(new ProjectEntry(), false));
        }
    }
}
