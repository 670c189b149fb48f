/*
 * Shows the newest parking record stored in Realm: floor and zone badges, place text, note, photo,
 * a map pin and a compass pointing back to the car, with a three-button tab bar to switch between
 * them. loadData rebuilds the tab bar, reads the newest ParkingLog, enables only the tabs that
 * have data and picks which tab to show. reloadLabel reruns it each time the page appears and a
 * different newest record exists. Application.Current.Properties persists the alarm flag, the
 * alarm time and the last chosen tab across runs. A toolbar alarm schedules or cancels one local
 * notification, and the share and open-location actions pass the saved coordinates to other apps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using IService;
using IServices;
using XLabs.Ioc;
using XLabs.Platform.Device;
using Realms;
using MyGeolocation;
using Plugin.Share.Abstractions;
using Plugin.Share;
using Plugin.LocalNotifications;
using Rg.Plugins.Popup.Extensions;
using FFImageLoading.Transformations;
using FFImageLoading.Work;

namespace CarSnap
{
    public partial class MainSnapPage : ContentPage
    {
        /// <summary>
        /// Set only when the camera button opens the edit page; loadData clears it so the edit page
        /// is built again on the next open.
        /// </summary>
        EditSnapDetailsPage _editSnapDetailsPage;

        // Tab menu displayed.
        Dictionary<CustomTabButtonType, CustomTabButton> CustomTabs = new Dictionary<CustomTabButtonType, CustomTabButton>();
        bool isTaskPhoto = false;
        /// <summary>
        /// The record loadData last displayed; reloadLabel compares the newest stored record
        /// against it to choose between a full reload and a label refresh.
        /// </summary>
        ParkingLog _curParkingInfo;
        CompassView compassView;
        bool isAlarmSet;
        /// <summary>
        /// Held in a field so the same delegate instance can be detached and reattached around
        /// programmatic changes to the time picker.
        /// </summary>
        PropertyChangedEventHandler AlarmTimePropertyChanged;

        bool _isBusy;
        /// <summary>
        /// Raises the change notification by name so bindings against this page (it is its own
        /// BindingContext) pick up the new value.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        IGeolocator _geolocator;
        IGeolocator Geolocator
        {
            // Resolved on first use and then cached in _geolocator.
            get { return _geolocator ?? (_geolocator = DependencyService.Get<IGeolocator>()); }
        }

        public MainSnapPage()
        {
            InitializeComponent();
            BindingContext = this;

            bool isGeoEnabled = Geolocator.IsGeolocationAvailable;

            // Applied to every image FFCarSnapImage loads, including the placeholder.
            FFCarSnapImage.Transformations = new List<ITransformation>() { new CropTransformation(1, 0, 0, 1, 1) };

            isAlarmSet = false;
            AlarmTimePropertyChanged = OnAlarmTimePicker_PropertyChanged;

            // The alarm button's first tap opens the time picker; the next tap, after an alarm is
            // stored, offers to cancel it.
            ToolbarItems.Add(new ToolbarItem("Alarm", "alarm_icon.png", async () => {
                // The persisted flag wins over the in-memory one, because the alarm can be set or
                // cleared elsewhere in this page and then saved.
                if(Application.Current.Properties.ContainsKey("IsAlarmSet"))
                {
                    isAlarmSet = bool.Parse(Application.Current.Properties["IsAlarmSet"].ToString());
                }

                ILocalNotifications local = Xamarin.Forms.DependencyService.Get<ILocalNotifications>();
                if (isAlarmSet)
                {
                    bool res = await DisplayAlert("Cancel Reminder", "Are you sure to cancel parking reminder.", "Yes", "No");
                    if (res == true)
                    {
                        // Notification id 0 is the same id OnAlarmTimePicker_PropertyChanged
                        // schedules with, so this removes the single pending reminder.
                        local.Cancel(0);
                        HideAlarm();
                    }
                }
                else
                {
                    // The handler is detached while the default time is assigned, because the
                    // assignment would otherwise raise a Time change and schedule a reminder
                    // before the user picks anything.
                    AlarmTime.PropertyChanged -= AlarmTimePropertyChanged;
                    // Starts the picker one hour ahead; for example at 14:20 it shows 15:20.
                    AlarmTime.Time = DateTime.Now.AddHours(1).TimeOfDay;
                    // Unfocus then Focus makes the picker open again even if it still had focus
                    // from an earlier tap.
                    AlarmTime.Unfocus();
                    AlarmTime.Focus();
                    AlarmTime.PropertyChanged += AlarmTimePropertyChanged;
                }
            },ToolbarItemOrder.Default,0));

            ToolbarItems.Add(new ToolbarItem("Share", "share_icon.png", () => {
                ShareLocation();
            }, ToolbarItemOrder.Default, 0));

            // Must exist before loadData, which gives it the destination coordinates and toggles
            // IsActive through ActiveTab.
            compassView = new CompassView();
            CompassLayout.Children.Add(compassView.compassLayout);
            compassView.IsActive = false;

            loadData();
            if (Device.OS == TargetPlatform.Android)
            {
                try
                {
                    IDevice device = Resolver.Resolve<IDevice>();
                    // Takes the number before the first dot of the firmware version, so "4.4.2"
                    // gives 4 and hides the label. Any parse or resolve failure is swallowed and
                    // leaves the label shown.
                    int kitkat_num = int.Parse(device.FirmwareVersion.Split('.')[0]);
                    if(kitkat_num <= 4)
                    {
                        // Version KitKat and below, Disable New Parking label
                        NewParkingLabel.IsVisible = false;
                    }
                }
                catch{}
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Forwarded so the compass can start its own work while the page is visible;
            // OnDisappearing forwards the matching stop.
            compassView.OnAppearing();
            // Called on every appearance, so returning from the edit page shows a newly saved
            // record.
            reloadLabel();
        }

        protected override void OnDisappearing()
        {
            compassView.OnDisAppearing();
            base.OnDisappearing();
        }

        async void reloadLabel()
        {
            try
            {
                // First throws when the table is empty; the catch below swallows it and the page
                // keeps its current content.
                ParkingLog latestParkingLog = Realm.GetInstance().All<ParkingLog>()
                                                    .OrderByDescending(o => o.snapDate)
                                                    .First();
                if (latestParkingLog != null)
                {
                    // A different newest record means something was saved since the last load, so
                    // the whole page and the tab bar are rebuilt.
                    if (!latestParkingLog.Equals(_curParkingInfo))
                    {
                        // Update parking info
                        loadData();
                    }
                    else
                    {
                        // Only refresh floor and zone labels
                        await Task.Delay(1);
                        // Both labels are hidden first and shown again below only when their value
                        // is neither empty nor "-".
                        FloorLabel.IsVisible = false;
                        ZoneLabel.IsVisible = false;
                        await Task.Delay(1);

                        // "-" is treated the same as an empty value, meaning no floor was entered.
                        if (latestParkingLog.snapFloor != string.Empty && latestParkingLog.snapFloor != "-")
                        {
                            FloorLabel.IsVisible = true;
                        }
                        ZoneLabel.Text = latestParkingLog.snapZone;
                        AbsoluteLayout.SetLayoutFlags(FloorLabel, AbsoluteLayoutFlags.PositionProportional);
                        AbsoluteLayout.SetLayoutBounds(FloorLabel, new Rectangle(0.98, 0.065, 150, 50));

                        if (latestParkingLog.snapZone != string.Empty && latestParkingLog.snapZone != "-")
                        {
                            ZoneLabel.IsVisible = true;
                        }
                        FloorLabel.Text = latestParkingLog.snapFloor;

                        AbsoluteLayout.SetLayoutFlags(FloorLabel, AbsoluteLayoutFlags.PositionProportional);
                        AbsoluteLayout.SetLayoutBounds(FloorLabel, new Rectangle(0.98, 0.065, 150, 50));
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Resets every optional view to hidden, rebuilds the tab bar, then shows only the parts
        /// the newest record has data for. Any failure while reading or parsing falls to the catch,
        /// which shows the no-location text and "-" as the date.
        /// </summary>
        public void loadData()
        {
            IsBusy = false;
            // Cleared so the edit page is built again the next time the camera button opens it.
            _editSnapDetailsPage = null; // will rebuild on edit screen load.

            FloorLabelBG.IsVisible = false;
            FloorLabel.IsVisible = false;
            FloorLabelDM.IsVisible = false;
            ZoneLabel.IsVisible = false;
            ZoneLabelBG.IsVisible = false;
            AlarmBG.IsVisible = false;

            isTaskPhoto = false;
            MapLayout.IsVisible = false;
            FFCarSnapImage.IsVisible = true;
            bool isContainImage = false;
            bool isContainLocation = false;
            NoteLayout.IsVisible = false;

            ISaveAndLoad saveAndLoad = DependencyService.Get<ISaveAndLoad>();
            // Must be cleared before the tabs are rebuilt, because GetCustomTabLayout adds with
            // Dictionary.Add, which throws on a key already present.
            CustomTabs.Clear();
            MenuBar.Children.Clear();
            MenuBar.Children.Add(GetCustomTabLayout(CustomTabButtonType.Location));
            MenuBar.Children.Add(GetCustomTabLayout(CustomTabButtonType.Navigation));
            MenuBar.Children.Add(GetCustomTabLayout(CustomTabButtonType.Photo));

            // Default tab. It is only activated if some later step enables it; with no photo and
            // no location every tab stays disabled and ActiveTab does nothing.
            CustomTabButtonType presentTabId = CustomTabButtonType.Location;
            try {
                
                if (Application.Current.Properties.ContainsKey("IsAlarmSet"))
                {
                    isAlarmSet = bool.Parse (Application.Current.Properties ["IsAlarmSet"].ToString());
                }

                // A stored alarm whose time has already passed today is cleared. For example
                // "08:30" read at 09:00 gives 08:30 today, which is earlier than now, so HideAlarm
                // runs.
                if (isAlarmSet) {
                    string reminderTimeStr = Application.Current.Properties ["AlarmTime"].ToString();
                    AlarmBG.IsVisible = true;
                    AlarmTimeLabel.Text = reminderTimeStr;
                    DateTime reminderDateTime = DateTime.Now;
                    // Expects the "HH:mm" text written by SetTimeAlarm; any other format throws
                    // and falls to the catch.
                    TimeSpan reminderTimeSpan = new TimeSpan(int.Parse(reminderTimeStr.Split(':')[0]),int.Parse(reminderTimeStr.Split(':')[1]),0);
                    reminderDateTime = reminderDateTime.Date + reminderTimeSpan;
                    if (reminderDateTime.CompareTo(DateTime.Now) < 0) {
                        HideAlarm ();
                    }
                }

                ParkingLog lastParkingLog = Realm.GetInstance().All<ParkingLog>()
                               .OrderByDescending(o => o.snapDate)
                               .First();

                // Saved before the null check so reloadLabel compares against exactly what was
                // read here.
                _curParkingInfo = lastParkingLog;
                if (lastParkingLog != null)
                {
                    if (lastParkingLog.snapFloor != string.Empty && lastParkingLog.snapFloor!="-")
                    {
                        FloorLabelBG.IsVisible = true;
                        FloorLabel.IsVisible = true;
                        FloorLabelDM.IsVisible = true;
                    }
                    FloorLabel.Text = lastParkingLog.snapFloor;
                    if (lastParkingLog.snapZone != string.Empty && lastParkingLog.snapZone!="-")
                    {
                        ZoneLabel.IsVisible = true;
                        ZoneLabelBG.IsVisible = true;
                    }

                    if (lastParkingLog.snapPlace!=null && lastParkingLog.snapPlace!=string.Empty)
                    {
                        SnapLocation.Text = lastParkingLog.snapPlace;
                    }
                    else
                    {
                        SnapLocation.Text = "No attached location.";
                    }
                    // The snap date is turned into text and parsed back into a DateTime, then
                    // passed with the current time to Utils.getDiffTimeStr for the date label.
                    SnapDate.Text =Utils.getDiffTimeStr(DateTime.Parse(string.Format("{0}",lastParkingLog.snapDate)),DateTime.Now);
                    ZoneLabel.Text = lastParkingLog.snapZone;

                    if (lastParkingLog.snapNote != string.Empty)
                    {
                        NoteLabel.Text = lastParkingLog.snapNote;
                        NoteLayout.IsVisible = true;
                    }
                    else
                    {
                        NoteLayout.IsVisible = false;
                    }

                    // The photo counts only when the record says one is attached and the fixed
                    // file "testSaveImage.jpg" exists; a record without that file falls back to
                    // the placeholder.
                    if (lastParkingLog.isAttachedPhoto && saveAndLoad.FileExists ("testSaveImage.jpg"))
                    {
                        isContainImage = true;
                    }

                    // A latitude of "0" or empty counts as no saved location.
                    if(lastParkingLog != null && lastParkingLog.snapLatitude != "0" && lastParkingLog.snapLatitude != string.Empty && !lastParkingLog.snapLatitude.Equals(null))
                    {
                        //show map
                        isContainLocation = true;
                        String latitude = lastParkingLog.snapLatitude;
                        String longitude= lastParkingLog.snapLongitude;

                        // The compass needs coordinates, so the Navigation tab moves from disabled
                        // to selectable only when a location exists.
                        CustomTabs[CustomTabButtonType.Navigation].setStatus(CustomTabButtonState.Inactive);
                        compassView.setDestPosition(double.Parse(latitude),double.Parse(longitude));

                    }
                    else
                    {
                        isContainLocation = false;
                    }

                }

                if (isContainLocation)
                {
                    // Pins are cleared first so reloading never leaves the previous record's pin
                    // on the map.
                    MyMap.Pins.Clear();

                    double latitude =  double.Parse(lastParkingLog.snapLatitude);
                    double longitude = double.Parse(lastParkingLog.snapLongitude);

                    Xamarin.Forms.Maps.Position position = new Xamarin.Forms.Maps.Position(latitude, longitude);

                    Xamarin.Forms.Maps.Pin pin = new Xamarin.Forms.Maps.Pin
                    {
                        Type = PinType.Place,
                        Position = position,
                        Label = "Parking Location"
                    };
                    MyMap.Pins.Add(pin);

                    // Centres the map on the car with a 0.2-mile radius.
                    MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(0.2)));

                }

                // Order matters. Photo is picked when an image exists, then Location replaces it
                // when coordinates exist. A record with both opens on Location, and one with only
                // a photo opens on Photo.
                if (isContainImage)
                {
					CustomTabs[CustomTabButtonType.Photo].setStatus(CustomTabButtonState.Inactive);
                    presentTabId = CustomTabButtonType.Photo;
                    FFCarSnapImage.Source = saveAndLoad.GetImage("testSaveImage.jpg");
                }

                if(isContainLocation)
                {
                    CustomTabs[CustomTabButtonType.Location].setStatus(CustomTabButtonState.Inactive);
                    presentTabId = CustomTabButtonType.Location;
                }

                // The tab the user last chose wins over the data-based choice, but only if that
                // tab is selectable for the current record. For example, a saved Navigation choice
                // is ignored when the record has no coordinates.
                if (Application.Current.Properties.ContainsKey("LastAtiveType"))
                {
                    CustomTabButtonType lastActiveTypeBarType = (CustomTabButtonType)Application.Current.Properties["LastAtiveType"];
                    if(CustomTabs[lastActiveTypeBarType].state != CustomTabButtonState.Disable)
                    {
                        presentTabId = lastActiveTypeBarType;
                    }
                }
                ActiveTab(presentTabId);

            }
            catch (Exception e)
            {
                SnapLocation.Text = "No attached location.";
                SnapDate.Text = "-";
            }

            // Runs outside the try, so the placeholder is shown even when loading failed part way.
            if (!isContainImage)
            {
                FFCarSnapImage.Source = ImageSource.FromFile("car_image_place_holder.jpg");
            }
        }


        /// <summary>
        /// Builds a 60x60 cell: icon and label stacked, with a fully transparent button stretched
        /// over the whole cell to catch taps. The button is registered in CustomTabs in the
        /// disabled state, and loadData enables it later.
        /// </summary>
        Layout GetCustomTabLayout(CustomTabButtonType tabbarType)
        {
            CustomTabButton customTabButton = new CustomTabButton();

            AbsoluteLayout absLayout = new AbsoluteLayout();
            absLayout.WidthRequest = 60;
            absLayout.HeightRequest = 60;
            absLayout.HorizontalOptions = LayoutOptions.Start;

            StackLayout stLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            // A zero-height spacer that expands, pushing the icon and label toward the vertical
            // centre.
            BoxView boxView = new BoxView { HeightRequest = 0, VerticalOptions = LayoutOptions.StartAndExpand};
            stLayout.Children.Add(boxView);
            IconView iconView = new IconView
            {
                WidthRequest = 32,
                HeightRequest = 32,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            switch (tabbarType)
            {
                case CustomTabButtonType.Location:
                    iconView.Source = "placeholder.png";
                    break;
                case CustomTabButtonType.Photo:
                    iconView.Source = "picture.png";
                    break;
                case CustomTabButtonType.Navigation:
                    iconView.Source = "navigation.png";
                    break;
            }
            customTabButton.icon = iconView;
            stLayout.Children.Add(iconView);

            var label = new Label
            {
                Text = tabbarType.ToString(),
                TextColor = Color.Default,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 11.0
            };
            stLayout.Children.Add(label);
            customTabButton.label = label;

            AbsoluteLayout.SetLayoutBounds(stLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(stLayout, AbsoluteLayoutFlags.All);
            absLayout.Children.Add(stLayout);

            var button = new Button { Opacity = 0 };
            AbsoluteLayout.SetLayoutBounds(button, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(button, AbsoluteLayoutFlags.All);
            button.Clicked += (sender, e) =>
            {
                // Taps pass true, which is the only way the compass suggestion popup can appear.
                ActiveTab(tabbarType,true);
            };
            absLayout.Children.Add(button);
            customTabButton.button = button;
            customTabButton.setStatus(CustomTabButtonState.Disable);

            CustomTabs.Add(tabbarType, customTabButton);
            return absLayout;
        }

        /// <summary>
        /// Programmatic selection; passes false so activating Navigation from loadData never shows
        /// the popup.
        /// </summary>
        void ActiveTab(CustomTabButtonType tabbarType)
        {

			ActiveTab(tabbarType, false);
			
        }

        /// <summary>
        /// Does nothing for a disabled tab or the tab already active. Otherwise it demotes the
        /// current tab, shows the view for the chosen one, and persists the choice as an int so
        /// loadData can restore it. Any exception is swallowed.
        /// </summary>
        async void ActiveTab(CustomTabButtonType tabbarType,bool isTapButton)
        {
			try {
				CustomTabButton customTabButton = CustomTabs[tabbarType];
				if (customTabButton.state == CustomTabButtonState.Disable || customTabButton.state == CustomTabButtonState.Active)
				{
					// Do nothing
				}
				else
				{
					ClearTabSelected();
					customTabButton.setStatus(CustomTabButtonState.Active);
					switch (tabbarType)
					{
					case CustomTabButtonType.Location:
						MapLayout.IsVisible = true;
						FFCarSnapImage.IsVisible = false;
						// The compass runs only while the Navigation tab is showing.
						compassView.IsActive = false;
						break;
					case CustomTabButtonType.Photo:
						MapLayout.IsVisible = false;
						FFCarSnapImage.IsVisible = true;
						compassView.IsActive = false;
						break;
					case CustomTabButtonType.Navigation:
						MapLayout.IsVisible = false;
						FFCarSnapImage.IsVisible = false;
						compassView.IsActive = true;
						if(isTapButton)
						{
							await ShowCompassSuggestPopup();
						}
						break;
					}

					Application.Current.Properties["LastAtiveType"] = (int)tabbarType;
					// Awaited so the saved tab survives the app closing right after a tap.
					await Application.Current.SavePropertiesAsync();
				}
			}
			catch(Exception e) {}
        }

        async Task ShowCompassSuggestPopup()
        {
            bool isDisableDialogue = false;
            // The popup is skipped only when the stored flag exists and parses as true; a missing
            // flag shows it.
            if (Application.Current.Properties.ContainsKey("IsDisableCompassSuggestDialogue") && bool.Parse(Application.Current.Properties["IsDisableCompassSuggestDialogue"].ToString()))
            {
                isDisableDialogue = true;
            }

            if (!isDisableDialogue)
            {
                CompassSuggestPopupPage compassSuggestPage = new CompassSuggestPopupPage();
                await Navigation.PushPopupAsync(compassSuggestPage);
            }
        }


        /// <summary>
        /// Demotes the active tab to Inactive, not Disable, so it stays selectable.
        /// </summary>
        void ClearTabSelected()
        {
            foreach(KeyValuePair<CustomTabButtonType,CustomTabButton> item in CustomTabs)
            {
                if(item.Value.state == CustomTabButtonState.Active)
                {
                    item.Value.setStatus(CustomTabButtonState.Inactive);
                }
            }
        }

        async void ShareLocation()
        {
            // Reads the record through DataManager rather than Realm directly, and applies the
            // same "0"/empty latitude rule as loadData.
            ParkingLog lastParkingLog = DataManager.Instance.getLastParking();
            if (lastParkingLog != null && lastParkingLog.snapLatitude != "0" && lastParkingLog.snapLatitude != string.Empty && !lastParkingLog.snapLatitude.Equals(null))
            {
                String latitude = lastParkingLog.snapLatitude;
                String longitude = lastParkingLog.snapLongitude;
                // Builds a web map query from the raw latitude and longitude strings, then shares
                // it as text.
                string shareLinkStr = string.Format("https://maps.google.com/maps?q={0},{1}", latitude, longitude);
                await CrossShare.Current.Share("Car Parking Location : " + shareLinkStr, "Parking Location");
            }
            else
            {
                await DisplayAlert("Can't Share.", "No attached location", "OK");
            }
        }

        /// <summary>
        /// Acts only on changes to the Time property; other picker property changes are ignored.
        /// </summary>
        async void OnAlarmTimePicker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName) {
                ILocalNotifications local = Xamarin.Forms.DependencyService.Get <ILocalNotifications>();
                DateTime reminderDateTime = DateTime.Now;
                // Seconds are dropped, and the chosen time is always placed on today's date.
                TimeSpan reminderTimeSpan =  new TimeSpan(AlarmTime.Time.Hours, AlarmTime.Time.Minutes,0);
                reminderDateTime = reminderDateTime.Date + reminderTimeSpan;

                // A time already past today is rejected, not moved to tomorrow, and nothing is
                // scheduled.
                if(reminderDateTime.CompareTo(DateTime.Now) < 0) {
                    await DisplayAlert ("Time", "Please select time more than current time.", "OK", "Cancel");
                } else {
                    // Pads each part to two digits, so 9:05 becomes "09:05", which is the format
                    // loadData splits on ':' when restoring the alarm.
                    string showingHour = AlarmTime.Time.Hours + string.Empty;
                    string showingMin = AlarmTime.Time.Minutes + string.Empty;
                    showingHour = showingHour.PadLeft (2, '0');
                    showingMin = showingMin.PadLeft (2, '0');
                    string showingTimeString = showingHour+":"+showingMin;
                    SetTimeAlarm(showingTimeString);
                    // Uses id 0, the same id the toolbar cancel path removes, so at most one
                    // reminder is pending from this page.
                    local.Show("CarSnap Notification", "Don't forget to get your car now!", 0, reminderDateTime);
                    AlarmBG.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Hides the alarm badge and persists the cleared flag. It does not cancel the notification
        /// itself; callers cancel it first when needed.
        /// </summary>
        void HideAlarm()
        {
            AlarmBG.IsVisible = false;
            Application.Current.Properties["IsAlarmSet"] = false;
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Persists the flag together with the "HH:mm" text so loadData can restore the badge and
        /// check whether the alarm has expired.
        /// </summary>
        void SetTimeAlarm(string pickTime)
        {
            Application.Current.Properties["IsAlarmSet"] = true;
            Application.Current.Properties["AlarmTime"] = pickTime;
            Application.Current.SavePropertiesAsync();
            AlarmTimeLabel.Text = pickTime;
        }

        async void OnBTCameraClicked(object sender, EventArgs args)
        {
            // A fresh edit page is built on each tap and given this page.
            _editSnapDetailsPage = new EditSnapDetailsPage(this);
            await Navigation.PushAsync(_editSnapDetailsPage,false);
        }

        void OnBTOpenLocationClicked(object sender, EventArgs args)
        {

            var lastPosition = DataManager.Instance.getLastParking();
            // Same location test as loadData and ShareLocation; without coordinates, only an alert
            // is shown.
            if (lastPosition != null && lastPosition.snapLatitude != "0" && lastPosition.snapLatitude != string.Empty && !lastPosition.snapLatitude.Equals(null))
            {
                // "latitude,longitude" text used as the destination for the iOS and Windows map
                // URIs.
                string placeLabel = lastPosition.snapLatitude + "," + lastPosition.snapLongitude;
                String latitude = lastPosition.snapLatitude;
                String longitude = lastPosition.snapLongitude;
                String label = "Parking location.";

                switch (Device.OS)
                {
                    case TargetPlatform.iOS:
                        // Opens the platform's maps app with the coordinates URL-encoded as the
                        // driving destination.
                        Device.OpenUri
                            (new System.Uri (string.Format("http://maps.apple.com/?daddr={0}",
                                WebUtility.UrlEncode (placeLabel))));
                        break;
                    case TargetPlatform.Android:
                        // geo URI with a query of the coordinates followed by the label in
                        // parentheses, which Android map apps show on the pin.
                        Device.OpenUri
                            (new Uri (String.Format ("geo:0,0?q={0},{1}({2})", latitude, longitude, label)));
                        break;
                    case TargetPlatform.Windows:
                    case TargetPlatform.WinPhone:
                        // Opens the Windows maps app at the escaped coordinate text; any other
                        // platform falls through the switch and nothing opens.
                        Device.OpenUri
                            (new System.Uri (String.Format ("bingmaps:?where={0}", Uri.EscapeDataString (placeLabel))));
                        break;
                }
            }
            else
            {
                DisplayAlert("No Location", "No attached location", "OK");
                return;
            }
        }

        /// <summary>
        /// Holds one tab's views and its current state. Disable means no data for this record,
        /// Inactive means selectable, and Active means showing.
        /// </summary>
        public class CustomTabButton
        {
            public CustomTabButton()
            {

            }

            public CustomTabButtonState state { get; set; }
            public CustomTabButtonType type { get; set; }
            public Label label { get; set; }
            public Button button { get; set; }
            public IconView icon { set; get; }

            /// <summary>
            /// Stores the state first, because ActiveTab and loadData read it back to decide what
            /// is allowed. It then recolours the icon and label. icon and label must be assigned
            /// before the first call, as GetCustomTabLayout does.
            /// </summary>
            public void setStatus(CustomTabButtonState state)
            {
                this.state = state;
                switch (state)
                {
                    case CustomTabButtonState.Active:
                        icon.Foreground = Color.FromHex("#EC407A");
                        label.TextColor = Color.Default;
                        break;
                    case CustomTabButtonState.Inactive:
                        icon.Foreground = Color.FromHex("#7e8891");
                        label.TextColor = Color.Default;
                        break;
                    // A disabled tab gets its own colour on both the icon and the caption; Active
                    // and Inactive only change the icon colour and leave the caption at the
                    // default.
                    case CustomTabButtonState.Disable:
                        icon.Foreground = Color.FromHex("#e4eaf0");
                        label.TextColor = Color.FromHex("#e4eaf0");
                        break;
                }
            }
        }
    }
}
