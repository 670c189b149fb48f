/*
 * Heading source: Start begins CompassChanged events and Stop ends them.
 */
using System;

namespace Plugin.Compass.Abstractions
{
    public interface ICompass
    {
        event EventHandler<CompassChangedEventArgs> CompassChanged;

        void Start();

        void Stop();
    }
}
