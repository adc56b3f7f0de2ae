/*
 * Main menu page. Each time it appears, it first runs the one-time startup (storage, camera
 * plugin, settings) if storage is not yet initialized, and then checks that a default project
 * exists. Without one, it opens a CustomProjectView to set up a project and removes this menu from
 * the navigation stack. With one, the title becomes the project's name and the view model
 * refreshes. Buttons and labels are bound to MainMenuViewModel commands and properties, and Util
 * wraps the content with a busy overlay.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using Plugin.Media;
using CaldaNo.ViewModels;
using CaldaNo.Models.Projects;
using CaldaNo.Helpers;

namespace CaldaNo.Views
{
	public class MainMenuView : ContentPage
	{

		private MainMenuViewModel vm = new MainMenuViewModel();

		public MainMenuView ()
		{
			On<iOS> ().SetUseSafeArea (true);

			Title = "MobileMapper";
			BindingContext = vm;

			var logoImage = new Image {
				Scale = 1.0,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			logoImage.SetBinding (Image.SourceProperty, "Logo");

			var recordCountLabel = new Label {
				HorizontalTextAlignment = TextAlignment.Center
			};

			recordCountLabel.SetBinding (Label.TextProperty, "RecordCount", stringFormat: "You have {0} pending record(s)");
			recordCountLabel.SetBinding (Label.IsVisibleProperty, "HavePendingRecords");

			var newRecordButton = new Button { Text = "New Record" };
			newRecordButton.SetBinding (Button.CommandProperty, "NewRecordClicked");

			var newRecordForButton = new Button { Text = "New Record For..." };
			newRecordForButton.SetBinding (Button.CommandProperty, "NewRecordForClicked");
			newRecordForButton.SetBinding (Button.IsVisibleProperty, "HaveMultipleProjects");

			var pastRecordButton = new Button { Text = "Submit A Past Record" };
			pastRecordButton.SetBinding (Button.CommandProperty, "PastRecordClicked");
			// Hidden in code and not bound to any visibility property, so it stays hidden whatever
			// the view model reports.
			pastRecordButton.IsVisible = false;

			var pendingRecordsButton = new Button { Text = "Pending Records" };
			pendingRecordsButton.SetBinding (Button.CommandProperty, "PendingRecordsClicked");

			var settingsButton = new Button { Text = "Settings" };
			settingsButton.SetBinding (Button.CommandProperty, "SettingsClicked");

			var versionLabel = new Label {
				HorizontalTextAlignment = TextAlignment.Center
			};
			versionLabel.SetBinding (Label.TextProperty, "Version", stringFormat: "v{0}");

			var mainLayout = new StackLayout {
				Padding = new Thickness (15, 15, 15, 15),
				Children = {
					logoImage,
					recordCountLabel,
					newRecordButton,
					newRecordForButton,
					pastRecordButton,
					pendingRecordsButton,
					settingsButton,
					versionLabel
				}
			};

			Content = Util.CreateLayoutWithLoadingIndicator (new ScrollView { Content = mainLayout });
		}

		protected override async void OnAppearing(){

			// The default-project check below reads Configuration.settings, so it has to run after
			// LoadSettings has completed here.
			if(!Storage.Initialized){

				vm.IsLoading = true;
				vm.LoadingText = "Initializing storage.";

				await Storage.Initialize ();

				vm.LoadingText = "Initializing camera.";

				await CrossMedia.Current.Initialize ();

				vm.LoadingText = "Loading settings.";

				await Configuration.LoadSettings ();

				vm.LoadingText = "Loading complete.";

				vm.IsLoading = false;
			}

			// A default project counts as present if either its .project file or a
			// service-prefixed .json file exists; for uuid abc, that means abc.project or
			// service-abc.json.
			var noDefaultProject = (String.IsNullOrEmpty (Configuration.settings.defaultProject))
				|| !(await Storage.Exists (Configuration.settings.defaultProject + ".project")
					|| await Storage.Exists ("service-" + Configuration.settings.defaultProject + ".json"));

			if (noDefaultProject) {
				await Navigation.PushAsync (new CustomProjectView (new ProjectEntry(), true));
				Navigation.RemovePage (this);
			} else {
				try{
					// The indexer throws when the default uuid is not a key in projects. The catch
					// then uses a fixed title, and UpdateView is skipped in that case.
					Title = Configuration.settings.projects [Configuration.settings.defaultProject].name;
					vm.UpdateView ();
				}catch (Exception e) {
					Title = "CaldaNo";
				}
			}

			// Clears the overlay on every path, including when startup was skipped.
			vm.IsLoading = false;
		}
	}
}
