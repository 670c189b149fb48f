/*
 * Runs against the one app started by PhoneFixture, which holds shared state (parkings,
 * Properties, the output buffer) that each stateful test resets through Fresh before driving the
 * screen with Do, Park and OnLoop and reading printed alerts through Said. Two theories need no
 * app screen: one formats time spans, the other saves a photo through the platform file service.
 */
using System;
using System.IO;
using System.Linq;
using IService;
using IServices;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static CarSnap.Tests.PhoneFixture;

namespace CarSnap.Tests
{
    /// <summary>The rules, branches and error paths that the features rest on.</summary>
    [Collection("Phone")]
    public class RuleTests
    {
        /// <summary>
        /// Each row is minutes before a fixed end and the expected text. For example, 51 * 60 =
        /// 3060 minutes is 2 days 3 hours, giving "2d 3h ago.", while 65 minutes gives "1h 5m ago."
        /// and half a minute gives "just now.".
        /// </summary>
        [Theory]
        [InlineData(51 * 60, "2d 3h ago.")]
        [InlineData(48 * 60, "2d ago.")]
        [InlineData(65, "1h 5m ago.")]
        [InlineData(60, "1h ago.")]
        [InlineData(5, "5m ago.")]
        [InlineData(0.5, "just now.")]
        public void Time_since_parking_shows_the_largest_units(double minutes, string expected)
        {
            // A fixed end keeps the result independent of the clock, since both times are passed
            // in.
            var end = new DateTime(2026, 12, 25, 12, 0, 0);
            Assert.Equal(expected, Utils.getDiffTimeStr(end.AddMinutes(-minutes), end));
        }

        [Fact]
        public void Last_parking_is_the_newest_by_date_and_tells_its_kind()
        {
            // Fresh removes every ParkingLog, so the first lookup must find none.
            Fresh();
            Assert.Null(DataManager.Instance.getLastParking());
            // The newer parking is saved first, so the result shows ordering by date rather than
            // by insertion; an Auto save is what should give "(A)" and the pink icon.
            Park("Newer", DateTime.Now.AddHours(-1), ParkingSaveType.Auto);
            Park("Older", DateTime.Now.AddHours(-5));
            var log = DataManager.Instance.getLastParking();
            Assert.Equal(("Newer", "(A)", Color.FromHex("#EC407A")), (log.snapPlace, log.snapTypeCode, log.hstItemIconColor));
        }

        [Fact]
        public void Snap_without_location_saves_no_place_that_cannot_be_shared_or_opened()
        {
            // The device file is written with latitude set to null, so no location fix is
            // available.
            Fresh(("latitude", null));
            Do("tap Camera");
            // The wait lets the location attempt give up and show its message before saving.
            Assert.Contains("Couldn't load location.", Do("wait 2500"));
            Do("tap Save");
            var log = DataManager.Instance.getLastParking();
            Assert.Equal(("No attached location.", false, "(M)", Color.FromHex("#e4eaf0")), (log.snapPlace, log.isAttachedLocation, log.snapTypeCode, log.hstItemIconColor));
            Do("tap Share");
            Assert.Contains("ALERT Can't Share.", Said);
            // The count is taken before the tap so the later equality proves Open in Maps opened
            // no URI.
            var opened = Screen.OpenedUris.Count;
            Do("tap Open in Maps");
            Assert.Contains("ALERT No Location", Said);
            Assert.Equal(opened, Screen.OpenedUris.Count);
        }

        [Fact]
        public void New_parking_label_is_hidden_on_KitKat_and_below()
        {
            // Each firmware version gets its own device file and a newly built page, so the label
            // reflects that version.
            foreach (var (firmware, shown) in new[] { ("4.4.2", false), ("7.1.1", true), ("10", true) })
            {
                Fresh(("firmwareVersion", firmware));
                MainSnapPage page = null;
                OnLoop(() => page = new MainSnapPage());
                Assert.Equal(shown, page.FindByName<VisualElement>("NewParkingLabel").IsVisible);
            }
        }

        [Fact]
        public void Camera_opens_by_itself_when_the_setting_is_on()
        {
            Fresh();
            // The setting goes into Properties on the main thread before the tap, so opening the
            // camera should lead straight to the example photo.
            OnLoop(() => Application.Current.Properties["IsAutoOpenCamera"] = true);
            Assert.Contains("image: testSaveImage.jpg", Do("tap Camera"));
        }

