using Android.App;
using Android.Bluetooth;
using Android.Content;

using Backgrounding.Messages;
using Xamarin.Forms;

namespace Backgrounding.Droid
{
    /// <summary>
    /// Hands a paired device's disconnect on to the app as a BTReceiveMessage.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { BluetoothDevice.ActionAclDisconnected })]
    public class BluetoothReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
            MessagingCenter.Send(new BTReceiveMessage { Action = intent.Action, Address = device.Address }, "BTReceiveMessage");
        }
    }
}
