/*
 * Lists the locally stored records, reloading them each time the page appears. Only records whose
 * project is still in the settings are kept, ordered by time. Selecting a record opens a
 * ViewRecordView. If the record belongs to a project other than the app's current one, that
 * project is first loaded from storage and cached on App. The list footer holds a Sync Records
 * button, shown while there are records, and a label for when there are none.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using CaldaNo.ViewModels;
using CaldaNo.Models;
using CaldaNo.Helpers;

namespace CaldaNo.Views
{
	public class PendingRecordsView : ContentPage
	{
		public PendingRecordsView ()
		{
			On<iOS> ().SetUseSafeArea (true);

			Title = "Pending Records";
			BindingContext = new PendingRecordsViewModel();

			var syncRecordsButton = new Button{ Text = "Sync Records" };
			syncRecordsButton.SetBinding (Button.IsVisibleProperty, "HaveRecords");
			syncRecordsButton.Clicked += OnSyncRecordsClicked;

			var notHaveRecordsLabel = new Label {
				Text = "You have no pending records.",
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center
			};
			notHaveRecordsLabel.SetBinding (Label.IsVisibleProperty, "HaveNoRecords");

			var recordsListView = new ListView {
				ItemTemplate = new DataTemplate (() => {
					var commonLabel = new Label{ FontAttributes = FontAttributes.Bold };
					commonLabel.SetBinding (Label.TextProperty, "common");

					var taxonLabel = new Label{ FontAttributes = FontAttributes.Italic };
					taxonLabel.SetBinding (Label.TextProperty, "taxon");

					var timeAndProject = new Label{ };
					timeAndProject.SetBinding (Label.TextProperty, "timeAndProject");

					return new ViewCell {
						View = new StackLayout {
							Padding = new Thickness (15, 5, 15, 5), 
							Spacing = 1,
							Children = {
								commonLabel,
								taxonLabel,
								timeAndProject
							}
						}
					};
				}),
				HasUnevenRows = true,
				Footer = new StackLayout {
					Padding = new Thickness (15, 15, 15, 15),
					Children = {
						syncRecordsButton,
						notHaveRecordsLabel
					}
				}
			};

			recordsListView.SetBinding (ListView.ItemsSourceProperty, "Records");
			// Clearing the selection after a tap lets the same row raise ItemSelected again next
			// time; the null selection this produces is ignored below.
			recordsListView.ItemTapped += (sender, args) => {
				(sender as ListView).SelectedItem = null;
			};

			recordsListView.ItemSelected += async (sender, args) => {
				var record = args.SelectedItem as Record;

				// Null arrives here when the tap handler clears the selection.
				if(record == null){
					return;
				}

				var app = Application.Current as App;
				
				// The project is reloaded only when the record's project differs from the cached
				// uuid, so viewing several records from one project reuses the loaded project.
				if(app.currentProjectUuid != record.project){
					((LoadingViewModel)BindingContext).IsLoading = true;
					((LoadingViewModel)BindingContext).LoadingText = "Loading...";

					app.currentProject = await Storage.LoadProject (record.project);
					app.currentProjectUuid = record.project;
				}

				await Navigation.PushAsync (new ViewRecordView(app.currentProject, record));
			};

			Content = Util.CreateLayoutWithLoadingIndicator (recordsListView);
		}

		protected override async void OnAppearing(){
			var vm = BindingContext as PendingRecordsViewModel;
			vm.IsLoading = true;
			vm.LoadingText = "Loading records";

			try{
				var records = await Storage.LoadRecords ();

				// Records whose project is missing from the settings are dropped, and the rest are
				// sorted in ascending order of time.
				vm.Records = new System.Collections.ObjectModel.ObservableCollection<Record> (
					records.Where(r => Configuration.settings.projects.ContainsKey(r.project)).OrderBy (r => r.time)
				);

			}catch(Exception e){
				// On failure, the previous Records collection stays in place and only the alert is
				// shown.
				await DisplayAlert ("Error", e.Message, "Ok");
			}

			vm.IsLoading = false;
		}

		protected async void OnSyncRecordsClicked(object sender, EventArgs args){
			await Navigation.PushAsync (new SyncRecordsView ());
		}
	}
}
