/*
 * Lists the server's projects that are not yet installed and installs the one the user picks.
 * OnAppearing posts the saved username and apikey to the projects endpoint, caches the full result
 * in the projects field, and publishes a name-sorted, not-installed subset through the view
 * model's Projects collection, which the list is bound to. The search button rebuilds that subset
 * from the cached list without refetching. Picking an entry downloads its configuration under a
 * fresh UUID, saves settings and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.Helpers;
using CaldaNo.Helpers.Extensions;
using CaldaNo.ViewModels;

namespace CaldaNo.Views
{
	public class AddProjectView : ContentPage
	{
		/// <summary>
		/// Full list from the last successful fetch; filtering always works from this copy, and it
		/// stays empty if the fetch fails.
		/// </summary>
		List<ProjectEntry> projects = new List<ProjectEntry>();
        ProjectsViewModel vm = new ProjectsViewModel();

        Entry filter = new Entry();

        public AddProjectView ()
		{
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            Title = "Add Project";
            BindingContext = vm;


            Button btnFilter = new Button() { Text = "Search Projects" };
            btnFilter.Clicked += OnFilterClicked;

            var listView = new ListView {
                HasUnevenRows = true,
                
                ItemTemplate = new DataTemplate (() => {
				    // Each row shows the entry's name in bold above its description.
				    Label labelName = new Label {
                        FontAttributes = FontAttributes.Bold,
					};
					labelName.SetBinding(Label.TextProperty, "name");
                    Label labelDescription = new Label {
					};
					labelDescription.SetBinding(Label.TextProperty, "description");

					return new ViewCell { View = new StackLayout {
						Padding = new Thickness (15, 15, 15, 15),
						Spacing = 1,
						Children = { labelName, labelDescription }
					}
					};
				}),
                Header = new StackLayout
                {
                    Padding = new Thickness(15, 15, 15, 15),
					Children = { filter, btnFilter }
                }
			};
			// The binding is to the property, so assigning a new collection to vm.Projects redraws
			// the list.
			listView.SetBinding (ListView.ItemsSourceProperty, "Projects");

            listView.ItemTapped += OnItemTapped;
            listView.ItemSelected += OnItemSelected;

            Content = Util.CreateLayoutWithLoadingIndicator(listView);
        }

		/// <summary>
		/// Runs every time the page appears, so the list is fetched again after coming back to it.
		/// </summary>
		protected async override void OnAppearing ()
		{
            
            vm.IsLoading = true;
            vm.LoadingText = "Loading projects";
            
            try
            {
                List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
                form.Add(new KeyValuePair<string, string>("username", Configuration.settings.username));
                form.Add(new KeyValuePair<string, string>("apikey", Configuration.settings.apikey));
                projects = await CaldaNo.Helpers.Http.FetchJson<List<ProjectEntry>>(
                     Configuration.baseURL + "/mobile/projects",
                     form
                );

                // Already-installed projects are dropped and the rest are sorted by name.
                vm.Projects = new ObservableCollection<ProjectEntry> (
                    from p in projects where IsProjectInstalled(p.configurationUrl) == false orderby p.name select p);
            }
            catch(Exception e)
            {
                await DisplayAlert("Error", e.Message, "Ok");
            }
            
            // Reached after both success and the error alert, so the loading indicator is always
            // cleared.
            vm.IsLoading = false;
		}

        protected async void OnFilterClicked(object sender, EventArgs args)
        {
            //User hit Search Projects button, filter the project list based on the filter field contents

            string query = filter.Text;

            // A null or empty query restores the full not-installed list; otherwise an entry
            // matches when the query occurs in its name or its description, ignoring case.
            if (!string.IsNullOrEmpty(query))
            {
                vm.Projects = new ObservableCollection<ProjectEntry>(
                    from p in projects where 
                    (IsProjectInstalled(p.configurationUrl) == false) && 
                    (p.name.ContainsWithoutCase(query) || p.description.ContainsWithoutCase(query))
                    orderby p.name select p);
            }
            else
            {
                vm.Projects = new ObservableCollection<ProjectEntry>(
                    from p in projects where IsProjectInstalled(p.configurationUrl) == false orderby p.name select p);
            }
        }

        /// <summary>
        /// Clearing the selection lets the same row be picked again; it also raises ItemSelected
        /// with null, which OnItemSelected ignores.
        /// </summary>
        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            ProjectEntry selectedItem = args.SelectedItem as ProjectEntry;

            if (selectedItem == null)
            {
                return;
            }

            vm.IsLoading = true;
            vm.LoadingText = "Downloading project configuration";

            // Static hook set for this download; the text shows only the byte count received so
            // far.
            Http.DownloadProgress = (bytes, totalBytes) =>
            {
                vm.LoadingText = "Downloading project configuration: " + $"{bytes}";
            };

            // Every install gets a new UUID, then settings are saved before the page pops back; a
            // failed download is shown and the page stays.
            if (!await Storage.DownloadProject(Util.GenerateUuid(), selectedItem.configurationUrl))
            {
                vm.IsLoading = false;
                await DisplayAlert("Error", "Error downloading configuration", "Ok");
                return;
            }
            
            vm.LoadingText = "Saving settings";
            await Configuration.SaveSettings();

            await Navigation.PopAsync();
            vm.IsLoading = false;
        }

        /// <summary>
        /// Any saved project with the same configuration URL counts as installed, whatever its
        /// UUID.
        /// </summary>
        private bool IsProjectInstalled(string configurationUrl)
        {
            return (Configuration.settings.projects.Values.Where(p => p.configurationUrl == configurationUrl).Count() > 0);
        }
    }
}
