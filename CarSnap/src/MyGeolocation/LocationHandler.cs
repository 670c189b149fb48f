/*
 * Wraps a platform geolocator, obtained through DependencyService, and a Maps Geocoder behind one
 * lazily created shared instance. GetPosition gets a fix, rounds it to four decimals and reports
 * it through IGetLocationCallback. getAddress turns a position into one address line for
 * IGetAddressCallback. Callers usually chain the two: get a position, then look up its address.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace MyGeolocation
{
    public class LocationHandler
    {
        private static LocationHandler instance = null;
        private IGeolocator _geolocator;
        private CancellationTokenSource _cancelSource;
        /// <summary>
        /// Captured from the synchronization context of the thread that first reads Instance, so
        /// location callbacks run on that thread.
        /// </summary>
        private readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();

        LocationHandler()
        {
            var isAvailable = Geolocator.IsGeolocationAvailable;
        }

        public static LocationHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LocationHandler();
                }
                return instance;
            }
        }

        Geocoder _geoCoder;
        Geocoder geocoder
        {
            get
            {
                return _geoCoder ?? (_geoCoder = new Geocoder());
            }
        }

        IGeolocator Geolocator
        {
            get
            {
                if (_geolocator == null)
                    _geolocator = DependencyService.Get<IGeolocator>();
                return _geolocator;
            }
        }

        /// <summary>
        /// Because the method is async void, callers can't await it and only learn the result
        /// through the callback. Only the first address is reported, with newlines turned into
        /// spaces. If the geocoder returns no addresses, neither callback is called.
        /// </summary>
        public async void getAddress(IGetAddressCallback callback, Xamarin.Forms.Maps.Position position)
        {
            try
            {
                var possibleAddresses = await geocoder.GetAddressesForPositionAsync(position);
                foreach (var address in possibleAddresses)
                {
                    string addr = address.Replace("\n", " ");
                    callback.OnGetAddressSuccess(addr);
                    break;
                }
            }
            catch (Exception ex)
            {
                callback.OnGetAddressFailure(ex);
            }
        }

        public async Task GetPosition(IGetLocationCallback callback)
        {
            // When geolocation is unavailable, the method waits two seconds once and then tries
            // anyway.
            if (!Geolocator.IsGeolocationAvailable)
                await Task.Delay(2000);

            _cancelSource = new CancellationTokenSource();

            await Geolocator.GetPositionAsync(10000).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // The fault comes as the task's AggregateException, not the inner exception.
                    callback.OnGetLocationFailure(t.Exception);
                }
                else if (t.IsCanceled)
                {
                    callback.OnGetLocationFailure(new TaskCanceledException(t));
                }
                else
                {
                    // Each coordinate is formatted to four decimals and parsed back. For example,
                    // 51.507351 becomes "51.5074" and then 51.5074.
                    var pos = new Xamarin.Forms.Maps.Position(Convert.ToDouble(t.Result.Latitude.ToString("N4")), Convert.ToDouble(t.Result.Longitude.ToString("N4")));
                    callback.OnGetLocationSuccess(pos);
                }
            }, _scheduler);
        }
    }
}
