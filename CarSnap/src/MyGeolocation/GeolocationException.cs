/*
 * Turns a GeolocationError value into an exception, with or without an inner exception, or into
 * arguments for a position error event. Both exception constructors build the message from the
 * enum value and reject numbers that GeolocationError does not define. PositionErrorEventArgs
 * stores whatever value it receives.
 */
using System;

namespace MyGeolocation
{
    /// <summary>
    /// The exception that is thrown when an error occurs when trying to 
    /// acquire the users location.
    /// </summary>
    public class GeolocationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeolocationException"/> class.
        /// </summary>
        /// <param name="error">Error that occured.</param>
        public GeolocationException(GeolocationError error)
            : base("A geolocation error occured: " + error)
        {
            // The base constructor has already run, so the message is built first. For example, an
            // undefined (GeolocationError)99 makes a message ending in "99", and then this
            // ArgumentException is thrown instead.
            if (!Enum.IsDefined(typeof(GeolocationError), error))
                throw new ArgumentException("error is not a valid GelocationError member", "error");

            this.Error = error;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeolocationException"/> class.
        /// </summary>
        /// <param name="error">Error that occured.</param>
        /// <param name="innerException">Inner exception.</param>
        public GeolocationException(GeolocationError error, Exception innerException)
            : base("A geolocation error occured: " + error, innerException)
        {
            // Same check as the other constructor; the inner exception has already been handed to
            // the base and is available as InnerException.
            if (!Enum.IsDefined(typeof(GeolocationError), error))
                throw new ArgumentException("error is not a valid GelocationError member", "error");

            this.Error = error;
        }

        /// <summary>
        /// Error that occured.
        /// </summary>
        public GeolocationError Error { get; private set; }
    }

    /// <summary>
    /// Event arguments for the position error event.
    /// </summary>
    public class PositionErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PositionErrorEventArgs"/> class.
        /// </summary>
        /// <param name="error">Error that occured.</param>
        public PositionErrorEventArgs(GeolocationError error)
        {
            // No IsDefined check here, unlike GeolocationException, so an undefined number passes
            // through to handlers unchanged.
            this.Error = error;
        }

        /// <summary>
        /// Error of the event.
        /// </summary>
        public GeolocationError Error { get; private set; }
    }
}
