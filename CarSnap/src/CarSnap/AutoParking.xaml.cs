/*
 * Settings page for auto parking that keeps its state in Application.Current.Properties. The
 * constructor restores the "IsAutoParkingEnabled" switch and then starts LoadPairedDevice, which
 * fills the picker with paired device names and selects the one whose address matches
 * "AutoParkingDeviceAddress". Toggling the switch saves the flag, and choosing a picker entry maps
 * its name back to an address and saves that address.
 */
using System;
using Xamarin.Forms;
using Blacksun.Bluetooth;

namespace CarSnap
{
    public partial class AutoParking : ContentPage
    {

        /// <summary>
        /// Assigned at the start of LoadPairedDevice, before the picker is touched, and reused by
        /// the selection handler.
        /// </summary>
        private IBluetoothClient _bluetoothClient;

        public AutoParking()
        {
            Title = "Auto Parking";
            InitializeComponent();
            
            if (Application.Current.Properties.ContainsKey("IsAutoParkingEnabled"))
            {
                // The stored value is a bool, so its text is "True" or "False", which bool.Parse
                // accepts.
                var setting = bool.Parse(Application.Current.Properties["IsAutoParkingEnabled"].ToString());
                AutoParkingSwitch.IsToggled = setting;
            }

            // Runs as async void without being awaited, so the constructor returns before the
            // devices are listed.
            LoadPairedDevice();

        }

        async void LoadPairedDevice()
        {
            _bluetoothClient = DependencyService.Get<IBluetoothClient>();
            BTParedDevicePK.Items.Clear();
            // Index 0 is the placeholder, so each device's index equals deviceCount after its
            // increment; for example, a matching second device gets SelectedIndex 2.
            BTParedDevicePK.Items.Add("No Device");
            var deviceCount = 0;
            var isSelected = false;
            try
            {
                var pairedDevices = await _bluetoothClient.GetPairedDevices();
                foreach (var device in pairedDevices)
                {
                    BTParedDevicePK.Items.Add(device.Name);
                    deviceCount++;
                    if (Application.Current.Properties.ContainsKey("AutoParkingDeviceAddress") && device.Address.Equals(Application.Current.Properties["AutoParkingDeviceAddress"].ToString()))
                    {
                        BTParedDevicePK.SelectedIndex = deviceCount;
                        isSelected = true;
                    }
                }
            }
            catch { }
            if (!isSelected)
                BTParedDevicePK.SelectedIndex= 0 ;
        }

        void OnAutoParkingSwitch_Toggled(object sender, EventArgs args)
        {
            Application.Current.Properties["IsAutoParkingEnabled"] = AutoParkingSwitch.IsToggled;
            Application.Current.SavePropertiesAsync();
        }

        async void BTParedDevicePK_SelectedIndexChanged(object sender, EventArgs args)
        {
            var deviceAddress = string.Empty;
            var pk = (sender as Picker);
            // Index 0 or -1 (nothing selected) stores an empty address.
            if (pk.SelectedIndex > 0)
            {
                var deviceName = pk.Items[pk.SelectedIndex];
                var pairedDevices = await _bluetoothClient.GetPairedDevices();
                foreach (var device in pairedDevices)
                {
                    // There is no break, so if several devices share a name, the last one's
                    // address is kept.
                    if (device.Name == deviceName)
                    {
                        deviceAddress = device.Address;
                    }
                }
            }
            else
                deviceAddress = string.Empty;

            Application.Current.Properties["AutoParkingDeviceAddress"] = deviceAddress;
            await Application.Current.SavePropertiesAsync();
        }

    }
}
