/*
 * Stores and fetches parking records in the default Realm database, using a lazily created shared
 * instance. Writing builds one ParkingLog inside a single write transaction, and reading returns
 * the log with the latest snapDate.
 */
using System;
using System.Linq;
using Realms;
using Xamarin.Forms.Maps;

namespace CarSnap
{
    public class DataManager
    {
        private static DataManager instance = null;

        public DataManager()
        {
        }

        /// <summary>
        /// Created on the first read and reused after that, but the public constructor still lets
        /// callers make separate instances.
        /// </summary>
        public static DataManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataManager();
                }
                return instance;
            }
        }

        public void saveParkingInfo(string floor, string zone, string location, DateTime date, bool isAttachedPhoto, ParkingSaveType type, Position position, string note)
        {
            var realm = Realm.GetInstance();
            // Every field is set inside one write transaction, so the new ParkingLog is committed
            // together with all its values.
            realm.Write(() =>
            {
                var parkingLog = realm.CreateObject<ParkingLog>();
                parkingLog.snapFloor = floor;
                parkingLog.snapZone = zone;
                parkingLog.snapNote = note;
                parkingLog.saveType = (int)type;
                parkingLog.snapDate = date;
                // This exact text marks a failed location lookup, so the record is flagged as
                // having no attached location.
                if (location == "Couldn't load location.")
                {
                    parkingLog.snapPlace = "No attached location.";
                    parkingLog.snapLatitude = string.Empty;
                    parkingLog.snapLongitude = string.Empty;
                    parkingLog.isAttachedLocation = false;
                }
                else
                {
                    parkingLog.snapPlace = location;
                    parkingLog.isAttachedLocation = true;
                }
                // This check runs after the location branch, so a non-null position still fills in
                // the coordinates even when the place text was the failure message.
                if (position != null)
                {
                    parkingLog.snapLatitude = position.Latitude.ToString();
                    parkingLog.snapLongitude = position.Longitude.ToString();
                }
                parkingLog.isAttachedPhoto = isAttachedPhoto;
            });
        }

        public ParkingLog getLastParking()
        {
            var realm = Realm.GetInstance();

            ParkingLog lastParking = null;

            // On an empty database the count is zero and the method returns null, so callers must
            // handle null.
            if(realm.All<ParkingLog>().Count() > 0)
            {
                lastParking = realm.All<ParkingLog>().OrderByDescending(o => o.snapDate).First();
            }

            return lastParking;
        }
    }
}
