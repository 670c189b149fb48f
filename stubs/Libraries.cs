// Stand-ins for libraries that no registry here serves, with only the members that CarSnap calls:
// Xamarin.Forms.Maps, Realm (over sqlite-net-pcl), XLabs, Plugin.LocalNotifications, Plugin.Share,
// Plugin.CurrentActivity, Rg.Plugins.Popup, FFImageLoading, RoundedBoxView and Blacksun.Bluetooth.
// Device state comes from the device file; notifications and shares are printed and kept.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms;

[assembly: Dependency(typeof(Plugin.LocalNotifications.LocalNotificationsImplementation))]
[assembly: Dependency(typeof(Blacksun.Bluetooth.BluetoothClient))]

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            // Longitude is kept as given here, unlike Xamarin.Forms.Maps, which also limits it to
            // -180..180.
            Latitude = Math.Min(Math.Max(latitude, -90), 90);
            Longitude = longitude;
        }
        public double Latitude { get; }
        public double Longitude { get; }
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        public override bool Equals(object obj) => obj is Position other && other.Latitude == Latitude && other.Longitude == Longitude;
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
    }

    public struct Distance
    {
        public Distance(double meters) { Meters = meters; }
        public double Meters { get; }
        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
    }

    public class MapSpan
    {
        public MapSpan(Position center, Distance radius) { Center = center; Radius = radius; }
        public Position Center { get; }
        public Distance Radius { get; }
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public bool IsShowingUser { get; set; }
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public MapSpan VisibleRegion { get; private set; }
        /// <summary>
        /// VisibleRegion changes at once here. In Xamarin.Forms.Maps this call only asks the native
        /// map to move, and VisibleRegion follows when the renderer reports the new region.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }

    /// <summary>Reverse geocoding over the places the device file lists: the nearest one's address.</summary>
    public class Geocoder
    {
        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            // Unlike the platform geocoder, this calls no service. It picks the listed place with
            // the smallest sum of squared degree differences and gives at most one address, or
            // none when the file lists no places.
            var nearest = Devices.DeviceFile.List("places")
                .OrderBy(p => Math.Pow(p["latitude"].GetDouble() - position.Latitude, 2) + Math.Pow(p["longitude"].GetDouble() - position.Longitude, 2))
                .Select(p => p["address"].GetString()).Take(1);
            return Task.FromResult<IEnumerable<string>>(nearest.ToList());
        }
    }
}

namespace Realms
{
    /// <summary>A stored object; two are equal when they stand for the same stored row.</summary>
    public class RealmObject
    {
        [PrimaryKey, AutoIncrement]
        public int RealmRowId { get; set; }

        public override bool Equals(object obj) =>
            ReferenceEquals(this, obj) || obj is RealmObject other && other.GetType() == GetType() && RealmRowId != 0 && other.RealmRowId == RealmRowId;

        public override int GetHashCode() => RealmRowId;
    }

    /// <summary>A database file in the app's folder. Objects stay live: each row has one object, and
    /// the changes made to objects in a Write are saved when the Write ends.</summary>
    public class Realm
    {
        static readonly Dictionary<string, Realm> instances = new Dictionary<string, Realm>();
        readonly SQLiteConnection db;
        readonly Dictionary<(Type, int), RealmObject> live = new Dictionary<(Type, int), RealmObject>();
        readonly List<RealmObject> created = new List<RealmObject>();

        Realm(string path) { db = new SQLiteConnection(path); }

