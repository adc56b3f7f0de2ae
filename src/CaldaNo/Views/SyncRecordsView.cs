/*
 * Uploads every stored record, one at a time, as a multipart form post to its project's submission
 * URL, then shows a success or failure summary. The constructor builds the result screen, bound to
 * a SyncRecordsViewModel, and starts it in the loading state. OnAppearing runs the sync loop: it
 * updates vm.LoadingText with progress, sets vm.failure on errors, and deletes each record the
 * server accepts. The back button is blocked while loading, so the user leaves only through the
 * Main Menu button, which pops to the root page.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

using Newtonsoft.Json;
using PCLStorage;

using System.Net.Http;
using System.Net.Http.Headers;

using CaldaNo.Models.Projects;
using CaldaNo.Models.Messages;
using CaldaNo.ViewModels;

using CaldaNo.Helpers;

using FileAccess = PCLStorage.FileAccess;

namespace CaldaNo.Views
{
	public class SyncRecordsView : ContentPage
	{
		/// <summary>
		/// Shared by the bindings and the sync loop; its success and failure flags decide which
		/// image and label are visible.
		/// </summary>
		private SyncRecordsViewModel vm;

		public SyncRecordsView()
		{
			vm = new SyncRecordsViewModel();

			On<iOS>().SetUseSafeArea(true);
			Title = "Sync Records";
			BindingContext = vm;
			// Loading is set before OnAppearing runs, so the back-button guard is active from the
			// start.
			vm.IsLoading = true;

			NavigationPage.SetHasBackButton(this, false);

			Image success = new Image
			{
				Source = "Success.png"
			};
			success.SetBinding(Image.IsVisibleProperty, "success");

			Label successLabel = new Label
			{
				Text = "Sync Complete!",
				FontAttributes = FontAttributes.Bold,

				HorizontalTextAlignment = TextAlignment.Center
			};
			successLabel.SetBinding(Image.IsVisibleProperty, "success");

			Image failure = new Image
			{
				Source = "Warning.png"
			};
			failure.SetBinding(Image.IsVisibleProperty, "failure");

			Label failureLabel = new Label
			{
				Text = "One or more records failed to sync.",
				FontAttributes = FontAttributes.Bold,

				HorizontalTextAlignment = TextAlignment.Center
			};
			failureLabel.SetBinding(Image.IsVisibleProperty, "failure");

			Button backButton = new Button
			{
				Text = "Main Menu"
			};
			backButton.Clicked += OnMainMenuClicked;

			StackLayout sl = new StackLayout
			{
				Padding = new Thickness(15, 15, 15, 15),

				Children =
				{
					success,
					successLabel,
					failure,
					failureLabel,
					backButton,
				}
			};

			this.Content = Util.CreateLayoutWithLoadingIndicator(new ScrollView
			{
				Content = sl
			});
		}

		protected async override void OnAppearing()
		{
			try
			{
				List<IFile> records = await Storage.ListRecords();

				for (int i = 0; i < records.Count; i++)
				{
					// Voucher streams opened for this record are collected here so the finally
					// block can dispose them whether the upload succeeds or throws.
					List<Stream> streams = new List<Stream>();

					// For example, the third of five records shows "Syncing Records\n3 of 5".
					vm.LoadingText = "Syncing Records\n" + (i+1) + " of " + records.Count;
					try
					{
						// The shared upload callback is replaced for each record. A progress of
						// 512 of 2048 bytes gives (int)(0.25 * 100) = 25%.
						Http.UploadProgress = (long bytes, long? totalBytes) =>
						{
							int progress = (int)(bytes / (double)totalBytes * 100);
							vm.LoadingText = "Syncing Records\n" + (i+1) + " of " + records.Count + "\n" + progress + "%";
						};

						Models.Record record = await Storage.LoadRecord(records[i]);
						Project project = await Storage.LoadProject(record.project);

						var content = new MultipartFormDataContent();

						// Credentials are looked up by the project's uuid; an error here is
						// handled by the per-record catch like any other failed upload.
						content.Add(new StringContent(Configuration.settings.projects[project.uuid].username), "username");
						content.Add(new StringContent(Configuration.settings.projects[project.uuid].apikey), "apikey");
						
						content.Add(new StringContent(record.uuid), "uuid");
						content.Add(new StringContent(record.time), "time");
						content.Add(new StringContent(record.latitude.ToString()), "latitude");
						content.Add(new StringContent(record.longitude.ToString()), "longitude");
						content.Add(new StringContent(record.altitude.ToString()), "altitude");
						content.Add(new StringContent(record.accuracy.ToString()), "accuracy");

						// Boundary fields are sent only for projects that define boundaries; each
						// index in record.boundary is mapped to that boundary's realId and posted
						// as boundary0, boundary1, and so on.
						if (project.boundary != null && project.boundary.Count > 0)
						{
							content.Add(new StringContent(record.boundaryId.ToString()), "boundary_id");

							for (int j = 0; j < record.boundary.Count; j++)
							{
								content.Add(new StringContent(project.boundary[record.boundary[j]].realId.ToString()), "boundary" + j);
							}
						}

						// A value of zero means no group or taxon was chosen, so the field is left
						// out.
						if (record.groupId != 0)
							content.Add(new StringContent(record.groupId.ToString()),"group_id");
						if (record.taxonId != 0)
							content.Add(new StringContent(record.taxonId.ToString()),"taxon_id");

						if (record.taxon != null)
							content.Add(new StringContent(record.taxon),"taxon");
						if (record.common != null)
							content.Add(new StringContent(record.common), "common");

						// Custom project fields are posted under their own keys, and null values
						// are skipped.
						foreach (var field in project.fields) {
							if (record [field.Key] != null)
								content.Add(new StringContent(record [field.Key]), field.Key);
						}

						// Single-voucher projects send only the first voucher, under "voucher";
						// otherwise every voucher is numbered voucher0, voucher1, and so on.
						if (!project.multipleVouchers)
						{
							if (record.vouchers.Count > 0)
							{
								Models.Voucher voucher = record.vouchers[0];
								Stream voucherData = await Storage.OpenFile (voucher.path, FileAccess.Read);

								// A voucher that cannot be opened aborts this record through the
								// catch below.
								if (voucherData == null)
									throw new Exception ("There was an error opening the voucher file.");
									
								content.Add (new StreamContent(voucherData), "voucher", Path.GetFileName (voucher.path));
								streams.Add(voucherData);
							}
						}
						else
						{
							int v = 0;

							foreach (var voucher in record.vouchers)
							{
								Stream voucherData = await Storage.OpenFile (voucher.path, FileAccess.Read);

								if (voucherData == null)
									throw new Exception ("There was an error opening the voucher file.");
	
								content.Add (new StreamContent(voucherData), "voucher" + v++, Path.GetFileName (voucher.path));
								streams.Add (voucherData);
							}
						}


						SubmissionResponse response = await Http.FetchJson<SubmissionResponse>(project.submissionUrl, content);

						if (response == null)
							throw new Exception("Response was null.");

						// A non-zero error code from the server counts as a failure, and its
						// message is shown in the alert.
						if (response.error != 0)
						{
							vm.failure = true;

							throw new Exception(response.message);
						}

						// The local record is removed only after the server accepts it, using the
						// uuid the server returns.
						await Storage.DeleteRecord(response.uuid);
					}
					catch (Exception e)
					{
						vm.failure = true;

						// Answering "No" stops the loop and leaves the remaining records unsent.
						bool cont = await DisplayAlert("Error", e.Message + "\n\nDo you want to continue syncing records?", "Yes", "No");

						if (!cont)
							break;

					}
					finally
					{
						foreach (Stream s in streams)
						{
							if (s != null)
								s.Dispose();
						}
					}
				}

				// Orphaned vouchers are cleaned only when vm.success is set.
				if (vm.success)
					await Storage.CleanOrphanedVouchers();

				vm.LoadingText = "Sync Complete.";
				vm.IsLoading = false;
			}
			catch (Exception)
			{
				vm.failure = true;
				vm.IsLoading = false;
			}
		}

		protected async void OnMainMenuClicked(object sender, EventArgs args)
		{
			await Navigation.PopToRootAsync();
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true swallows the hardware back press while a sync is running.
			if (vm.IsLoading)
				return true;

			return base.OnBackButtonPressed();
		}
	}
}
