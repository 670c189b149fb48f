/*
 * Holds one geolocation reading: time, coordinates, and optional altitude, accuracy, heading and
 * speed. It also wraps a reading as arguments for a position changed event. The copy constructor
 * duplicates every property into a new instance, so the copy can change without affecting the
 * source. PositionEventArgs instead keeps the very reference it was handed.
 */
using System;

namespace MyGeolocation
{
    /// <summary>
    /// A container class for data concerning a position.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class.
        /// </summary>
        public Position() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Position"/> class.
        /// </summary>
        /// <param name="position">Position attributes that should be copied to the current instance.</param>
        /// <exception cref="ArgumentNullException">If position is null.</exception>
        public Position(Position position)
        {
            // The check runs before any property is read, so a null source gives
            // ArgumentNullException rather than NullReferenceException.
            if (position == null)
                throw new ArgumentNullException("position");

            // Nullable values copy as they are, so an unknown altitude or speed stays null in the
            // copy instead of turning into 0.
            this.Timestamp = position.Timestamp;
            this.Latitude = position.Latitude;
            this.Longitude = position.Longitude;
            this.Altitude = position.Altitude;
            this.AltitudeAccuracy = position.AltitudeAccuracy;
            this.Accuracy = position.Accuracy;
            this.Heading = position.Heading;
            this.Speed = position.Speed;
        }

        /// <summary>
        /// UTC timestamp when the position was determined.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Latitude in degrees.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        ///  Longitude in degrees.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Altitude in meters.
        /// </summary>
        public double? Altitude { get; set; }

        /// <summary>
        /// Accuracy of the position in meters.
        /// </summary>
        public double? Accuracy { get; set; }

        /// <summary>
        /// Accuracy of the altitude in meters.
        /// </summary>
        public double? AltitudeAccuracy { get; set; }

        /// <summary>
        /// Heading in degrees.
        /// </summary>
        public double? Heading { get; set; }

        /// <summary>
        /// Speed in m/s.
        /// </summary>
        public double? Speed { get; set; }
    }


    /// <summary>
    /// Event arguments for the position changed event.
    /// </summary>
    public class PositionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PositionEventArgs"/> class.
        /// </summary>
        /// <param name="position">Position of the event.</param>
        /// <exception cref="ArgumentNullException">If position is null.</exception>
        public PositionEventArgs(Position position)
        {
            // Rejecting null here means Position on these arguments is never null, so handlers
            // need no check.
            if (position == null)
                throw new ArgumentNullException("position");

            // The same instance is stored, not a copy, so a handler that edits it changes what the
            // raiser and later handlers see.
            this.Position = position;
        }

        /// <summary>
        /// Position in the event.
        /// </summary>
        public Position Position { get; private set; }
    }
}
