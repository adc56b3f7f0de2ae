/*
 * Modal page that records an audio voucher for the record held by a VoucherViewModel. The
 * record/stop and play/stop button pairs bind their visibility to the view model's recording and
 * playing flags, so only one button of each pair shows. Their enabled state keeps recording and
 * playback from running together. Both exit handlers stop recording and playback first and treat
 * temp.m4a in Storage as the recording. Continue renames the file and adds it as a voucher, while
 * Cancel deletes it; either way the modal is popped even when a step throws.
 */
using System;
using Xamarin.Forms;
using CaldaNo.Helpers;
using CaldaNo.ViewModels;
using CaldaNo.Models;
using PCLStorage;

namespace CaldaNo.Views
{
	public class RecordAudioView : ContentPage
	{
		VoucherViewModel vm;

		public RecordAudioView(VoucherViewModel vm)
		{
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

			this.vm = vm;

			// Set before binding so the status label starts with this text until the commands
			// change it.
			vm.status = "Not recording.";

			this.BindingContext = vm;

			var recordButton = new Button
			{
				Image = "Record.png",
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			recordButton.SetBinding(Button.CommandProperty, "StartRecording");
			recordButton.SetBinding(IsVisibleProperty, "isNotRecording");
			// Recording cannot start while playback runs, and playButton applies the same rule the
			// other way round.
			recordButton.SetBinding(IsEnabledProperty, "isNotPlaying");

			var stopRecordButton = new Button
			{
				Image = "Stop.png",
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			stopRecordButton.SetBinding(Button.CommandProperty, "StopRecording");
			stopRecordButton.SetBinding(IsVisibleProperty, "isRecording");

			var playButton = new Button
			{
				Image = "Play.png",
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			playButton.SetBinding(Button.CommandProperty, "StartPlaying");
			playButton.SetBinding(IsVisibleProperty, "isNotPlaying");
			playButton.SetBinding(IsEnabledProperty, "isNotRecording");

			var stopPlayButton = new Button
			{
				Image = "Stop.png",
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			stopPlayButton.SetBinding(Button.CommandProperty, "StopPlaying");
			stopPlayButton.SetBinding(IsVisibleProperty, "isPlaying");

			var statusLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center
			};

			statusLabel.SetBinding(Label.TextProperty, "status");

			var continueButton = new Button
			{
				Text = "Save and Continue"
			};

			// Saving is blocked while recording so the file is not taken before StopRecording has
			// run.
			continueButton.SetBinding(IsEnabledProperty, "isNotRecording");
			continueButton.Clicked += OnContinueClicked;

			var cancelButton = new Button
			{
				Text = "Cancel"
			};

			cancelButton.Clicked += OnCancelClicked;

			var layout = new StackLayout
			{
				Padding = new Thickness(15, 15, 15, 15),
				Children = {
					new StackLayout {
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Spacing = 15,
						Children = {
							recordButton,
							stopRecordButton,
							playButton,
							stopPlayButton
						}
					},
					new StackLayout {
						Padding = new Thickness(0, 5, 0, 5),
						Children = {
							statusLabel
						}
					},
					continueButton,
					cancelButton
				}
			};

			var scroll = new ScrollView
			{
				Content = layout
			};

			Content = Util.CreateLayoutWithLoadingIndicator(scroll);
		}

		protected async void OnContinueClicked(object sender, EventArgs args)
		{
			try
			{
				vm.StopRecording.Execute(null);

				vm.StopPlaying.Execute(null);

				// For record uuid "R" this gives "R-<new uuid>.m4a", a new name per save so
				// several audio vouchers of one record get different files.
				var filename = vm.record.uuid + "-" + Util.GenerateUuid() + ".m4a";

				var m4a = await Storage.folder.GetFileAsync("temp.m4a");

				try {
					// A failed rename is swallowed, so the voucher is still added using whatever
					// path m4a reports afterwards.
					await m4a.RenameAsync(filename, NameCollisionOption.FailIfExists);
				}
				catch(Exception)
				{
				}

				await vm.AddVoucher(m4a.Path, Voucher.Type.Audio);
			}
			catch(Exception)
			{
			}

			// Reached even when an earlier step threw, for example when temp.m4a does not exist.
			await Navigation.PopModalAsync();
		}

		protected async void OnCancelClicked(object sender, EventArgs args)
		{
			try
			{
				vm.StopRecording.Execute(null);

				vm.StopPlaying.Execute(null);

				// Discards the unsaved recording so the next visit to this page does not pick it
				// up.
				await Storage.Delete("temp.m4a");
			}
			catch(Exception)
			{
			}

			await Navigation.PopModalAsync();
		}
	}
}
