/*
 * Tests that drive the whole app through text commands run by Do, such as tap, type, menu, press,
 * wait and bluetooth, then check the screen text those commands return. Lines the app prints, such
 * as ALERT, TOAST or NOTIFICATION lines, are checked through Said. Most tests start from Fresh,
 * which can seed device-file values such as latitude or pickerTime, and store parkings with Park.
 * Work that touches app state is run on the main loop through OnLoop. The Phone collection keeps
 * these tests from running in parallel with each other, since they share one screen and one app.
 */
using System;
using System.Linq;
using IServices;
using MyGeolocation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static CarSnap.Tests.PhoneFixture;
using MapPosition = Xamarin.Forms.Maps.Position;

namespace CarSnap.Tests
{
    /// <summary>One test a feature, run through the app as the start program runs it.</summary>
    [Collection("Phone")]
    public class FeatureTests
    {
        [Fact]
        public void Start_opens_the_main_page_and_the_service_ticks()
        {
            Fresh();
            Assert.IsType<MainSnapPage>(Screen.Shown);
            // The one-second wait lets the running service print at least one TickedMessage line
            // before Said is checked.
            var screen = Do("wait 1000");
            Assert.Contains("No attached location.", screen);
            Assert.Contains("TickedMessage = ", Said);
        }

        [Fact]
        public void Main_page_shows_the_last_parking()
        {
            Fresh();
            Park("Old lot", DateTime.Now.AddDays(-1));
            Park("Mall", DateTime.Now.AddMinutes(-90), floor: "B2", zone: "C", note: "Near the lift");
            // Only the newest parking is shown: Mall, parked 90 minutes ago, reads as 1h 30m ago.,
            // and the older Old lot must not appear.
            var screen = Do("wait 100");
            foreach (var text in new[] { "Mall", "1h 30m ago.", "B2", "C", "Near the lift" })
                Assert.Contains(text, screen);
            Assert.DoesNotContain("Old lot", screen);
        }

        [Fact]
        public void Snap_saves_photo_place_floor_and_note()
        {
            Fresh();
            Do("tap Camera");
            Do("tap Take Photo");
            Do("type FloorEntry 3");
            Do("type NoteEntry Pillar 12");
            var screen = Do("tap Save");
            Assert.Contains("TOAST Parking Location Saved", Said);
            Assert.Contains("Seoul City Hall Jung-gu, Seoul", screen);
            Assert.Contains("Pillar 12", screen);
            var log = DataManager.Instance.getLastParking();
            // The zone was never typed, so it is saved as "-". A photo was taken, so
            // isAttachedPhoto is true. A snap made by hand has saveType 0, whereas the
            // Bluetooth-triggered save below has 1.
            Assert.Equal(("3", "-", true, 0, "37.5665"), (log.snapFloor, log.snapZone, log.isAttachedPhoto, log.saveType, log.snapLatitude));
            Assert.Equal(new Size(1024, 768), DependencyService.Get<ISaveAndLoad>().GetImageSize("testSaveImage.jpg"));
        }

        [Fact]
        public void Last_active_tab_is_remembered()
        {
            Fresh();
            Do("tap Camera");
            Do("tap Take Photo");
            Do("tap Save");
            Assert.Contains("image: testSaveImage.jpg", Do("tap Photo"));
            MainSnapPage page = null;
            // A page built anew reads the remembered tab, so the photo image is visible and the
            // map layout hidden without any tap on it.
            OnLoop(() => page = new MainSnapPage());
            Assert.True(page.FindByName<VisualElement>("FFCarSnapImage").IsVisible);
            Assert.False(page.FindByName<VisualElement>("MapLayout").IsVisible);
        }

        [Fact]
        public void Compass_tells_the_distance_to_the_car()
        {
            // The phone stands at latitude 37.5675 and the car at 37.5665 on the same longitude.
            // That 0.001 degree gap is about 111.2 m, or about 365 ft, which the compass page
            // shows.
            Fresh(("latitude", 37.5675), ("longitude", 126.978));
            // The property is set before navigating, so the compass page finds it already set when
            // it opens.
            OnLoop(() => Application.Current.Properties["IsDisableCompassSuggestDialogue"] = true);
            Park("Lot", DateTime.Now, position: new MapPosition(37.5665, 126.978));
            Do("tap Navigation");
            Assert.Contains("365 ft.", Do("wait 2500"));
        }

