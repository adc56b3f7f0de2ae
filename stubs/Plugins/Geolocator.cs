// Stand-in for the Xam.Plugin.Geolocator package (not served here). The GPS is a device: fixes are
// handed in from outside with ReportPosition and raised as PositionChanged only while listening.
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public interface IGeolocator
    {
        bool IsListening { get; }
        double DesiredAccuracy { get; set; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public class GeolocatorStandIn : IGeolocator
    {
        public bool IsListening { get; private set; }
        public double DesiredAccuracy { get; set; }
        public event EventHandler<PositionEventArgs> PositionChanged;

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            // minimumTime, minimumDistance and includeHeading are ignored here, so every fix
            // handed to ReportPosition while listening is raised. The plugin instead passes these
            // to the platform location service, which spaces its updates.
            IsListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        /// <summary>A fix from the device; dropped when nobody listens.</summary>
        public void ReportPosition(Position position)
        {
            if (IsListening) PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }
    }

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorStandIn();
    }
}
