/*
 * Builds a registration form, posts its values to the server's register endpoint, and reports the
 * outcome in an alert. The constructor lays out labels and entries inside a scroll view wrapped by
 * the loading indicator, and links the agreement label to the terms page. The click handler sets
 * the loading state, sends the fields as key/value pairs, and turns a server-reported error into
 * an exception. That exception is shown by the same catch that handles request failures. On
 * success it pops back to the previous page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

using CaldaNo.Helpers;
using CaldaNo.Models.Messages;
using CaldaNo.ViewModels;

namespace CaldaNo.Views {
    public class CreateAccountView : ContentPage {
        /// <summary>
        /// Drives the loading overlay built by Util.CreateLayoutWithLoadingIndicator through its
        /// IsLoading and LoadingText properties.
        /// </summary>
        private LoadingViewModel vm;

        Entry entryFirstName, entryLastName, entryEmailAddress, entryConfirmEmailAddress, entryUsername, entryPassword, entryConfirmPassword;
        Switch switchAgree;

        public CreateAccountView() {
            vm = new LoadingViewModel();

            entryFirstName = new Entry();
            entryLastName = new Entry();
            entryEmailAddress = new Entry();
            entryConfirmEmailAddress = new Entry();
            entryUsername = new Entry();
            entryPassword = new Entry() { IsPassword = true };
            entryConfirmPassword = new Entry() { IsPassword = true };
            switchAgree = new Switch();

            On<iOS>().SetUseSafeArea(true);

            Title = "Create Account";

            BindingContext = vm;

            Label lblFirstName = new Label() { Text = "First Name" },
                  lblLastName = new Label() { Text = "Last Name" },
                  lblEmailAddress = new Label() { Text = "Email Address" },
                  lblConfirmEmailAddress = new Label() { Text = "Confirm Email Address" },
                  lblUsername = new Label() { Text = "Username" },
                  lblPassword = new Label() { Text = "Password" },
                  lblConfirmPassword = new Label() { Text = "Verify Password" };
            // The agreement sentence is split into three spans so that only "Terms of Use" is
            // coloured blue.
            FormattedString formattedAgreement = new FormattedString();
            formattedAgreement.Spans.Add(new Span { Text = "I have read and agree with the " });
            formattedAgreement.Spans.Add(new Span { Text = "Terms of Use", ForegroundColor = Color.Blue });
            formattedAgreement.Spans.Add(new Span { Text = "." });
            Label lblAgree = new Label { FormattedText = formattedAgreement };
            StackLayout slAgree = new StackLayout() {
                Padding = new Thickness(0, 15, 0, 15),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    switchAgree, lblAgree
                }
            };
            Button btnCreateAccount = new Button() { Text = "Create Account" },
                   btnCancel = new Button() { Text = "Cancel" };

            btnCreateAccount.Clicked += OnCreateAccountClicked;
            btnCancel.Clicked += OnCancelClicked;

            StackLayout slContainer = new StackLayout() {
                Padding = new Thickness(15, 15, 15, 15),
                Children = {
                    lblFirstName, entryFirstName,
                    lblLastName, entryLastName,
                    lblEmailAddress, entryEmailAddress,
                    lblConfirmEmailAddress, entryConfirmEmailAddress,
                    lblUsername, entryUsername,
                    lblPassword, entryPassword,
                    lblConfirmPassword, entryConfirmPassword,
                    slAgree,
                    btnCreateAccount,
                    btnCancel
                }
            };

            // The recognizer is attached to the whole label, so a tap anywhere on the sentence
            // opens the terms page, not just a tap on the blue span.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (object sender, EventArgs args) => {
                Device.OpenUri(new Uri(Configuration.baseURL + "/terms"));
            };
            lblAgree.GestureRecognizers.Add(tapGesture);

            Content = Util.CreateLayoutWithLoadingIndicator(
                            new ScrollView() { Content = slContainer }
                        );
        }

        protected async void OnCreateAccountClicked(object sender, EventArgs args) {
            vm.LoadingText = "Sending request";
            vm.IsLoading = true;

            try {
                // Each entry is sent under a fixed form name, with the switch encoded as "1" or
                // "0". The raw Text values are sent as they are, with no check here that the
                // confirmation fields match.
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
                parameters.Add(new KeyValuePair<string, string>("first", entryFirstName.Text));
                parameters.Add(new KeyValuePair<string, string>("last", entryLastName.Text));
                parameters.Add(new KeyValuePair<string, string>("email", entryEmailAddress.Text));
                parameters.Add(new KeyValuePair<string, string>("confirm_email", entryConfirmEmailAddress.Text));
                parameters.Add(new KeyValuePair<string, string>("username", entryUsername.Text));
                parameters.Add(new KeyValuePair<string, string>("password", entryPassword.Text));
                parameters.Add(new KeyValuePair<string, string>("confirm_password", entryConfirmPassword.Text));
                parameters.Add(new KeyValuePair<string, string>("agree", switchAgree.IsToggled ? "1" : "0"));
                // A fixed response=json pair is always appended to the submitted values.
                parameters.Add(new KeyValuePair<string, string>("response", "json"));

                GenericResponse response = await Http.FetchJson<GenericResponse>(
                    Configuration.baseURL + "/register", parameters
                );

                // A non-empty error string is rethrown so that the catch block below shows it as
                // an error alert, just like a failed request.
                if (!string.IsNullOrEmpty(response.error)) { throw new Exception(response.error); }

                await DisplayAlert("Success", response.message, "Ok");

                // The page closes only after the user dismisses the success alert, and only when
                // no exception occurred.
                await Navigation.PopAsync();
            } catch (Exception e) {
                await DisplayAlert("Error", e.Message, "Ok");
            }

            // This is reached after either the success or the error path, so the overlay is always
            // cleared.
            vm.IsLoading = false;
        }

        /// <summary>
        /// Cancel leaves the form without sending anything.
        /// </summary>
        protected async void OnCancelClicked(object sender, EventArgs args) {
            await Navigation.PopAsync();
        }
    }
}
