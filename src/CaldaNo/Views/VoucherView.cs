/*
 * Page where vouchers are attached to a record, built in code around a VoucherViewModel. A header
 * offers camera, gallery and audio-recording buttons depending on device support and project
 * settings, each visible only while the view model allows more vouchers. Below,
 * VoucherDataTemplateSelector renders each voucher with a photo or audio template, and each row
 * has a remove action. Capturing or picking a photo shows the loading state while the file is
 * handed to the view model. Continue moves on to field entry or review once enough vouchers exist.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using CaldaNo.ViewModels;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace CaldaNo.Views
{
    public class VoucherView : ContentPage
    {
        Project project { get; set; }
        Record record { get; set; }
        VoucherViewModel vm { get; set; }

        /// <summary>
        /// Both templates are built in the constructor and handed to the template selector; their
        /// lambdas capture vm and this page's delete handler.
        /// </summary>
        DataTemplate photoDataTemplate;
        DataTemplate audioDataTemplate;

        public VoucherView(Project project, Record record)
        {
            On<iOS>().SetUseSafeArea(true);

            this.project = project;
            this.record = record;

            vm = new VoucherViewModel(project, record);
            BindingContext = vm;
            Title = "Voucher";

            var content = new StackLayout
            {
                Padding = new Thickness(15, 15, 15, 0)
            };

            // The camera button needs both a present camera and capture support.
            if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
            {
                var takePhotoButton = new Button
                {
                    Text = "Take Picture",
                };
                takePhotoButton.SetBinding(Button.IsVisibleProperty, new Binding("canAddVoucher"));
                takePhotoButton.Clicked += OnTakePhotoClicked;
                content.Children.Add(takePhotoButton);
            }

            // Choosing from the gallery is offered whenever the platform supports it, whether or
            // not a camera exists.
            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                var pickPhotoButton = new Button
                {
                    Text = "Choose Image",
                };
                pickPhotoButton.SetBinding(Button.IsVisibleProperty, new Binding("canAddVoucher"));
                pickPhotoButton.Clicked += OnPickPhotoClicked;
                content.Children.Add(pickPhotoButton);
            }


            // Audio needs both a project that allows it and a device that can record.
            if(project.allowAudio && vm.canRecord)
            {
                var audioButton = new Button
                {
                    Text = "Record Audio",
                };

                audioButton.SetBinding(Button.IsVisibleProperty, new Binding("canAddVoucher"));

                audioButton.Clicked += OnRecordAudioClicked;
                content.Children.Add(audioButton);
            }

            var continueButton = new Button
            {
                Text = "Continue"
            };

            continueButton.Clicked += OnContinueClicked;
            // Continue stays disabled until the view model reports enough vouchers.
            continueButton.SetBinding(Button.IsEnabledProperty, new Binding("haveEnoughVouchers"));

            photoDataTemplate = new DataTemplate(() =>
            {
                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                image.SetBinding(Image.SourceProperty, "thumbnail");

                var deleteButton = new Button
                {
                    Text = "Remove this voucher",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Passes the row's voucher through CommandParameter; no Command is set, so
                // OnDeleteClicked reads the parameter from the sender.
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                deleteButton.Clicked += OnDeleteClicked;

                var viewCell = new ViewCell();
                viewCell.View = new StackLayout
                {
                    Children = { image, deleteButton },
                    Padding = new Thickness(15, 15, 15, 15)
                };

                return viewCell;
            });

            audioDataTemplate = new DataTemplate(() =>
            {
                var playButton = new Button
                {
                    Image = "Play.png",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The commands come from vm, while the "." parameter and the enabled bindings
                // resolve against the list item the cell is bound to.
                playButton.Command = vm.StartPlaying;
                playButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                playButton.SetBinding(Button.IsEnabledProperty, new Binding("isNotPlaying"));
                
                var stopPlayButton = new Button
                {
                    Image = "Stop.png",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                stopPlayButton.Command = vm.StopPlaying;
                stopPlayButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                stopPlayButton.SetBinding(Button.IsEnabledProperty, new Binding("isPlaying"));
                
                var deleteButton = new Button
                {
                    Text = "Remove this voucher",
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                deleteButton.Clicked += OnDeleteClicked;

                var viewCell = new ViewCell();
                viewCell.View = new StackLayout
                {
                    Children = { 
                        new StackLayout {
                            Children = {
                                playButton,
                                stopPlayButton
                            }, 
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        }, deleteButton },
                    Padding = new Thickness(15, 15, 15, 15)
                };

                // Audio rows also offer Delete as a context action, using the same handler as the
                // button.
                var menuItem = new MenuItem
                {
                    Text = "Delete"
                };
                menuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                
                menuItem.Clicked += OnDeleteClicked;

                viewCell.ContextActions.Add(menuItem);

                return viewCell;

            });

            // The header holds the add buttons and the footer holds Continue, so both scroll with
            // the voucher list.
            var listView = new ListView
            {
                HasUnevenRows = true,
                ItemsSource = vm.vouchers,
                ItemTemplate = new VoucherDataTemplateSelector
                {
                    photoTemplate = photoDataTemplate,
                    audioTemplate = audioDataTemplate
                },
                Header = content,
                Footer = new StackLayout
                {
                    Children =
                    {
                        continueButton
                    },
                    Padding = new Thickness(15, 15, 15, 15)
                }
            };

            // The list is wrapped by Util.CreateLayoutWithLoadingIndicator; the handlers below set
            // vm.LoadingText and vm.IsLoading.
            Content = Util.CreateLayoutWithLoadingIndicator(listView);
        }

        protected async void OnTakePhotoClicked(Object sender, EventArgs args)
        {
            // The text is set before the flag so the loading state appears with the right message.
            vm.LoadingText = "Processing...";
            vm.IsLoading = true;

            try
            {
                // SaveToAlbum also keeps a copy in the device's photo album; the returned file's
                // Path becomes the voucher.
                var photo = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    SaveToAlbum = true
                });

                // A null result means the user cancelled, so nothing is added.
                if (photo != null)
                {
                    await vm.AddVoucher(photo.Path, Voucher.Type.Photo);
                }
            }
            catch (Exception e)
            {
                // Any failure from the camera or from adding the voucher is shown as an alert
                // instead of escaping the async void handler.
                await DisplayAlert("Error", e.Message, "Ok");
            }

            // The loading overlay is cleared whether the capture succeeds or fails.
            vm.IsLoading = false;
        }

        protected async void OnPickPhotoClicked(Object sender, EventArgs args)
        {
            vm.LoadingText = "Processing...";
            vm.IsLoading = true;

            try
            {
                // Same flow as taking a photo, but the image comes from the gallery and no album
                // copy is made.
                var image = await CrossMedia.Current.PickPhotoAsync();

                if (image != null)
                {
                    await vm.AddVoucher(image.Path, Voucher.Type.Photo);
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Error", e.Message, "Ok");
            }

            vm.IsLoading = false;
        }

        protected async void OnRecordAudioClicked(Object sender, EventArgs args)
        {
            // Opens the recorder modally and hands it this page's view model.
            await Navigation.PushModalAsync(new RecordAudioView(vm));
        }


        public async void OnDeleteClicked(Object sender, EventArgs args)
        {
            try
            {
                if (await DisplayAlert("Delete?", "Are you sure you want to remove this voucher?", "Yes", "No"))
                {

                    // The sender is either the row's Button or its context MenuItem; whichever it
                    // is supplies the voucher bound to that row.
                    var voucher = ((sender as Button)?.CommandParameter ?? (sender as MenuItem)?.CommandParameter) as Voucher;

                    // Removal happens only after the user confirms; failures are reported as an
                    // alert.
                    await vm.RemoveVoucher(voucher);
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Error", e.Message, "Ok");
            }
        }

        protected async void OnContinueClicked(Object sender, EventArgs args)
        {
            // Projects with custom fields go to field entry next; otherwise the record goes
            // straight to the review page.
            if (project.fields.Count > 0)
            {
                await Navigation.PushAsync(new FieldsView(project, record));
            }
            else
            {
                await Navigation.PushAsync(new ReviewRecordView(project, record));
            }
        }
    }
}
