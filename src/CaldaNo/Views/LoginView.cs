/*
 * Signs a user in with a username and password against the server's /mobile/login endpoint and
 * stores the returned account details in the settings. It then makes sure a default project exists
 * in local storage, downloading its configuration if needed. A LoadingViewModel drives the busy
 * overlay text while this runs. The forced flag decides how the page behaves: when it is true,
 * Create an Account is shown and a successful login replaces this page with the main menu; when it
 * is false, login pops back to the previous page. Cancel and the back button leave only once
 * Configuration.IsLoggedIn is true.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using CaldaNo.Helpers;
using CaldaNo.Models.Messages;
using CaldaNo.Models.Projects;
using CaldaNo.ViewModels;

namespace CaldaNo.Views
{
	public class LoginView : ContentPage
	{
		private LoadingViewModel vm = new LoadingViewModel();
		private Entry entryUsername = new Entry();
		private Entry entryPassword = new Entry { IsPassword = true };
		private Button buttonLogin = new Button { Text = "Login" };
		private Button buttonCreateAccount = new Button { Text = "Create an Account" };
		private Button buttonCancel = new Button { Text = "Cancel" };

		/// <summary>
		/// Set once by the constructor; it decides which buttons are visible and how GoBack leaves
		/// the page.
		/// </summary>
		private bool forced { get; set; }

		public LoginView (bool forced)
		{
			On<iOS> ().SetUseSafeArea (true);

			this.forced = forced;

			Title = "Login";
			BindingContext = vm;

			var usernameLabel = new Label { Text = "Username" };
			var passwordLabel = new Label { Text = "Password" };

			buttonLogin.Clicked += OnLoginClicked;
			buttonCreateAccount.Clicked += OnCreateAccountClicked;
			buttonCancel.Clicked += OnCancelClicked;

			var mainLayout = new StackLayout {
				Padding = new Thickness (15, 15, 15, 15),
				Children = {
					usernameLabel,
					entryUsername,
					passwordLabel,
					entryPassword,
					buttonLogin,
					buttonCreateAccount,
					buttonCancel
				}
			};

			Content = Util.CreateLayoutWithLoadingIndicator (
				new ScrollView { Content = mainLayout });
			
			if (!forced) {
				buttonCreateAccount.IsVisible = false;
			}

			if (!Configuration.IsLoggedIn || forced) {
				buttonCancel.IsVisible = false;
			}
		}

		/// <summary>
		/// In forced mode the main menu is pushed first and this page is then removed, so the menu
		/// has no login page beneath it; otherwise this page is popped.
		/// </summary>
		protected async void GoBack(){
			if (forced) {
				await Navigation.PushAsync (new MainMenuView ());
				Navigation.RemovePage (this);
			} else {
				await Navigation.PopAsync ();
			}
		}

		protected async void OnLoginClicked(object sender, EventArgs args){
			var success = false;

			vm.LoadingText = "Logging in";
			vm.IsLoading = true;

			try{
				var postProperties = new List<KeyValuePair<string, string>> {
					new KeyValuePair<string, string> ("username", entryUsername.Text),
					new KeyValuePair<string, string> ("password", entryPassword.Text)
				};

				var response = await Http.FetchJson<LoginResponse> (Configuration.baseURL + "/mobile/login", postProperties);

				// A non-empty error in the reply becomes an exception, so it reaches the catch
				// block and is shown in an alert.
				if (!String.IsNullOrEmpty (response.error)) {
					throw new Exception (response.error);
				}

				Configuration.settings.username = response.username;
				Configuration.settings.email = response.email;
				Configuration.settings.apikey = response.apikey;

				// A default project is needed when none is set or when its .project file is
				// missing from storage.
				var needDefaultProject = String.IsNullOrEmpty (Configuration.settings.defaultProject)
					|| !(await Storage.Exists (Configuration.settings.defaultProject + ".project"));

				if (needDefaultProject) {
					var found = false;

					// Looks for a known project whose configuration URL matches the one the server
					// returned; if several match, the last one in iteration order wins.
					foreach (var project in Configuration.settings.projects){
						if (project.Value.configurationUrl == response.configurationUrl) {
							Configuration.settings.defaultProject = project.Value.uuid;
							found = true;
						}
					}

					// Downloads when no match was found or when the matched project's file is
					// absent. A found project keeps its uuid; otherwise a new uuid is generated.
					if (!found || !(await Storage.Exists (Configuration.settings.defaultProject + ".project"))) {
						vm.LoadingText = "Downloading default configuration";

						// Shows the byte count received so far. The callback is cleared after the
						// download and also in the catch block, so it never outlives this login
						// attempt.
						Http.DownloadProgress = (bytes, totalBytes) => {
							vm.LoadingText = "Downloading default configuration: " + bytes;
						};

						var uuid = found ? Configuration.settings.defaultProject : Util.GenerateUuid();

						if (!(await Storage.DownloadProject (uuid, response.configurationUrl))) {
							throw new Exception("Failed to download default configuration.");
						}

						Configuration.settings.defaultProject = uuid;

						Http.DownloadProgress = null;
					}
				}

				vm.LoadingText = "Saving settings";

				// Settings are saved only when every step above succeeds; any exception skips this
				// save and leaves success false.
				await Configuration.SaveSettings ();

				success = true;

			}catch (Exception e){
				Http.DownloadProgress = null;
				await DisplayAlert ("Error", e.Message, "Ok");
			}

			vm.IsLoading = false;

			if (success && Configuration.IsLoggedIn){
				GoBack ();
			}
		}

		protected async void OnCreateAccountClicked(object sender, EventArgs args){
			await Navigation.PushAsync (new CreateAccountView ());
		}

		protected async void OnCancelClicked(object sender, EventArgs args){
			if (Configuration.IsLoggedIn) {
				GoBack ();
			}
		}

		/// <summary>
		/// Returning true swallows the back press, so a user who is not logged in cannot leave the
		/// login page this way.
		/// </summary>
		protected override bool OnBackButtonPressed () {
			if (!Configuration.IsLoggedIn) {
				return true;
			}

			return base.OnBackButtonPressed ();
		}

	}
}
