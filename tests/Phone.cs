using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using CarSnap.Start;
using Realms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CarSnap.Tests
{
    /// <summary>
    /// Starts the app once, as the start program does, with a temporary home and device file;
    /// each test begins from no parkings, no settings and the main page.
    /// </summary>
    public class PhoneFixture
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "carsnap-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Documents = Path.Combine(Home, "Documents");
        static readonly StringWriter output = new StringWriter();
        static int mark;

        public PhoneFixture()
        {
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable(Devices.DeviceFile.Setting, Path.Combine(Home, "device.json"));
            var writer = TextWriter.Synchronized(output);
            Console.SetOut(writer);
            Trace.Listeners.Add(new TextWriterTraceListener(writer));
            SetDevice();
            Phone.Start();
        }

        /// <summary>Writes the device file: the start's example, with the given keys changed (null drops a key).</summary>
        public static void SetDevice(params (string key, object value)[] changes)
        {
            var state = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "example-device.json")));
            state["cameraPhoto"] = Path.Combine(AppContext.BaseDirectory, "example-photo.jpg");
            state["pickerTime"] = DateTime.Now.AddMinutes(5).ToString("HH:mm");
            foreach (var (key, value) in changes)
                state[key] = JsonSerializer.SerializeToNode(value);
            File.WriteAllText(Devices.DeviceFile.Path, state.ToJsonString());
        }

        /// <summary>Runs the action on the app's main thread, then lets the app run a moment.</summary>
        public static void OnLoop(Action action, int wait = 300)
        {
            Exception error = null;
            MainLoop.Post(() => { try { action(); } catch (Exception e) { error = e; } });
            MainLoop.Run(wait);
            if (error != null)
                throw new Exception("On the main thread", error);
        }

        public static MainPageCS Main => (MainPageCS)Application.Current.MainPage;

        public static MainSnapPage MainSnap => (MainSnapPage)((NavigationPage)Main.Detail).RootPage;

        public static void Fresh(params (string key, object value)[] device)
        {
            SetDevice(device);
            OnLoop(() =>
            {
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    PopupNavigation.Instance.PopAsync();
                Main.IsPresented = false;
                Main.Detail.Navigation.PopToRootAsync(false);
                var realm = Realm.GetInstance();
                realm.Write(() =>
                {
                    foreach (var log in realm.All<ParkingLog>().ToList())
                        realm.Remove(log);
                });
                Application.Current.Properties.Clear();
                Application.Current.Properties["IsAlarmSet"] = false;
                MainSnap.loadData();
            });
            mark = output.ToString().Length;
        }

        /// <summary>Saves a parking as the app's DataManager does.</summary>
        public static void Park(string place, DateTime date, ParkingSaveType type = ParkingSaveType.Manual, Xamarin.Forms.Maps.Position? position = null, string floor = "", string zone = "-", string note = "") =>
            OnLoop(() =>
            {
                DataManager.Instance.saveParkingInfo(floor, zone, place, date, false, type, position ?? new Xamarin.Forms.Maps.Position(37.5665, 126.978), note);
                MainSnap.loadData();
            });

        /// <summary>Runs one command of the start program and returns what the screen says then.</summary>
        public static string Do(string command)
        {
            Phone.Run(command);
            return Screen.Describe();
        }

        /// <summary>What the app printed (toasts, alerts, notifications, its log) since the test began.</summary>
        public static string Said => output.ToString().Substring(mark);
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
