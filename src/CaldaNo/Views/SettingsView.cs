/*
 * Lists the configured projects by name. Footer buttons for updating the login and adding a
 * project are bound to SettingsViewModel commands. Each time the page appears, Projects is
 * replaced by a new collection built from Configuration.settings.projects and sorted by name.
 * Selecting a row pushes a CustomProjectView for that entry, while tapping clears the selection so
 * the same row can be opened again.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using CaldaNo.Helpers;
using CaldaNo.ViewModels;
using CaldaNo.Models.Projects;

namespace CaldaNo.Views
{
	public class SettingsView : ContentPage
	{
		SettingsViewModel vm = new SettingsViewModel();

		public SettingsView()
		{
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

			BindingContext = vm;

			Title = "Settings";

			var updateButton = new Button
			{
				Text = "Update Login"
			};

			updateButton.SetBinding(Button.CommandProperty, "UpdateLoginClicked");

			var addButton = new Button
			{
				Text = "Add New Project"
			};

			addButton.SetBinding(Button.CommandProperty, "AddProjectClicked");

			var projectsView = new ListView
			{
				Footer = new StackLayout
				{
					Padding = new Thickness(15, 15, 15, 15),
					Children = {
						updateButton, addButton
					}
				},
				HasUnevenRows = true,

				ItemTemplate = new DataTemplate(() =>
				{
					var label = new Label();

					// Binds to the entry's lowercase name property, the same one used to sort the
					// list.
					label.SetBinding(Label.TextProperty, "name");

					var cell = new ViewCell();

					cell.View = new StackLayout
					{
						Padding = new Thickness(15, 15, 15, 15),
						Spacing = 1,
						Children = {
							label
						}
					};

					return cell;
				})
			};

			projectsView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Projects");
			projectsView.ItemTapped += OnItemTapped;
			projectsView.ItemSelected += OnItemSelected;

			Content = Util.CreateLayoutWithLoadingIndicator(projectsView);
		}

		void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null; // de-select the row
		}

		private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var proj = args.SelectedItem as ProjectEntry;

			// Clearing the selection in OnItemTapped raises this event again with null, and that
			// call returns here without navigating.
			if (proj == null)
			{
				return;
			}

			// The returned task is not awaited.
			Navigation.PushAsync(new CustomProjectView(proj, false));

		}

		protected override async void OnAppearing() 
		{
			// Rebuilt on every appearance so projects added or changed on pushed pages show up
			// when returning here.
			vm.Projects = new ObservableCollection<ProjectEntry>(Configuration.settings.projects.Values.OrderBy(v => v.name));
		}


	}
}