        [Fact]
        public void Compass_suggestion_is_not_shown_again_once_declined()
        {
            Fresh();
            Park("Lot", DateTime.Now);
            Do("tap Navigation");
            // Single also checks that exactly one popup is open.
            Assert.IsType<CompassSuggestPopupPage>(PopupNavigation.Instance.PopupStack.Single());
            Do("tap Don't show again");
            Do("tap Location");
            Do("tap Navigation");
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public void Compass_says_location_not_found_until_a_fix()
        {
            Fresh(("latitude", null));
            Park("Lot", DateTime.Now);
            OnLoop(() =>
            {
                // Turning off the suggestion makes Navigation go straight to the compass; the
                // pushed page is built after the device file without latitude.
                Application.Current.Properties["IsDisableCompassSuggestDialogue"] = true;
                Main.Detail.Navigation.PushAsync(new MainSnapPage());
            });
            Do("tap Navigation");
            Assert.Contains("LOCATION NOT FOUND!", Do("wait 2500"));
            Do("tap Location"); // stops this page's compass
        }

        [Fact]
        public void Reminder_in_the_past_is_refused_and_an_expired_one_is_hidden()
        {
            // The picker is made to return 00:00, which the Alarm tap is expected to refuse with
            // an alert and no notification.
            Fresh(("pickerTime", "00:00"));
            Do("tap Alarm");
            Assert.Contains("ALERT Time", Said);
            Assert.DoesNotContain("NOTIFICATION", Said);
            OnLoop(() =>
            {
                // A stored alarm at 00:00 is then reloaded; loadData is expected to clear
                // IsAlarmSet and hide the alarm banner.
                Application.Current.Properties["IsAlarmSet"] = true;
                Application.Current.Properties["AlarmTime"] = "00:00";
                MainSnap.loadData();
            });
            Assert.False((bool)Application.Current.Properties["IsAlarmSet"]);
            Assert.False(MainSnap.FindByName<VisualElement>("AlarmBG").IsVisible);
        }

        [Fact]
        public void Auto_parking_saves_only_for_the_chosen_device_when_switched_on()
        {
            // One connection arrives while auto parking is on, the other after it is switched off;
            // neither may save a parking or notify.
            Fresh();
            FeatureTests.EnableAutoParking(true);
            Do("bluetooth 66:77:88:99:AA:BB");
            FeatureTests.EnableAutoParking(false);
            Do("bluetooth 00:11:22:33:44:55");
            Assert.Null(DataManager.Instance.getLastParking());
            Assert.DoesNotContain("NOTIFICATION", Said);
        }

        [Fact]
        public void History_keeps_a_row_unless_the_delete_is_confirmed()
        {
            // alertAnswer false makes the delete confirmation answer no.
            Fresh(("alertAnswer", false));
            Park("Kept", DateTime.Now);
            Do("menu");
            Do("tap History");
            // A 100 ms press is too short to ask; the 800 ms press asks, and declining keeps the
            // row.
            Do("press HistoryListView 100");
            Assert.DoesNotContain("ALERT", Said);
            Do("press HistoryListView 800");
            Assert.Contains("ALERT Delete", Said);
            Assert.Contains("Kept", Do("wait 500"));
        }

        [Fact]
        public void History_row_without_location_alerts()
        {
            Fresh(("latitude", null));
            Do("tap Camera");
            Do("wait 2500");
            Do("tap Save");
            Do("menu");
            Do("tap History");
            // The screen line holding the no-location text is found, and its first two characters
            // are dropped to get the text that tap accepts.
            var row = Do("wait 500").Split(Environment.NewLine).Single(line => line.Contains("No attached location.")).Substring(2);
            Do("tap " + row);
            Assert.Contains("ALERT No Location", Said);
        }

        [Theory]
        [InlineData(2048, 1024, 1, 1024, 512)]
        [InlineData(800, 600, 1, 800, 600)]
        [InlineData(2048, 1024, 6, 512, 1024)]
        public async System.Threading.Tasks.Task Saved_photo_is_scaled_down_to_1024_and_turned_upright(int width, int height, byte orientation, double savedWidth, double savedHeight)
        {
            // A blank bitmap of the given size is encoded as a JPEG at quality 90.
            using var bitmap = new SKBitmap(width, height);
            var jpeg = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
            // An EXIF block with only the orientation, after the start-of-image marker, as a camera writes it.
            var exif = new byte[] { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8,
                0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, orientation, 0, 0, 0, 0, 0, 0 };
            // The block is spliced in after the first two bytes of the encoded JPEG.
            using var stream = new MemoryStream(jpeg.Take(2).Concat(exif).Concat(jpeg.Skip(2)).ToArray());
            var files = DependencyService.Get<ISaveAndLoad>();
            await files.SaveImageAsync("rule.jpg", stream);
            // For 2048 by 1024 the long side is scaled to 1024 (1024 by 512); 800 by 600 stays;
            // orientation 6 is expected to swap the sides to 512 by 1024.
            Assert.Equal(new Size(savedWidth, savedHeight), files.GetImageSize("rule.jpg"));
        }
    }
}
