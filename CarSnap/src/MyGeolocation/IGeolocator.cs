using System;
using System.Threading.Tasks;

namespace MyGeolocation
{
    /// <summary>
    /// The platform's location service, as DependencyService returns it.
    /// </summary>
    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        event EventHandler<PositionEventArgs> PositionChanged;

        Task<Position> GetPositionAsync(int timeout);
    }

    /// <summary>
    /// Why a position could not be had.
    /// </summary>
    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public interface IGetLocationCallback
    {
        void OnGetLocationSuccess(Xamarin.Forms.Maps.Position position);

        void OnGetLocationFailure(Exception e);
    }

    public interface IGetAddressCallback
    {
        void OnGetAddressSuccess(string address);

        void OnGetAddressFailure(Exception e);
    }
}
