/*
 * Shows a read-only summary of a record before it is saved. The summary lists the taxon,
 * coordinates, accuracy, boundaries, custom field values and vouchers. Everything is built once in
 * the constructor from the project and record passed in, with photos shown as thumbnails and other
 * vouchers given play and stop buttons. An AudioViewModel is the page's binding context for the
 * loading indicator and supplies the shared play and stop commands. Saving writes the record
 * through Storage, adds an identified taxon to the project's recent taxa, and then returns to the
 * navigation root.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using CaldaNo.Helpers;
using CaldaNo.ViewModels;
using CaldaNo.Models;
using CaldaNo.Models.Projects;

namespace CaldaNo.Views
{
	public class ReviewRecordView : ContentPage
	{
		Project project;
		Record record;
		/// <summary>
		/// One instance is shared by all audio vouchers on the page, and each voucher is passed to
		/// its commands as the parameter.
		/// </summary>
		AudioViewModel vm = new AudioViewModel();

		public ReviewRecordView(Project project, Record record)
		{
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

			this.project = project;
			this.record = record;

			Title = "Review";

			BindingContext = vm;

			var layout = new StackLayout
			{
				Padding = new Thickness(15, 15, 15, 15),
				Children = {
				}
			};

			// A taxonId of 0 or less counts as unidentified; otherwise it is used as the key into
			// project.taxon for the common and italic scientific names.
			if (record.taxonId > 0)
			{
				layout.Children.Add(new Label
				{
					Text = project.taxon[record.taxonId].name
				});

				layout.Children.Add(new Label
				{
					Text = project.taxon[record.taxonId].taxon,
					FontAttributes = FontAttributes.Italic
				});
			}
			else
			{
				layout.Children.Add(new Label
				{
					Text = "Unknown ID"
				});

			}

			var latitudeText = new FormattedString();

			latitudeText.Spans.Add(new Span { Text = "Latitude: ", FontAttributes = FontAttributes.Bold });
			latitudeText.Spans.Add(new Span { Text = record.latitude.ToString() });

			layout.Children.Add(new Label
			{
				FormattedText = latitudeText
			});

			var longitudeText = new FormattedString();

			longitudeText.Spans.Add(new Span { Text = "Longitude: ", FontAttributes = FontAttributes.Bold });
			longitudeText.Spans.Add(new Span { Text = record.longitude.ToString() });

			layout.Children.Add(new Label
			{
				FormattedText = longitudeText
			});

			var accuracyText = new FormattedString();

			accuracyText.Spans.Add(new Span { Text = "Accuracy: ", FontAttributes = FontAttributes.Bold });
			accuracyText.Spans.Add(new Span { Text = record.accuracy.ToString() + "m" });

			layout.Children.Add(new Label
			{
				FormattedText = accuracyText
			});

			// Without braces, this condition guards the whole foreach. Each int in record.boundary
			// is used as an index into project.boundary and shown as "type: name".
			if(project.boundary != null && project.boundary.Count > 0)
			foreach (int b in record.boundary)
			{
				var boundaryText = new FormattedString();

				boundaryText.Spans.Add(new Span { Text = project.boundary[b].type + ": ", FontAttributes = FontAttributes.Bold });
				boundaryText.Spans.Add(new Span { Text = project.boundary[b].name });

				layout.Children.Add(new Label
				{
					FormattedText = boundaryText
				});

			}

			foreach (KeyValuePair<String, CustomField> cf in project.fields)
			{
				var fieldText = new FormattedString();

				// Fields missing from the record come back null and are shown as an empty value,
				// so every project field gets a line such as "Label: ".
				var text = record[cf.Key];

				if (text == null)
				{
					text = "";
				}

				fieldText.Spans.Add(new Span { Text = cf.Value.label + ": ", FontAttributes = FontAttributes.Bold });
				fieldText.Spans.Add(new Span { Text = text  });

				layout.Children.Add(new Label
				{
					FormattedText = fieldText
				});

			}


			foreach (Voucher v in record.vouchers)
			{

				// Every voucher type other than Photo is treated as audio.
				if (v.type == Voucher.Type.Photo)
				{
					layout.Children.Add(new Image
					{
						Source = v.thumbnail
					});
				}
				else
				{

					var playButton = new Button
					{
						Image = "Play.png",
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Command = vm.StartPlaying
					};

					// With BindingContext set to the voucher, "." passes the voucher itself to
					// StartPlaying. The enabled state then comes from the voucher's isNotPlaying
					// and not from the page's view model.
					playButton.SetBinding(Button.CommandParameterProperty, ".");
					playButton.SetBinding(IsEnabledProperty, "isNotPlaying");
					playButton.BindingContext = v;

					var stopPlayButton = new Button
					{
						Image = "Stop.png",
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Command = vm.StopPlaying
					};

					// Same pattern as the play button, but enabled from the voucher's isPlaying
					// flag.
					stopPlayButton.SetBinding(Button.CommandParameterProperty, ".");
					stopPlayButton.SetBinding(IsEnabledProperty, "isPlaying");
					stopPlayButton.BindingContext = v;

					layout.Children.Add(new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Padding = new Thickness(15, 15, 15, 15),
						Children = {
							playButton,
							stopPlayButton
						}
					});

				}
			}


			var saveButton = new Button
			{
				Text = "Save Record"
			};

			saveButton.Clicked += OnSaveRecordClicked;

			layout.Children.Add(saveButton);	

			var scroll = new ScrollView
			{
				Content = layout
			};

			Content = Util.CreateLayoutWithLoadingIndicator(scroll);

		}

		protected async void OnSaveRecordClicked(object sender, EventArgs args)
		{

			// Shows the indicator added by CreateLayoutWithLoadingIndicator while the save runs.
			vm.IsLoading = true;
			vm.LoadingText = "Saving record";

			try
			{
				await Storage.SaveRecord(record);

				// Recent taxa are only updated for identified records and only after SaveRecord
				// returned without throwing.
				if (record.taxonId > 0)
				{
					await Configuration.AddToRecentTaxa(record.taxonId, project.uuid);
				}
			}
			catch (Exception e)
			{
				await DisplayAlert("Error", e.Message, "OK");
			}


			// Reached after success or after the error alert, so the page leaves to the root even
			// when saving failed.
			vm.IsLoading = false;

			await Navigation.PopToRootAsync();
		}

	}
}