        [Fact]
        public void Reminder_is_set_then_cancelled()
        {
            // The time is five minutes ahead, in HH:mm form. Fresh puts it in the device file as
            // pickerTime, which the screen's time picker handler parses as a TimeSpan.
            var time = DateTime.Now.AddMinutes(5).ToString("HH:mm");
            Fresh(("pickerTime", time));
            // The first tap schedules notification 0 and shows the time. The second tap on the
            // same Alarm cancels it, and the time disappears.
            Assert.Contains(time, Do("tap Alarm"));
            Assert.Contains("NOTIFICATION 0 at " + time + ": CarSnap Notification", Said);
            Assert.DoesNotContain(time, Do("tap Alarm"));
            Assert.Contains("NOTIFICATION 0 cancelled", Said);
        }

        [Fact]
        public void Share_sends_a_maps_link()
        {
            Fresh();
            Park("Lot", DateTime.Now);
            Do("tap Share");
            // The shared link carries the parked position, 37.5665,126.978, as its q parameter.
            Assert.Contains("SHARE Parking Location: Car Parking Location : https://maps.google.com/maps?q=37.5665,126.978", Said);
        }

        [Fact]
        public void Open_in_maps_opens_a_geo_uri()
        {
            Fresh();
            Park("Lot", DateTime.Now);
            Do("tap Open in Maps");
            Assert.Equal("geo:0,0?q=37.5665,126.978(Parking location.)", Screen.OpenedUris.Last().OriginalString);
        }

        [Fact]
        public void History_lists_parkings_and_long_press_deletes_one()
        {
            Fresh();
            Park("First", DateTime.Now.AddHours(-2));
            Park("Second", DateTime.Now.AddHours(-1), ParkingSaveType.Auto);
            Do("menu");
            Do("tap History");
            var screen = Do("wait 500");
            Assert.Contains("- A Second", screen);
            Assert.Contains("- B First", screen);
            // Substring(2) strips the "- " row prefix that Describe adds, so the tap matches the
            // row text exactly.
            Do("tap " + screen.Split(Environment.NewLine).Single(line => line.StartsWith("- A ")).Substring(2));
            // Screen.Press places the finger at row times RowHeight plus half a row. With two
            // entries on rows 0 and 1, row 5 hits neither, so Second is still listed after the
            // wait.
            Do("press HistoryListView 800 5");
            Assert.Contains("Second", Do("wait 500"));
            // Row 1 holds First. The long press there raises the Delete alert, which the screen
            // accepts by default, so First is gone and only the auto parking marked (A) remains.
            Do("press HistoryListView 800 1");
            screen = Do("wait 500");
            Assert.Contains("ALERT Delete", Said);
            Assert.DoesNotContain("First", screen);
            Assert.Contains("(A)", screen);
        }

        [Fact]
        public void Setting_keeps_auto_open_camera()
        {
            Fresh();
            Do("menu");
            Do("tap Setting");
            Do("toggle AutoCamSW on");
            Do("back");
            Do("menu");
            Assert.Contains("switch on", Do("tap Setting"));
            // Leaving the page must have written the switch into the application properties, not
            // only kept it on screen.
            Assert.True((bool)Application.Current.Properties["IsAutoOpenCamera"]);
        }

        [Fact]
        public void Auto_parking_keeps_switch_and_device()
        {
            Fresh();
            Do("menu");
            Do("tap Auto Parking");
            Do("toggle AutoParkingSwitch on");
            Do("pick BTParedDevicePK My Car");
            Do("back");
            Do("menu");
            var screen = Do("tap Auto Parking");
            Assert.Contains("switch on", screen);
            Assert.Contains("picker: My Car", screen);
            // Picking My Car stores the address that goes with that device, the same one
            // EnableAutoParking writes.
            Assert.Equal("00:11:22:33:44:55", Application.Current.Properties["AutoParkingDeviceAddress"]);
        }

        [Fact]
        public void Car_disconnect_saves_an_auto_parking()
        {
            Fresh();
            EnableAutoParking(true);
            // The broadcast names the stored device address, so the app treats it as its car
            // disconnecting and saves a parking of its own.
            Do("bluetooth 00:11:22:33:44:55");
            Assert.Contains("NOTIFICATION 0 at", Said);
            Assert.Contains("CarSnap Auto Parking - Parking Location has been saved.", Said);
            Do("menu");
            Do("tap History");
            Assert.Contains("(A)", Do("wait 500"));
            Do("menu");
            Assert.Contains("Seoul City Hall Jung-gu, Seoul", Do("tap Home"));
            var log = DataManager.Instance.getLastParking();
            Assert.Equal((1, "37.5665", "126.978"), (log.saveType, log.snapLatitude, log.snapLongitude));
        }

