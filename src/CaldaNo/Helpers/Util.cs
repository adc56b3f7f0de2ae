/*
 * Static UI and utility helpers: Unix timestamps, UUIDs whose first bytes carry the creation time,
 * a content-plus-loading-overlay layout driven by bindings, an alert wrapper that reports failure
 * as false, and quitting through the platform's IPlatformTools service.
 */
using System;
using System.Threading.Tasks;
using CaldaNo.Models;
using CaldaNo.Models.Projects;
using Xamarin.Forms;

namespace CaldaNo.Helpers
{
    class Util
    {
        /// <summary>
        /// This instance is shared by all callers, and GenerateUuid locks it because Random is not
        /// thread-safe.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Returns whole seconds since the Unix epoch in UTC; the int cast truncates any fraction.
        /// </summary>
        public static int UnixTimestamp()
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan diff = DateTime.Now.ToUniversalTime() - epoch;
            return (int)diff.TotalSeconds;
        }

        public static string GenerateUuid()
        {
            byte[] b = new byte[16];
            lock (random)
            {
                random.NextBytes(b);
            }
            int timestamp = UnixTimestamp();

            // Writes the timestamp little-endian into bytes 0-3, which Guid reads as its first
            // 32-bit field, so the string starts with the time in hex; e.g. timestamp 0x5F000000
            // gives a UUID beginning 5f000000-, and the other 12 bytes stay random.
            b[3] = (byte)((timestamp >> 24) & 0xFF);
            b[2] = (byte)((timestamp >> 16) & 0xFF);
            b[1] = (byte)((timestamp >> 8) & 0xFF);
            b[0] = (byte)((timestamp) & 0xFF);

            Guid guid = new Guid(b);
            return guid.ToString("D");
        }

        /// <summary>
        /// Both children fill the whole layout, and loading_stack is added last so it sits on top.
        /// Visibility follows ContentEnabled and IsLoading on the inherited binding context, so the
        /// caller's view model must expose those along with LoadingText.
        /// </summary>
        public static AbsoluteLayout CreateLayoutWithLoadingIndicator(View content)
        {
            // Layer the content with loading layout absolutely

            #region Content

            // Bind content visibility
            content.SetBinding(Label.IsVisibleProperty, "ContentEnabled");

            // Position on page
            AbsoluteLayout.SetLayoutFlags(content, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(content, new Rectangle(0, 0, 1, 1));

            #endregion

            #region Loading

			// Create the label
			var loading_label = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.WordWrap
			};

			// Bind the text
			loading_label.SetBinding(Label.TextProperty, "LoadingText");


			// Create the activity indicator
			var loading_indicator = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Color = Color.Silver,
			};

			// Bind the properties
			loading_indicator.SetBinding(Label.IsVisibleProperty, "IsLoading");
			// IsRunning is bound as well, so the spinner runs only while loading.
			loading_indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");


			var loading_stack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,

				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 10,

				Children = { loading_indicator, loading_label }
			};

            // Bind loading visibility
            loading_stack.SetBinding(Label.IsVisibleProperty, "IsLoading");

            // Position on page
            AbsoluteLayout.SetLayoutFlags(loading_stack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(loading_stack, new Rectangle(0, 0, 1, 1));

            #endregion


            // Combine in absolute layout
            return new AbsoluteLayout
            {
                Children = { content, loading_stack }
            };
        }

        public async static Task<bool> Alert(string title, string message)
        {
			try
			{
                // This throws if there is no current application or main page; the catch turns
                // that and any dialog failure into false.
                await Application.Current.MainPage.DisplayAlert(title, message, "Ok");
                return true;
			}
            catch (Exception)
			{
				return false;
			}
        }

        public static void Quit()
        {
            DependencyService.Get<IPlatformTools>().Quit();
        }

		public static string getParentsString(Project project, int boundary_id)
		{
			return "Heeyyyy...";
		}
	}
}
