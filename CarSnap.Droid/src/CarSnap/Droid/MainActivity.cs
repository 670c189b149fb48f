/*
 * Launch activity, locked to portrait, that starts the Xamarin.Forms app and bridges it to an
 * Android background service. OnCreate registers XLabs device, display and network services in a
 * container that becomes the global Resolver. It then initialises Forms, loads App and subscribes
 * to three MessagingCenter messages: one shows a toast when a parking location is saved, and the
 * other two start or stop LongRunningTaskService. OnDestroy removes these three subscriptions,
 * using the same types and keys that were subscribed.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Backgrounding.Droid;
using Backgrounding.Messages;

using Xamarin.Forms;

using XLabs.Platform.Device;
using XLabs.Platform.Services;
using XLabs.Ioc;
using XLabs.Platform;
using Plugin.CurrentActivity;

using CarSnap.Droid;


namespace CarSnap.Droid
{
    [Activity(MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Icon = "@drawable/icon", Label = "@string/app_name", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // The toolbar and tab layouts are assigned before base.OnCreate so that the base setup
            // can use them.
            ToolbarResource = Resource.Layout.toolbar;
            TabLayoutResource = Resource.Layout.tabs;
            base.OnCreate(bundle);
            // Any exception raised while building the container is ignored, and startup goes on to
            // initialise Forms.
            try
            {
                var container = new SimpleContainer();
                container.Register<IDevice>(t => AndroidDevice.CurrentDevice);
                // Display and Network are not registered on their own; each is read from whatever
                // the container returns for IDevice.
                container.Register<IDisplay>(t => t.Resolve<IDevice>().Display);
                container.Register<INetwork>(t => t.Resolve<IDevice>().Network);
                Resolver.SetResolver(container.GetResolver());
            }
            catch (Exception)
            {
            }
            global::Xamarin.Forms.Forms.Init(this, bundle);
            Task.Delay(10).Wait();
            LoadApplication(new App());
            WireUpLongRunningTask();
        }

        void WireUpLongRunningTask()
        {
            // The message keys must match the strings the shared code sends, or these handlers
            // never run.
            MessagingCenter.Subscribe<LocationSavedMessage>(this, "LocationSavedMessage", message =>
            {
                Toast.MakeText(this, "Parking Location Saved", ToastLength.Short).Show();
            });

            MessagingCenter.Subscribe<StartLongRunningTaskMessage>(this, "StartLongRunningTaskMessage", message => {
                // Start and Stop both target the same service type, so a Stop message ends the
                // service that a Start message began.
                var intent = new Intent(this, typeof(LongRunningTaskService));
                StartService(intent);
            });
            MessagingCenter.Subscribe<StopLongRunningTaskMessage>(this, "StopLongRunningTaskMessage", message => {
                var intent = new Intent(this, typeof(LongRunningTaskService));
                StopService(intent);
            });
        }

        protected override void OnDestroy()
        {
            // Unsubscribing with the same types and keys keeps the handlers from referring to this
            // activity after it is destroyed.
            MessagingCenter.Unsubscribe<LocationSavedMessage>(this, "LocationSavedMessage");
            MessagingCenter.Unsubscribe<StartLongRunningTaskMessage>(this, "StartLongRunningTaskMessage");
            MessagingCenter.Unsubscribe<StopLongRunningTaskMessage>(this, "StopLongRunningTaskMessage");
            base.OnDestroy();
        }
    }
}