        /// <summary>
        /// Both properties are written on the main loop. The address must match the one the
        /// bluetooth command sends, or the disconnect would not be recognised.
        /// </summary>
        internal static void EnableAutoParking(bool on) => OnLoop(() =>
        {
            Application.Current.Properties["IsAutoParkingEnabled"] = on;
            Application.Current.Properties["AutoParkingDeviceAddress"] = "00:11:22:33:44:55";
        });

        [Fact]
        public void Menu_opens_each_page()
        {
            Fresh();
            var menu = Do("menu");
            // Newlines are normalised so the menu order check holds whatever Environment.NewLine
            // is.
            Assert.Contains("- Home\n- History\n- Auto Parking\n- Setting", menu.Replace(Environment.NewLine, "\n"));
            Do("tap History");
            Assert.IsType<HistoryPage>(Screen.Shown);
            Do("menu");
            Do("tap Home");
            Assert.IsType<MainSnapPage>(Screen.Shown);
        }

        [Fact]
        public void Picker_renderer_chooses_through_a_spinner()
        {
            Fresh();
            Do("menu");
            Do("tap Auto Parking");
            var picker = (Picker)Screen.Find("BTParedDevicePK");
            var spinner = ((ViewRenderer<Picker, Android.Widget.Spinner>)Screen.GetRenderer(picker)).Control;
            Assert.Equal(picker.Items, spinner.Adapter.Items);
            // Selecting index 1 on the native spinner must flow back to the Forms picker's
            // SelectedIndex.
            OnLoop(() => spinner.SetSelection(1));
            Assert.Equal(1, picker.SelectedIndex);
        }

        [Fact]
        public async System.Threading.Tasks.Task SaveAndLoad_keeps_text_in_the_personal_folder()
        {
            var files = DependencyService.Get<ISaveAndLoad>();
            await files.SaveTextAsync("note.txt", "Level 2");
            Assert.True(files.FileExists("note.txt"));
            // The file must land in the Documents folder itself, not just be reported as existing
            // by the service.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Documents, "note.txt")));
            Assert.Equal("Level 2", await files.LoadTextAsync("note.txt"));
        }

        [Fact]
        public void Gesture_aware_control_tells_a_long_press_from_a_tap()
        {
            Fresh();
            var button = new CALVINEX.Gestures.Button { Text = "Hold" };
            var presses = 0;
            button.LongPressing += (sender, e) => presses++;
            OnLoop(() => Main.Detail.Navigation.PushAsync(new ContentPage { Content = button }));
            // A 100 ms hold is too short to count as a long press, while the 800 ms hold below
            // raises LongPressing exactly once.
            Do("press Hold 100");
            Assert.Equal(0, presses);
            Do("press Hold 800");
            Assert.Equal(1, presses);
        }

        [Fact]
        public void Geolocation_types_copy_and_check()
        {
            var source = new MyGeolocation.Position { Latitude = 1, Longitude = 2, Heading = 3 };
            // The copy constructor copies each field, and the initializer then overrides only
            // Latitude, so Longitude 2 and Heading 3 survive in the copy.
            var copy = new MyGeolocation.Position(source) { Latitude = 9 };
            Assert.Equal((1d, 2d, 3d), (source.Latitude, copy.Longitude, copy.Heading.Value));
            Assert.Same(source, new PositionEventArgs(source).Position);
            Assert.Equal(GeolocationError.PositionUnavailable, new GeolocationException(GeolocationError.PositionUnavailable).Error);
            // 99 is no defined GeolocationError, so both constructors reject it.
            Assert.Throws<ArgumentException>(() => new GeolocationException((GeolocationError)99));
            Assert.Throws<ArgumentException>(() => new GeolocationException((GeolocationError)99, new Exception()));
            Assert.Throws<ArgumentNullException>(() => new MyGeolocation.Position(null));
        }

        [Fact]
        public void SegmentedControl_raises_ValueChanged_on_every_selection()
        {
            var control = new SegmentedControl();
            control.Children.Add(new SegmentedControlOption { Text = "Map" });
            var changes = 0;
            control.ValueChanged += (sender, e) => changes++;
            control.SelectedValue = "Map";
            // Setting the same value again still raises ValueChanged, so two assignments give two
            // changes.
            control.SelectedValue = "Map";
            Assert.Equal((2, "Map"), (changes, control.SelectedValue));
        }
    }
}
