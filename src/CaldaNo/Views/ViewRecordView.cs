/*
 * Read-only page for one saved record, built entirely in code in the constructor. It shows the
 * taxon, coordinates, accuracy, boundaries and custom field values as labels. Photo vouchers
 * appear as images, and audio vouchers get play and stop buttons wired to an AudioViewModel. Edit
 * and delete buttons at the bottom lead to the voucher or taxon step, or remove the record after
 * confirmation and return to the previous page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using CaldaNo.Models.Projects;
using CaldaNo.Models;
using CaldaNo.ViewModels;

namespace CaldaNo.Views
{
    public class ViewRecordView : ContentPage
    {
        Project project;
        Record record;
        AudioViewModel vm;

        public ViewRecordView(Project project, Record record)
        {
            // The page's binding context; every audio voucher's buttons share its playback
            // commands.
            vm = new AudioViewModel();
            On<iOS>().SetUseSafeArea(true);

            this.project = project;
            this.record = record;

            Title = "View Record";
            BindingContext = vm;

            var content = new StackLayout
            {
                Padding = new Thickness(15, 15, 15, 15)
            };

            // A taxonId of 0 or less means the record has no taxon, so both the name label and the
            // italic taxon label are skipped.
            if (record.taxonId > 0)
            {
                content.Children.Add(new Label { Text = project.taxon[record.taxonId].name });
                content.Children.Add(new Label { Text = project.taxon[record.taxonId].taxon, FontAttributes = FontAttributes.Italic });
            }

            var latitudeString = new FormattedString();
            latitudeString.Spans.Add(new Span { Text = "Latitude: ", FontAttributes = FontAttributes.Bold });
            latitudeString.Spans.Add(new Span { Text = record.latitude.ToString() });
            content.Children.Add(new Label { FormattedText = latitudeString });

            var longitudeString = new FormattedString();
            longitudeString.Spans.Add(new Span { Text = "Longitude: ", FontAttributes = FontAttributes.Bold });
            longitudeString.Spans.Add(new Span { Text = record.longitude.ToString() });
            content.Children.Add(new Label { FormattedText = longitudeString });

            var accuracyString = new FormattedString();
            accuracyString.Spans.Add(new Span { Text = "Accuracy: ", FontAttributes = FontAttributes.Bold });
            // The accuracy is suffixed with "m", so 5 becomes "Accuracy: 5m".
            accuracyString.Spans.Add(new Span { Text = record.accuracy.ToString() + "m" });
            content.Children.Add(new Label { FormattedText = accuracyString });

            // Boundary labels appear only when the project defines boundaries; each index in
            // record.boundary is looked up for its type and name.
            if (project.boundary != null && project.boundary.Count > 0)
            {
                foreach (var bindex in record.boundary)
                {
                    var boundaryString = new FormattedString();
                    boundaryString.Spans.Add(new Span { Text = project.boundary[bindex].type + ": ", FontAttributes = FontAttributes.Bold });
                    boundaryString.Spans.Add(new Span { Text = project.boundary[bindex].name });
                    content.Children.Add(new Label { FormattedText = boundaryString });
                }
            }

            // Every project field gets a row, labelled with the field's label and filled from the
            // record's indexer using the field key.
            foreach (var field in project.fields)
            {
                var fieldString = new FormattedString();
                fieldString.Spans.Add(new Span { Text = field.Value.label + ": ", FontAttributes = FontAttributes.Bold });
                fieldString.Spans.Add(new Span { Text = record[field.Key] });
                content.Children.Add(new Label { FormattedText = fieldString });
            }

            foreach (var voucher in record.vouchers)
            {
                // Every voucher whose type is not Photo is shown as audio controls.
                if (voucher.type == Voucher.Type.Photo)
                {
                    content.Children.Add(new Image { Source = voucher.thumbnail });
                }
                else
                {
                    var playButton = new Button
                    {
                        Image = "Play.png",
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    playButton.Command = vm.StartPlaying;
                    // Binding "." with the voucher as binding context passes the voucher itself as
                    // the command parameter, so StartPlaying and StopPlaying know which file to
                    // use and which flag to set.
                    playButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                    // These enabled bindings resolve against the voucher, not vm, because the
                    // button's binding context is the voucher.
                    playButton.SetBinding(Button.IsEnabledProperty, new Binding("isNotPlaying"));
                    playButton.BindingContext = voucher;

                    var stopPlayButton = new Button
                    {
                        Image = "Stop.png",
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    stopPlayButton.Command = vm.StopPlaying;
                    stopPlayButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                    stopPlayButton.SetBinding(Button.IsEnabledProperty, new Binding("isPlaying"));
                    stopPlayButton.BindingContext = voucher;
                    
                    content.Children.Add(new StackLayout
                    {
                        Children = {
                            playButton,
                            stopPlayButton
                        },
                        Padding = new Thickness(15, 15, 15, 15),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
                }
            }

            var editButton = new Button
            {
                Text = "Edit Record"
            };

            editButton.Clicked += OnEditRecordClicked;
            content.Children.Add(editButton);

            var deleteButton = new Button
            {
                Text = "Delete Record"
            };

            deleteButton.Clicked += OnDeleteRecordClicked;
            content.Children.Add(deleteButton);

            // Wrapped in a scroll view because the number of rows grows with fields, boundaries
            // and vouchers.
            Content = new ScrollView
            {
                Content = content
            };
        }
        
        protected async void OnEditRecordClicked(Object sender, EventArgs args)
        {
            // Projects without taxon groups skip choosing a taxon and go straight to the voucher
            // step.
            if(project.group == null || project.group.Count == 0)
            {
                await Navigation.PushAsync(new VoucherView(project, record));
            }
            else
            {
                await Navigation.PushAsync(new TaxonView(project, record));
            }
        }

        protected async void OnDeleteRecordClicked(Object sender, EventArgs args)
        {
            if (await DisplayAlert("Confirm", "Are you sure you want to deleted this record?", "Ok", "Cancel"))
            {
                // The record is removed by its uuid before the page pops; cancelling the dialog
                // leaves everything untouched.
                await Helpers.Storage.DeleteRecord(record.uuid);
                await Navigation.PopAsync();
            }
        }
    }
}