        public static Realm GetInstance()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "default.realm");
            lock (instances)
            {
                if (!instances.TryGetValue(path, out var realm))
                    instances[path] = realm = new Realm(path);
                return realm;
            }
        }

        public void Write(Action action)
        {
            // The action runs before any transaction opens. Realm throws when a managed object is
            // changed outside a write transaction, but here such changes are allowed, and every
            // live object is saved at the end of each Write. So a change made anywhere is kept by
            // the next Write.
            action();
            db.RunInTransaction(() =>
            {
                foreach (var obj in created)
                {
                    db.Insert(obj);
                    live[(obj.GetType(), obj.RealmRowId)] = obj;
                }
                created.Clear();
                foreach (var obj in live.Values)
                    db.Update(obj);
            });
        }

        public T CreateObject<T>() where T : RealmObject, new()
        {
            db.CreateTable<T>();
            var obj = new T();
            // The object gets its row id only when the next Write ends. Until then its id is 0 and
            // it equals only itself. Realm, unlike this, requires a write transaction for this
            // call.
            created.Add(obj);
            return obj;
        }

        public IQueryable<T> All<T>() where T : RealmObject, new()
        {
            db.CreateTable<T>();
            // The result is a snapshot, so rows added later do not show in it. Realm's results
            // update live.
            return db.Table<T>().ToList().Select(row =>
            {
                if (!live.TryGetValue((typeof(T), row.RealmRowId), out var obj))
                    live[(typeof(T), row.RealmRowId)] = obj = row;
                return (T)obj;
            }).ToList().AsQueryable();
        }

        public void Remove(RealmObject obj)
        {
            // The row is deleted at once, in no transaction, where Realm requires a write
            // transaction. The object itself stays readable afterwards.
            db.Delete(obj);
            live.Remove((obj.GetType(), obj.RealmRowId));
        }
    }
}

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;
    }

    public class SimpleContainer
    {
        readonly Dictionary<Type, Func<IResolver, object>> registrations = new Dictionary<Type, Func<IResolver, object>>();

        public SimpleContainer Register<T>(Func<IResolver, T> func) where T : class
        {
            registrations[typeof(T)] = r => func(r);
            return this;
        }

        public IResolver GetResolver() => new SimpleResolver(registrations);

        class SimpleResolver : IResolver
        {
            readonly Dictionary<Type, Func<IResolver, object>> registrations;
            public SimpleResolver(Dictionary<Type, Func<IResolver, object>> registrations) { this.registrations = registrations; }
            public T Resolve<T>() where T : class => registrations.TryGetValue(typeof(T), out var func) ? (T)func(this) : null;
        }
    }

    public static class Resolver
    {
        static IResolver current;
        public static void SetResolver(IResolver resolver) => current = resolver;
        public static T Resolve<T>() where T : class =>
            (current ?? throw new InvalidOperationException("IResolver has not been set")).Resolve<T>();
    }
}

namespace XLabs.Platform
{
    // XLabs.Platform is imported by MainActivity; nothing in it is called.
    public interface IPlatformStandIn { }
}

namespace XLabs.Platform.Services
{
    public interface INetwork { }
    class Network : INetwork { }
}

namespace XLabs.Platform.Services.Media
{
    public class CameraMediaStorageOptions { }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream Source => File.OpenRead(Path);
    }

    public interface IMediaPicker
    {
        Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options);
    }

    /// <summary>The camera: its photo is the device file's cameraPhoto; with none, the user cancelled.</summary>
    class MediaPicker : IMediaPicker
    {
        public Task<MediaFile> TakePhotoAsync(CameraMediaStorageOptions options)
        {
            var photo = Devices.DeviceFile.FilePath("cameraPhoto");
            return photo == null ? Task.FromCanceled<MediaFile>(new System.Threading.CancellationToken(true)) : Task.FromResult(new MediaFile(photo));
        }
    }
}

namespace XLabs.Platform.Device
{
    using XLabs.Platform.Services;
    using XLabs.Platform.Services.Media;

    public interface IDisplay { }
    class Display : IDisplay { }

    public interface IDevice
    {
        string FirmwareVersion { get; }
        IDisplay Display { get; }
        INetwork Network { get; }
        IMediaPicker MediaPicker { get; }
    }

