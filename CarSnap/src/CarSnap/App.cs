/*
 * Records where the car was left when a paired Bluetooth device disconnects. On start, the app
 * subscribes to Bluetooth messages. For a disconnect from the stored device with auto parking on,
 * it asks LocationHandler for the position, with this App as the callback target. A found position
 * is kept in _lastPosition, then its address is requested. Either address callback saves the
 * parking record and shows a local notification. Tick messages are only written to the debug log.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Backgrounding.Messages;
using Plugin.LocalNotifications;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using MyGeolocation;
using Position = Xamarin.Forms.Maps.Position;

namespace CarSnap
{
    public class App : Application, IGetLocationCallback, IGetAddressCallback
    {
        #region constructors
        public App()
        {
            MainPage = new MainPageCS();
        }
        #endregion

        /// <summary>
        /// Set in OnGetLocationSuccess before the address lookup starts, so both address callbacks
        /// can save it with the address or the "-" placeholder.
        /// </summary>
        Position _lastPosition;

        #region application events
        /// <summary>
        /// MessagingCenter keeps no backlog, so Bluetooth messages sent before this subscription
        /// runs are not seen.
        /// </summary>
        protected override void OnStart()
        {            
            // Handle when your app starts
            HandleReceivedMessages();
            StartBackgrounging();
        }

        void HandleReceivedMessages()
        {
            MessagingCenter.Subscribe<BTReceiveMessage>(this, "BTReceiveMessage", (message) =>
            {
                // The rest of the handler runs on the main thread, not on the thread that sent the
                // message.
                Device.BeginInvokeOnMainThread(() =>
                {
                    string action = message.Action;
                    string address = message.Address;

                    // Both keys must exist, or the message is ignored; reading a missing key with
                    // the indexer below would throw KeyNotFoundException.
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey("IsAutoParkingEnabled") && Xamarin.Forms.Application.Current.Properties.ContainsKey("AutoParkingDeviceAddress"))
                    {
                        bool isAutoParkingEnabled = (bool)Xamarin.Forms.Application.Current.Properties["IsAutoParkingEnabled"];
                        string deviceAddress = Xamarin.Forms.Application.Current.Properties["AutoParkingDeviceAddress"].ToString();

                        // Only the Android ACL disconnect action leads to a save. Example:
                        // ACL_DISCONNECTED, flag true, and address equal to the stored device
                        // address calls saveAutoParking; a connect action or another device's
                        // address does nothing.
                        if (action.Equals("android.bluetooth.device.action.ACL_DISCONNECTED"))
                        {
                            if (isAutoParkingEnabled && deviceAddress.Equals(address))
                            {
                                saveAutoParking();
                            }
                        }
                    }                    
                });
            });

            MessagingCenter.Subscribe<TickedMessage>(this, "TickedMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Debug.WriteLine("TickedMessage = " + message.Message);
                });
            });
        }

        /// <summary>
        /// Starts the callback chain; the result comes back through OnGetLocationSuccess or
        /// OnGetLocationFailure on this instance.
        /// </summary>
        async void saveAutoParking() 
        {
            // Save your Position
            await MyGeolocation.LocationHandler.Instance.GetPosition(this);
        }

        async void StartBackgrounging()
        {
            MessagingCenter.Send<StopLongRunningTaskMessage>(new StopLongRunningTaskMessage(), "StopLongRunningTaskMessage");
            Debug.WriteLine("StopLongRunningTaskMessage");
            // Leaves one second between the stop and start messages, so they are not sent back to
            // back.
            await Task.Delay(1000);
            MessagingCenter.Send<StartLongRunningTaskMessage>(new StartLongRunningTaskMessage(), "StartLongRunningTaskMessage");
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resume
        }
        #endregion

        #region Save Location
        public void OnGetLocationSuccess(Position position)
        {
            _lastPosition = position;
            // The position is stored first because the address callbacks read _lastPosition rather
            // than receive it.
            LocationHandler.Instance.getAddress(this, position);
        }

        public void OnGetLocationFailure(Exception e)
        {
			
        }

		public void OnGetAddressSuccess(string address)
		{
			DataManager.Instance.saveParkingInfo(string.Empty, string.Empty, address, DateTime.Now.ToLocalTime(), false, ParkingSaveType.Auto, _lastPosition, "Location has been saved by Auto Parking");
			SendAutoSavedNotification();
		}

        /// <summary>
        /// Saves the same record as on success but with "-" as the address, so the spot is still
        /// recorded when the address lookup fails.
        /// </summary>
        public void OnGetAddressFailure(Exception e)
        {
			DataManager.Instance.saveParkingInfo(string.Empty, string.Empty, "-", DateTime.Now.ToLocalTime(), false, ParkingSaveType.Auto, _lastPosition, "Location has been saved by Auto Parking");
			SendAutoSavedNotification();
        }

        void SendAutoSavedNotification()
        {
			// GlobalInstance returns the one shared registered implementation, not a new object
			// per call.
			var notification = DependencyService.Get<ILocalNotifications> (DependencyFetchTarget.GlobalInstance);
			notification.Show("CarSnap Auto Parking", "Parking Location has been saved.", 0, DateTime.Now.ToLocalTime ());
		}
        #endregion
    }
}
