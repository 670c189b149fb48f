/*
 * Shows the 20 most recent parking logs from Realm as a list and as lettered pins on a map. The
 * constructor wires the list events, builds the map in code and starts an async load. BindData
 * gives each log a letter code inside a Realm write, pins the logs that have coordinates and
 * centres the map on the newest one that has a location. Selecting a row recentres the map; a long
 * press asks for confirmation, deletes the log and reloads. IsLoading raises a change notification
 * for bindings, because the page is its own BindingContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FFImageLoading.Forms;
using CALVINEX.Gestures;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace CarSnap
{
    public partial class HistoryPage : Xamarin.Forms.ContentPage {
        Map map;
        /// <summary>
        /// Set by both tap and long press; the long-press handler reads it back to choose what to
        /// delete.
        /// </summary>
        ParkingLog _lastSelectedParking;
        bool _isLoading;
        public HistoryPage() {
            InitializeComponent();
            // Bindings in the XAML, such as IsLoading, resolve against this page.
            BindingContext = this;
            IsLoading = true;

            HistoryListView.ItemTapped += OnItemTapped;
            HistoryListView.ItemSelected += OnItemSelected;
            HistoryListView.LongPressing += OnItemLongPressed;

            map = new Map();
            MapContainer.Children.Add(map);

            // Not awaited, so the constructor returns before any data is bound.
            LoadData();
        }
        async void LoadData() {

            // IsLoading stays true through the 300 ms delay and the bind, so anything bound to it
            // shows until the list is filled.
            await Task.Delay(300);
            await BindData();
            IsLoading = false;
        }
        async Task BindData() {
            // load from db
            var db = Realm.GetInstance();
            // Sorted newest first and capped at 20 rows, so the letter index below stays within A
            // to T.
            IEnumerable<ParkingLog> parkingLogs = db.All<ParkingLog>().OrderByDescending(o => o.snapDate).ToArray().Take(20);

            if (parkingLogs.ToList().Count > 0) {
                char[] alpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

                map.IsShowingUser = true;
                map.HeightRequest = 240;
                map.WidthRequest = 320;
                map.VerticalOptions = LayoutOptions.FillAndExpand;
                map.Pins.Clear();

                int i = 0;
                bool isSetLastPosition = false;
                // Used only when no log has a location; otherwise it is replaced by the newest
                // located log.
                Position lastPosition = new Position(37, -122);
                // Setting snapHistoryCode changes managed Realm objects, so the loop must run
                // inside a write transaction.
                db.Write(() => {
                    foreach (ParkingLog log in parkingLogs.ToList()) {
                        log.snapHistoryCode = alpha [i].ToString();
                        // Logs with latitude "0" or empty get no pin but still get a letter and a
                        // list row.
                        if (log.snapLatitude != "0"
                            && log.snapLatitude != string.Empty
                            && !log.snapLatitude.Equals(null)) {
                            var pos = new Position(double.Parse(log.snapLatitude), double.Parse(log.snapLongitude));
                            var pin = new Pin {
                                Type = PinType.SavedPin,
                                Position = pos,
                                Label = log.snapHistoryCode,
                                Address = string.Empty
                            };
                            map.Pins.Add(pin);

                            // Because the order is newest first, the first located log becomes the
                            // map centre.
                            if (!isSetLastPosition) {
                                lastPosition = pos;
                                isSetLastPosition = true;
                            }
                        }
                        // Counts every log, located or not, so letters match list positions: if
                        // the second log has no location, the third is still "C".
                        i++;
                    }
                });

                HistoryListView.ItemsSource = parkingLogs;

                // Shows a 2-mile radius around the chosen centre.
                map.MoveToRegion(MapSpan.FromCenterAndRadius(lastPosition, Distance.FromMiles(2)));
                map.IsVisible = true;
                NoHistoryLabel.IsVisible = false;
            } else {
                // Empty result: the map is hidden and the "no history" label is shown.
                HistoryListView.ItemsSource = parkingLogs;
                map.IsVisible = false;
                NoHistoryLabel.IsVisible = true;
            }
        }
        void OnItemTapped(object sender, ItemTappedEventArgs e) {
            _lastSelectedParking = e.Item as ParkingLog;
        }
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
            var item = e.SelectedItem as ParkingLog;
            if (item != null) {
                if (item.snapLatitude != "0"
                   && item.snapLatitude != string.Empty
                   && !item.snapLatitude.Equals(null)) {
                    var pos = new Position(double.Parse(item.snapLatitude), double.Parse(item.snapLongitude));
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, Distance.FromMiles(2)));
                } else {
                    DisplayAlert("No Location", "No attached location", "OK");
                }
            }

            // Clearing the selection lets the same row be chosen again; the resulting null
            // selection event is ignored by the null check.
            HistoryListView.SelectedItem = null;
        }

        async void OnItemLongPressed(object sender, LongPressEventArgs e) {
            _lastSelectedParking = e.Item as ParkingLog;
            bool answer = await DisplayAlert("Delete", "Do you want to delete this item?", "Yes", "No");

            if (answer && _lastSelectedParking != null) {
                // delete data item from Realm
                var db = Realm.GetInstance();
                db.Write(() => {
                    // Realm requires removals to happen inside a write transaction.
                    db.Remove(_lastSelectedParking);
                });

                // Reloading reassigns letters, so the codes of the remaining logs can shift after
                // a delete.
                LoadData();
            }
        }

        public bool IsLoading {
            get {
                return _isLoading;
            }
            set {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }
    }
}
