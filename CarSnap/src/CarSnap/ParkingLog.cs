/*
 * Stores one parking snapshot as a Realm object and derives two display values from its stored
 * fields: an icon color from whether a location is attached, and a short code from the save type.
 */
using Realms;
using System;

namespace CarSnap
{
    public class ParkingLog : RealmObject
    {
        public DateTimeOffset snapDate { get; set; }

        public string snapPlace { get; set; }

        public string snapLatitude { get; set; }

        public string snapLongitude { get; set; }

        public string snapFloor { get; set; }

        public string snapZone { get; set; }

        public string snapHistoryCode { get; set; }

        public bool isAttachedPhoto { get; set; }

        public bool isAttachedLocation { get; set; }

        public int saveType { get; set; }

        public string snapNote { get; set; }

        /// <summary>
        /// Realm needs a public parameterless constructor to create instances when it reads them.
        /// </summary>
        public ParkingLog()
        {

        }

        /// <summary>
        /// Computed on each read from isAttachedLocation, so it changes when that flag changes.
        /// </summary>
        public Xamarin.Forms.Color hstItemIconColor
        {
            get
            {
                if (this.isAttachedLocation)
                {
                    return Xamarin.Forms.Color.FromHex("#EC407A");
                }
                return Xamarin.Forms.Color.FromHex("#e4eaf0");
            }
        }

        /// <summary>
        /// Any saveType other than ParkingSaveType.Auto, including integers outside the enum,
        /// yields "(M)".
        /// </summary>
        public string snapTypeCode
        {
            get
            {
                if (this.saveType == (int)ParkingSaveType.Auto)
                {
                    return "(A)";
                }
                return "(M)";
            }
        }
    }
}
