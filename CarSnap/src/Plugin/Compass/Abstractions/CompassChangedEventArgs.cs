/*
 * Event data carrying one compass heading, which CompassChanged handlers read.
 */
using System;


namespace Plugin.Compass.Abstractions
{
    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(double heading) => Heading = heading;
        public double Heading { get; }
    }
}
