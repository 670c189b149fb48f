/*
 * Turns orientation-sensor readings into CompassChanged events. Start registers this object as the
 * listener at UI rate, Stop unregisters it, and the first value of each reading becomes the
 * heading.
 */
using System;

using Android.Content;
using Android.Hardware;

using CarSnap.Droid;
using Plugin.Compass.Abstractions;
using Xamarin.Forms;

[assembly: Dependency(typeof(Compass_Droid))]
namespace CarSnap.Droid
{
    /// <summary>
    /// The heading from Android's orientation sensor.
    /// </summary>
    public class Compass_Droid : ICompass, ISensorEventListener
    {
        /// <summary>
        /// Fetched once, from the Forms context, when the object is created.
        /// </summary>
        readonly SensorManager _manager = (SensorManager)Forms.Context.GetSystemService(Context.SensorService);

        public event EventHandler<CompassChangedEventArgs> CompassChanged;

        public void Start()
        {
            _manager.RegisterListener(this, _manager.GetDefaultSensor(SensorType.Orientation), SensorDelay.Ui);
        }

        public void Stop()
        {
            _manager.UnregisterListener(this);
        }

        public void OnSensorChanged(SensorEvent e)
        {
            // Values[0] of the orientation sensor is the azimuth, in degrees from magnetic north.
            CompassChanged?.Invoke(this, new CompassChangedEventArgs(e.Values[0]));
        }
    }
}
