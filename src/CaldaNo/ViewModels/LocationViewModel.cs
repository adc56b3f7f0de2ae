/*
 * Drives the location step of recording. It listens to the device geolocator, copies each position
 * into the record, and lets the user continue only once the reported accuracy meets the project's
 * limit. StartListening attaches UpdateLocation to PositionChanged and StopListening detaches it,
 * so the two calls should be paired. Continuing opens the boundary, taxon or voucher step,
 * depending on what the project defines.
 */
using System;
using System.Threading.Tasks;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using CaldaNo.Models;
using CaldaNo.Models.Projects;
using CaldaNo.Helpers;
using CaldaNo.Views;

namespace CaldaNo.ViewModels
{
    public class LocationViewModel : BaseViewModel
    {
        private IGeolocator locator => CrossGeolocator.Current;
        private Project project { get; set; }
        private Record record { get; set; }

        public double latitude { get { return record.latitude; } set { record.latitude = value; OnPropertyChanged("latitude");                                    } }
        public double longitude{ get { return record.longitude;} set { record.longitude = value;OnPropertyChanged("longitude");                                   } }
        public double altitude { get { return record.altitude; } set { record.altitude = value; OnPropertyChanged("altitude");                                    } }
        /// <summary>
        /// accurateEnough depends on accuracy, so both changes are announced.
        /// </summary>
        public double accuracy { get { return record.accuracy; } set { record.accuracy = value; OnPropertyChanged("accuracy"); OnPropertyChanged("accurateEnough"); } }

        /// <summary>
        /// An accuracy of zero means no fix yet, and it never counts as accurate enough.
        /// </summary>
        public bool accurateEnough
        {
            get
            {
                return record.accuracy > 0 && record.accuracy <= GetRequiredAccuracy();
            }
        }

        public SimpleCommand ContinueClicked { get; private set; }

        public LocationViewModel(Project project, Record record)
        {
            this.project = project;
            this.record = record;

            ContinueClicked = new SimpleCommand(OnContinueClicked);
        }

        public async Task StartListening()
        {
            try
            {
                // This guard keeps a second call made while already listening from attaching the
                // handler twice.
                if (!locator.IsListening)
                {
                    locator.DesiredAccuracy = 1;
                    // Asks for updates every 250 ms, with no minimum distance and without heading.
                    await locator.StartListeningAsync(TimeSpan.FromMilliseconds(250), 0, false);
                    locator.PositionChanged += UpdateLocation;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        public async Task StopListening()
        {
            if (locator.IsListening)
            {
                await locator.StopListeningAsync();
                locator.PositionChanged -= UpdateLocation;
            }
        }

        /// <summary>
        /// A project limit of zero or less falls back to 100. For example, with requireAccuracy 0
        /// an accuracy of 37 passes and 120 fails.
        /// </summary>
        protected double GetRequiredAccuracy()
        {
            return (project.requireAccuracy > 0) ? project.requireAccuracy : 100;
        }

        protected void UpdateLocation(object sender, PositionEventArgs e)
        {
            latitude  = e.Position.Latitude;
            longitude = e.Position.Longitude;
            // Altitude and accuracy are rounded to whole units, while latitude and longitude keep
            // full precision.
            altitude  = Math.Round(e.Position.Altitude);
            accuracy  = Math.Round(e.Position.Accuracy);
        }

        async void OnContinueClicked()
        {
            // The same check as accurateEnough, so a record with no fix yet never goes on.
            if (!accurateEnough) { return; }
            // Boundaries take priority over taxon groups. A project with neither goes straight to
            // vouchers.
            if (project.boundary != null && project.boundary.Count > 0)
            {
                await Navigation.PushAsync(new BoundaryView(project, record));
            }
            else if (project.group == null || project.group.Count == 0)
            {
                await Navigation.PushAsync(new VoucherView(project, record));
            }
            else
            {
                await Navigation.PushAsync(new TaxonView(project, record));
            }
        }
    }
}
