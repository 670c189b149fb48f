// Stand-in for Mono.Android (not served): the Android.* types that the Droid and gesture code use.
// Devices read the phone's state from the device file (see DeviceFile); bitmaps go through SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SkiaSharp;

namespace Android
{
    public class Resource
    {
        public class Layout
        {
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}

namespace Android.Runtime
{
    // Android.Runtime is imported by MainActivity; the Java bridge it holds is not needed here.
    public interface IJavaObject { }
}

namespace Android.Net
{
    // Android.Net is imported by MainActivity; nothing in it is called.
    public interface IUriStandIn { }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Build
    {
        public static class VERSION
        {
            public static string Release => Devices.DeviceFile.Text("firmwareVersion") ?? "7.0";
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content
{
    public class Context
    {
        public const string LocationService = "location";
        public const string SensorService = "sensor";
        static readonly Dictionary<Type, Android.App.Service> running = new Dictionary<Type, Android.App.Service>();

        /// <summary>
        /// Only the location and sensor names give a manager, and a new one on each call. Any other
        /// name gives null here, whereas Android serves many more services.
        /// </summary>
        public object GetSystemService(string name) =>
            name == LocationService ? new Android.Locations.LocationManager() : name == SensorService ? new Android.Hardware.SensorManager() : null;

        public Android.Content.ComponentName StartService(Intent intent)
        {
            if (!running.TryGetValue(intent.Component, out var service))
            {
                service = (Android.App.Service)Activator.CreateInstance(intent.Component);
                running[intent.Component] = service;
                service.OnCreate();
            }
            // Calls OnStartCommand at once on the caller's thread, with the count of running
            // services as startId. Android calls it later on the main thread, with a new, rising
            // id for each start.
            service.OnStartCommand(intent, Android.App.StartCommandFlags.None, running.Count);
            return new ComponentName();
        }

        public bool StopService(Intent intent)
        {
            if (!running.Remove(intent.Component, out var service))
                return false;
            service.OnDestroy();
            return true;
        }

        /// <summary>Delivers the intent to each receiver whose IntentFilter names its action, as the manifest registers them.</summary>
        public void SendBroadcast(Intent intent)
        {
            // Delivers at once on the caller's thread, to a new instance of each matching
            // receiver, and ignores the receiver's Enabled flag. Android delivers broadcasts
            // asynchronously and skips disabled receivers.
            var receivers = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in receivers)
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(this, intent);
        }
    }

    public class ComponentName { }

    public class Intent
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }
        public string Action { get; set; }
        public Type Component { get; }
        public Intent PutExtra(string name, object value) { extras[name] = value; return this; }
        public object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v : null;
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnDestroy() { }
    }

    public enum StartCommandFlags { None = 0 }
    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public abstract Android.OS.IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }
    }
}

namespace Android.OS
{
    public interface IBinder { }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Error(string tag, string msg) { Console.Error.WriteLine("E/" + tag + ": " + msg); return 0; }
    }
}

namespace Android.Views
{
    using Android.Content;

    public class View : IDisposable
    {
        public View() { }
        public View(Context context) { Context = context; }
        public Context Context { get; protected set; }
        public event EventHandler<TouchEventArgs> Touch;

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(true, e);
            Touch?.Invoke(this, args);
            return true;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup() { }
        public ViewGroup(Context context) : base(context) { }
        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;
        public int ChildCount => children.Count;
        /// <summary>
        /// A negative index throws here, whereas Android's getChildAt gives null for any index out
        /// of range.
        /// </summary>
        public View GetChildAt(int index) => index < children.Count ? children[index] : null;
        public void AddView(View child)
        {
            children.Add(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(child));
        }
        public void RemoveAllViews() => children.Clear();

        public class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View child) { Child = child; }
            public View Child { get; }
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class MotionEvent
    {
        MotionEvent() { }
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y) =>
            new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, x = x, y = y };
        float x, y;
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public MotionEventActions Action { get; private set; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public class ViewConfiguration
    {
        /// <summary>
        /// Always 500 ms here; on Android the value follows the user's touch-and-hold delay
        /// setting.
        /// </summary>
        public static int LongPressTimeout => 500;
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();
        /// <summary>
        /// A fixed 16 pixels here; Android scales the slop by the screen density.
        /// </summary>
        public int ScaledTouchSlop => 16;
    }
}

namespace Android.Widget
{
    using Android.Content;
    using Android.Views;

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        string text;
        /// <summary>
        /// The duration is ignored, and Show prints to standard output instead of drawing on
        /// screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Console.WriteLine("TOAST " + text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ArrayAdapter<T>
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { Items = objects; }
        public IList<T> Items { get; }
        public void SetDropDownViewResource(int resource) { }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        protected void OnItemSelected(int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public ArrayAdapter<string> Adapter { get; set; }
        public int SelectedItemPosition { get; private set; } = -1;
        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            OnItemSelected(position);
        }
    }

    public class ListView : AdapterView
    {
        /// <summary>Each row stands this many pixels high on the stand-in's screen.</summary>
        public const int RowHeight = 120;
        public ListView(Context context) : base(context) { }
        /// <summary>
        /// Ignores x and scrolling: the row is y divided by RowHeight. For example, y 250 gives row
        /// 2 when there are at least three children, and -1 otherwise. Android instead hit-tests
        /// the rows actually laid out.
        /// </summary>
        public int PointToPosition(int x, int y) => y >= 0 && y / RowHeight < ChildCount ? y / RowHeight : -1;
    }
}

