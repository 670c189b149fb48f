/*
 * Answers at once with the GPS provider's last known fix, without asking for a new one. With no
 * fix, the returned task is faulted with PositionUnavailable. A position that is found is first
 * raised through PositionChanged, on the caller's thread, and then returned as a completed task.
 */
using System;
using System.Threading.Tasks;

using Android.Content;
using Android.Locations;

using MyGeolocation.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(Geolocator_Droid))]
namespace MyGeolocation.Droid
{
    /// <summary>
    /// Positions from Android's GPS provider; each one found is also raised as PositionChanged.
    /// </summary>
    public class Geolocator_Droid : IGeolocator
    {
        readonly LocationManager _manager = (LocationManager)Forms.Context.GetSystemService(Context.LocationService);

        public bool IsGeolocationAvailable
        {
            // True whenever the GPS provider is switched on, even if it has no fix yet.
            get { return _manager.IsProviderEnabled(LocationManager.GpsProvider); }
        }

        public event EventHandler<PositionEventArgs> PositionChanged;

        public Task<Position> GetPositionAsync(int timeout)
        {
            Location location = _manager.GetLastKnownLocation(LocationManager.GpsProvider);
            if (location == null)
            {
                // The error is stored in the task, so it surfaces where the task is awaited, not
                // at the call itself.
                return Task.FromException<Position>(new GeolocationException(GeolocationError.PositionUnavailable));
            }

            // Location.Time is in UTC milliseconds since the Unix epoch, hence
            // FromUnixTimeMilliseconds.
            var position = new Position
            {
                Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time),
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };
            PositionChanged?.Invoke(this, new PositionEventArgs(position));
            return Task.FromResult(position);
        }
    }
}