    public class AndroidDevice : IDevice
    {
        public static IDevice CurrentDevice { get; } = new AndroidDevice();
        public string FirmwareVersion => Android.OS.Build.VERSION.Release;
        public IDisplay Display { get; } = new Display();
        public INetwork Network { get; } = new Network();
        public IMediaPicker MediaPicker { get; } = new MediaPicker();
    }
}

namespace Plugin.LocalNotifications
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id, DateTime notifyTime);
        void Cancel(int id);
    }

    /// <summary>The notification manager: scheduled notifications are printed and kept by id.</summary>
    public class LocalNotificationsImplementation : ILocalNotifications
    {
        public static Dictionary<int, (string title, string body, DateTime time)> Scheduled { get; } = new Dictionary<int, (string, string, DateTime)>();

        public void Show(string title, string body, int id, DateTime notifyTime)
        {
            Scheduled[id] = (title, body, notifyTime);
            Console.WriteLine("NOTIFICATION " + id + " at " + notifyTime.ToString("HH:mm") + ": " + title + " - " + body);
        }

        public void Cancel(int id)
        {
            Scheduled.Remove(id);
            Console.WriteLine("NOTIFICATION " + id + " cancelled");
        }
    }
}

namespace Plugin.Share.Abstractions
{
    public interface IShare
    {
        Task<bool> Share(string message, string title);
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    public static class CrossShare
    {
        public static IShare Current { get; } = new ShareImplementation();
    }

    /// <summary>Android's share sheet: each share is printed and kept.</summary>
    public class ShareImplementation : IShare
    {
        public static List<string> Shared { get; } = new List<string>();

        public Task<bool> Share(string message, string title)
        {
            Shared.Add(message);
            Console.WriteLine("SHARE " + title + ": " + message);
            return Task.FromResult(true);
        }
    }
}

namespace Plugin.CurrentActivity
{
    // Plugin.CurrentActivity is imported by MainActivity; nothing in it is called.
    public interface ICurrentActivityStandIn { }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage { }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    public class PopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();
        public static PopupNavigation Instance { get; } = new PopupNavigation();
        public IReadOnlyList<PopupPage> PopupStack => stack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            // The popup only joins the stack and nothing is shown, unlike Rg.Plugins.Popup, which
            // puts the page on screen over the app.
            page.Parent = Application.Current;
            stack.Add(page);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count > 0)
                stack.RemoveAt(stack.Count - 1);
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;

    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Transformations
{
    using FFImageLoading.Work;

    public class CropTransformation : ITransformation
    {
        public CropTransformation(double zoomFactor, double xOffset, double yOffset, double cropWidthRatio, double cropHeightRatio)
        {
            // Only the key is built and no image is ever cropped, while FFImageLoading crops the
            // loaded image.
            Key = string.Join(",", "Crop", zoomFactor, xOffset, yOffset, cropWidthRatio, cropHeightRatio);
        }
        public string Key { get; }
    }
}

namespace FFImageLoading.Forms
{
    using FFImageLoading.Work;

    public class CachedImage : Image
    {
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}

namespace RoundedBoxView.Forms.Plugin.Abstractions
{
    // BoxView draws the rounded corners itself.
    public class RoundedBoxView : BoxView { }
}

namespace Blacksun.Bluetooth
{
    public class BluetoothDevice
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public interface IBluetoothClient
    {
        Task<IEnumerable<BluetoothDevice>> GetPairedDevices();
    }

    /// <summary>The phone's Bluetooth adapter: the paired devices are the device file's pairedDevices.</summary>
    public class BluetoothClient : IBluetoothClient
    {
        public Task<IEnumerable<BluetoothDevice>> GetPairedDevices() =>
            Task.FromResult<IEnumerable<BluetoothDevice>>(Devices.DeviceFile.List("pairedDevices")
                .Select(d => new BluetoothDevice { Name = d["name"].GetString(), Address = d["address"].GetString() }).ToList());
    }
}