namespace Android.Graphics
{
    /// <summary>Rotations only, as the app uses it.</summary>
    public class Matrix
    {
        internal float Degrees;
        public bool PostRotate(float degrees)
        {
            Degrees += degrees;
            return true;
        }
    }

    public class AndroidBitmapInfo
    {
        public uint Width { get; set; }
        public uint Height { get; set; }
    }

    public class Bitmap : IDisposable
    {
        internal SKBitmap Skia;
        public enum CompressFormat { Jpeg, Png }

        public AndroidBitmapInfo GetBitmapInfo() => new AndroidBitmapInfo { Width = (uint)Skia.Width, Height = (uint)Skia.Height };

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap { Skia = src.Skia.Resize(new SKImageInfo(dstWidth, dstHeight), new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)) };

        /// <summary>The part of the source, turned by the matrix.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var radians = m.Degrees * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(radians)), sin = Math.Abs(Math.Sin(radians));
            var result = new SKBitmap((int)Math.Round(width * cos + height * sin), (int)Math.Round(width * sin + height * cos));
            using (var canvas = new SKCanvas(result))
            using (var image = SKImage.FromBitmap(source.Skia))
            {
                canvas.Translate(result.Width / 2f, result.Height / 2f);
                canvas.RotateDegrees(m.Degrees);
                canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(-width / 2f, -height / 2f, width / 2f, height / 2f),
                    new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest));
            }
            return new Bitmap { Skia = result };
        }

        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream) =>
            Skia.Encode(stream, format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);

        public void Recycle() => Skia?.Dispose();
        public void Dispose() { }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public bool InPurgeable { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            using (var codec = File.Exists(pathName) ? SKCodec.Create(pathName) : null)
            {
                if (codec == null)
                    return null;
                opts.OutWidth = codec.Info.Width;
                opts.OutHeight = codec.Info.Height;
                return opts.InJustDecodeBounds ? null : new Bitmap { Skia = SKBitmap.Decode(codec) };
            }
        }
    }
}

namespace Android.Media
{
    public class ExifInterface
    {
        readonly string filename;
        public ExifInterface(string filename) { this.filename = filename; }

        /// <summary>Only the orientation is read, through SkiaSharp, which numbers it as EXIF does.</summary>
        public string GetAttribute(string tag)
        {
            // Any tag other than Orientation gives null here, while Android reads the other EXIF
            // tags too.
            using (var codec = tag == "Orientation" ? SKCodec.Create(filename) : null)
                return codec == null ? null : ((int)codec.EncodedOrigin).ToString();
        }
    }
}

namespace Android.Bluetooth
{
    public class BluetoothDevice
    {
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public string Address { get; set; }
        public string Name { get; set; }
    }
}

namespace Android.Locations
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Time { get; set; }
    }

    public class LocationManager
    {
        public const string GpsProvider = "gps";
        /// <summary>
        /// The provider name is ignored; the provider counts as enabled whenever the device file
        /// has a latitude.
        /// </summary>
        public bool IsProviderEnabled(string provider) => Devices.DeviceFile.Number("latitude") != null;

        public Location GetLastKnownLocation(string provider)
        {
            var lat = Devices.DeviceFile.Number("latitude");
            var lng = Devices.DeviceFile.Number("longitude");
            // Time is always the current time here, while Android gives the time at which the fix
            // was taken.
            return lat == null || lng == null ? null
                : new Location { Latitude = lat.Value, Longitude = lng.Value, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        }
    }
}

namespace Android.Hardware
{
    public enum SensorType { Orientation = 3 }
    public enum SensorDelay { Ui = 2 }

    public class Sensor
    {
        public SensorType Type { get; set; }
    }

    public class SensorEvent
    {
        public IList<float> Values { get; set; }
    }

    public interface ISensorEventListener
    {
        void OnSensorChanged(SensorEvent e);
    }

    public class SensorManager
    {
        static readonly HashSet<ISensorEventListener> listeners = new HashSet<ISensorEventListener>();

        public Sensor GetDefaultSensor(SensorType type) => new Sensor { Type = type };

        /// <summary>Hands the device file's heading to the listener every 200 ms on the main loop until it is unregistered.</summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
        {
            if (!listeners.Add(listener))
                return true;
            // Ticks every 200 ms whatever rate is asked for, and fills only Values[0], whereas
            // Android's orientation sensor gives three values.
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (!listeners.Contains(listener))
                    return false;
                listener.OnSensorChanged(new SensorEvent { Values = new[] { (float)(Devices.DeviceFile.Number("heading") ?? 0) } });
                return true;
            });
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener) => listeners.Remove(listener);
    }
}
