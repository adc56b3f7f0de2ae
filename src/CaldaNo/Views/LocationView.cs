/*
 * Shows a read-only location form for one record of a project, with the layout built in code and
 * bound to a LocationViewModel created from that project and record. Four disabled entries display
 * values from the view model. The Continue button runs the view model's ContinueClicked command
 * and is enabled only while accurateEnough is true. Listening starts each time the page appears
 * and stops when it disappears, and StopListening is called once more when the page object is
 * finalized.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using CaldaNo.ViewModels;
using CaldaNo.Models;
using CaldaNo.Models.Projects;

namespace CaldaNo.Views
{
	public class LocationView : ContentPage {

		/// <summary>
		/// Created once in the constructor and used both as the BindingContext and as the target of
		/// the listening calls in the lifecycle methods below.
		/// </summary>
		private LocationViewModel lvm;

		public LocationView(Project project, Record record) {
			On<iOS>().SetUseSafeArea(true);

			lvm = new LocationViewModel(project, record);

			BindingContext = lvm;

			Title = "Location";

			var latitudeLabel = new Label { Text = "Latitude" };
			var longitudeLabel = new Label { Text = "Longiitude" };
			var altitudeLabel = new Label { Text = "Altitude" };
			var accuracyLabel = new Label { Text = "Accuracy" };

			// Disabled so the user cannot edit these values; they are filled only through the
			// bindings set below.
			var latitudeEntry = new Entry { IsEnabled = false };
			var longitudeEntry = new Entry { IsEnabled = false };
			var altitudeEntry = new Entry { IsEnabled = false };
			var accuracyEntry = new Entry { IsEnabled = false };

			latitudeEntry.SetBinding(Entry.TextProperty, "latitude");
			longitudeEntry.SetBinding(Entry.TextProperty, "longitude");
			// The format adds a metre suffix, so a bound altitude of 12.5 shows as 12.5m.
			altitudeEntry.SetBinding(Entry.TextProperty, "altitude", stringFormat: "{0}m");
			accuracyEntry.SetBinding(Entry.TextProperty, "accuracy", stringFormat: "{0}m");

			var continueButton = new Button { Text = "Continue" };
			continueButton.SetBinding(Button.CommandProperty, "ContinueClicked");
			// The button's enabled state follows accurateEnough, so Continue cannot be pressed
			// until the view model reports true.
			continueButton.SetBinding(Button.IsEnabledProperty, "accurateEnough");

			var mainLayout = new StackLayout {
				Padding = new Thickness (15, 15, 15, 15),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = {
					new StackLayout {
						Spacing = 15,
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Children = {
							new StackLayout {
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Children = {
									latitudeLabel,
									latitudeEntry
								}
							},
							new StackLayout {
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Children = {
									longitudeLabel,
									longitudeEntry
								}
							}
						}
					},
					new StackLayout {
						Spacing = 15,
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Children = {
							new StackLayout {
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Children = {
									altitudeLabel,
									altitudeEntry
								}
							},
							new StackLayout {
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Children = {
									accuracyLabel,
									accuracyEntry
								}
							}
						}
					},
					continueButton
				}
			};

			Content = new ScrollView { Content = mainLayout };
		}

		/// <summary>
		/// Calls StopListening without awaiting it, in case the page is collected without a
		/// disappearing event having stopped it.
		/// </summary>
		~LocationView(){
			lvm.StopListening ();
		}

		protected override async void OnAppearing(){
			base.OnAppearing ();
			await lvm.StartListening ();
		}

		protected override async void OnDisappearing(){
			base.OnDisappearing ();
			await lvm.StopListening ();
		}

	}

}
