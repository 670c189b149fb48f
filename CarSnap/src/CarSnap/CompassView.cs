/*
 * Draws a compass dial whose inner layer turns with the device heading and whose needle image
 * points toward a destination, and keeps asking for the position while active. Compass readings
 * arrive in OnCompassChanged and are averaged, and a loop started by IsActive reschedules itself
 * to turn compassBodyLayout about once a second. Position fixes come from LocationHandler
 * callbacks and from Geolocator.PositionChanged, and both go through updateCurentPosition, which
 * sets the needle angle and the distance text. Setting IsActive to true starts the compass, the
 * loop and location polling. Setting it to false cancels tokenRotate, which ends the loop and any
 * pending poll, and stops the compass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Compass.Abstractions;
using Xamarin.Forms.Maps;
using MyGeolocation;
using Position = Xamarin.Forms.Maps.Position;
namespace CarSnap
{
    // Inside the namespace, so the type RoundedBoxView is found before the namespace of that name.
    using RoundedBoxView.Forms.Plugin.Abstractions;

    public class CompassView:IGetLocationCallback
    {
        private Image compassBg;
        private Image compassGauge;

        public Label compassMessage;
        public Label locationNotFoundMsg;
        private  ICompass compass;

        /// <summary>
        /// Latest target rotation (360 minus heading), plus the sum and count of readings since the
        /// last loop pass; rotateCompass turns these into avgDegree and resets them.
        /// </summary>
        private double lastRotate = 0;
        private double totalRotateDegree = 0;
        private int totolRotateCount=0;
        private int avgDegree = 0;
        /// <summary>
        /// Shared by the rotate loop and ReGetLocation; it is cancelled and replaced each time
        /// IsActive goes from true to false, so a later activation starts with an uncancelled
        /// token.
        /// </summary>
        private CancellationTokenSource tokenRotate = new CancellationTokenSource();

        /// <summary>
        /// The destination stays at 0,0 until setDestPosition is called, and bearing and distance
        /// are measured against it.
        /// </summary>
        private double destLat = 0;
        private double destLng = 0;
        private double currentLat = 0;
        private double currentLng = 0;

        IGeolocator _geolocator;
        private readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();
        private bool _isActive = false;

      
        public CompassView()
        {


            // Outer 360x360 container; only compassBodyLayout inside it rotates, while the top
            // image, message and not-found label stay fixed above it.
            compassLayout = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 360,
                HeightRequest = 360
            };
            compassBodyLayout = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 360,
                HeightRequest = 360
            };


            compassBg = new Image{
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            // Position is proportional and size absolute, so the background is centred at 280
            // units square.
            AbsoluteLayout.SetLayoutBounds(compassBg, new Rectangle(0.5, 0.5, 280, 280)); 
            AbsoluteLayout.SetLayoutFlags(compassBg, AbsoluteLayoutFlags.PositionProportional);
            compassBg.Opacity = 1;
            compassBg.Source = ImageSource.FromFile("compass_bg.png");
            compassBodyLayout.Children.Add(compassBg);


            compassGauge = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            AbsoluteLayout.SetLayoutBounds(compassGauge, new Rectangle(0.5, 0.5, 240, 240));
            AbsoluteLayout.SetLayoutFlags(compassGauge, AbsoluteLayoutFlags.PositionProportional);
            compassGauge.Source = ImageSource.FromFile("compass_gauge.png");
            compassBodyLayout.Children.Add(compassGauge);

            compassLayout.Children.Add(compassBodyLayout);
            Image compassTop = new Image();
           
            AbsoluteLayout.SetLayoutBounds(compassTop, new Rectangle(0.5, 0.5, 64, 64));
            AbsoluteLayout.SetLayoutFlags(compassTop, AbsoluteLayoutFlags.PositionProportional);
            compassTop.Source = ImageSource.FromFile("compass_topup.png");

            compassLayout.Children.Add(compassTop);

            RoundedBoxView compassMessageBg = new RoundedBoxView();
            compassMessageBg.CornerRadius = 13;
            AbsoluteLayout.SetLayoutBounds(compassMessageBg, new Rectangle(0.5, 0.02, 100, 26));
            AbsoluteLayout.SetLayoutFlags(compassMessageBg, AbsoluteLayoutFlags.PositionProportional);
            compassMessageBg.BackgroundColor = Color.FromHex("#7e8891");
            compassLayout.Children.Add(compassMessageBg);

           
           

            compassMessage = new Label();

            AbsoluteLayout.SetLayoutBounds(compassMessage, new Rectangle(0.5, 0, 160, 40));
            AbsoluteLayout.SetLayoutFlags(compassMessage, AbsoluteLayoutFlags.PositionProportional);
            compassMessage.FontSize = 16;
            compassMessage.TextColor = Color.White;
            compassMessage.HorizontalTextAlignment = TextAlignment.Center;
            compassMessage.VerticalTextAlignment = TextAlignment.Center;
            compassLayout.Children.Add(compassMessage);

           
            // Covers the whole 360x360 area and starts visible; only OnGetLocationSuccess hides
            // it.
            locationNotFoundMsg = new Label();
            AbsoluteLayout.SetLayoutBounds(locationNotFoundMsg, new Rectangle(0.5, 0.5, 360, 360));
            AbsoluteLayout.SetLayoutFlags(locationNotFoundMsg, AbsoluteLayoutFlags.PositionProportional);
            locationNotFoundMsg.BackgroundColor = Color.FromHex("#e4eaf0");
            locationNotFoundMsg.FontSize = 16;
            locationNotFoundMsg.TextColor = Color.FromHex("#7e8891");
            locationNotFoundMsg.HorizontalTextAlignment = TextAlignment.Center;
            locationNotFoundMsg.VerticalTextAlignment = TextAlignment.Center;
            locationNotFoundMsg.Text = "LOCATION NOT FOUND!" + Environment.NewLine + Environment.NewLine + "Please turn on Location Service.";
            locationNotFoundMsg.IsVisible = true;
            compassLayout.Children.Add(locationNotFoundMsg);


            compassLayout.IsVisible = true;

            // Live fixes bypass LocationHandler, and the text set here replaces the distance text
            // that updateCurentPosition has just written.
            Geolocator.PositionChanged += (s, e) =>
            {
               
                updateCurentPosition(e.Position.Latitude, e.Position.Longitude);

                
                compassMessage.Text = "Degree:" + (int)compassGauge.Rotation + "Last position : " + e.Position.Latitude +":"+ e.Position.Longitude;
               
            };
        }

        public AbsoluteLayout compassLayout { get; set; }
        public AbsoluteLayout compassBodyLayout { get; set; }

        private void OnCompassChanged(object sender, CompassChangedEventArgs e)
        {
           
            // The dial turns opposite to the heading, so heading 90 gives rotation 270.
            lastRotate = 360 - e.Heading;
            totolRotateCount++;
            totalRotateDegree += lastRotate;

        }

        private void RunCompass()
        {
            // Any exception, such as a null result when no ICompass is registered, is swallowed
            // and the dial simply stops updating.
            try
            {
                compass = DependencyService.Get<ICompass>();
                // Removing before adding keeps repeated calls from OnAppearing and IsActive from
                // registering the handler twice.
                compass.CompassChanged -= OnCompassChanged;
                compass.CompassChanged += OnCompassChanged;
                compass.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs only while active: after a 300 ms pause the body layout's visibility is toggled to
        /// make it redraw, then the compass is restarted.
        /// </summary>
        public async void OnAppearing()
        {
            
            if(_isActive)
            {
                await Task.Delay(300);

                compassBodyLayout.IsVisible = false;
                compassBodyLayout.IsVisible = true;
                RunCompass();
            }
           
        }

        public  void OnDisAppearing()
        {
           // Stop is tried only while active, and any exception from it is ignored.
           if(_isActive)
            {
                try
                {
                    compass.Stop();

                }
                catch
                {
                }
            }
         
        }

        async void StartRotate(CancellationToken token)
        {
            // The 1 ms delay yields so the IsActive setter finishes and sets _isActive before the
            // loop's first pass; a token that is already cancelled keeps rotateCompass from being
            // reached.
            await Task.Delay(1, token);
            rotateCompass(token);

        }

        async void rotateCompass(CancellationToken token)
        {
            try
            {
                compassLayout.CancelAnimations();
                int nowDegree = (int)lastRotate;
                // A gap over 200 degrees means the dial crosses the 0/359 seam. At Rotation 350
                // with nowDegree 10, it turns to 359, jumps to 0, then turns to 10, which sweeps
                // 20 degrees instead of 340 backwards.
                if (Math.Abs(compassBodyLayout.Rotation - lastRotate) > 200 )
                {  if(compassBodyLayout.Rotation > nowDegree)
                    {
                        await compassBodyLayout.RotateTo(359, 50);
                        compassBodyLayout.Rotation = 0;
                        await compassBodyLayout.RotateTo(nowDegree, 50);
                    }else
                    {
                        await compassBodyLayout.RotateTo(0, 50);
                        compassBodyLayout.Rotation = 359;
                        await compassBodyLayout.RotateTo(nowDegree, 50);
                    }
                   
                }
                else
                {
                    // The normal case eases to avgDegree, which is the average from the previous
                    // pass, not the latest reading.
                    await compassBodyLayout.RotateTo(avgDegree, 100);
                }

                // A pass with zero readings leaves avgDegree unchanged; the sums are then cleared
                // for the next one-second window.
                if (totolRotateCount > 0)
                    avgDegree = (int)(totalRotateDegree / totolRotateCount);
                totalRotateDegree = 0;
                totolRotateCount = 0;
                await Task.Delay(1000);
                // The loop recurses only while active and uncancelled, so IsActive = false ends it
                // after the current pause.
                if (this._isActive && !token.IsCancellationRequested)
                {
                   
                    rotateCompass(token);
                     
                }
            }
            catch (Exception e)
            {
                // On any failure the loop waits and retries under the same conditions instead of
                // stopping.
                await Task.Delay(1000);
                if (_isActive && !token.IsCancellationRequested)
                {
                    
                    rotateCompass(token);
                }
                
            }

        }

        public void setDestPosition(double lat, double lng)
        {
            destLat = lat;
            destLng = lng;
        }

        public void updateCurentPosition(double lat, double lng)
        {
            // Flat approximation: atan2 of the longitude difference over the latitude difference
            // gives degrees clockwise from north. A destination due east (latDiff 0, lngDiff > 0)
            // gives 90, and the needle rotates relative to the body layout.
            double latDiff = destLat - lat;
            double lngDiff = destLng - lng;
            double radianTotal = Math.Atan2(lngDiff, latDiff);
            double totalDegree = radianTotal * (180 / Math.PI);
            compassGauge.Rotation = totalDegree;

            double distanceKm = getDistanceFromLatLonInKm(lat, lng, destLat, destLng);

            // Kilometres are converted to feet and rounded to a whole number: 1.5 km gives
            // 1.5*1000*3.28084 = 4921 ft.
            compassMessage.Text = string.Format("{0:0}", (distanceKm * 1000 * 3.28084)) + " ft.";
        }

      

        /// <summary>
        /// Each success hides the not-found label and schedules the next fetch, so fixes keep
        /// coming about every two seconds while active.
        /// </summary>
        public void OnGetLocationSuccess(Position position)
        {
         
            updateCurentPosition(position.Latitude, position.Longitude);
            
            locationNotFoundMsg.IsVisible = false;
            ReGetLocation();
        }

        public void OnGetLocationFailure(Exception e)
        {
            // A failure retries the same way but leaves the not-found label as it is.
            ReGetLocation();
        }

        async void ReGetLocation()
        {
            if (_isActive)
            {
                // The token is taken before the wait, so a deactivation during the 2 s delay
                // cancels this source and the poll is dropped; the replacement source created by
                // IsActive does not revive it.
                var token = tokenRotate.Token;
                await Task.Delay(2000);
                if (!token.IsCancellationRequested)
                    LocationHandler.Instance.GetPosition(this);
            }
        }

        /// <summary>
        /// Haversine great-circle distance on a 6371 km sphere: a is the squared half-chord and c
        /// the central angle in radians. For example, one degree of latitude gives about 111.2 km.
        /// </summary>
        double getDistanceFromLatLonInKm(double lat1, double lon1, double lat2, double lon2)
        {

            int R = 6371;// Radius of the earth in km
            double dLat = deg2rad(lat2 - lat1);  // deg2rad below
            double dLon = deg2rad(lon2 - lon1);
            double a =
              Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
              Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) *
              Math.Sin(dLon / 2) * Math.Sin(dLon / 2)
              ;
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            double d = R * c; // Distance in km
            return d;

        }

        double deg2rad(double deg)
        {
            return deg * (Math.PI / 180);
        }




        /// <summary>
        /// Resolved on first use, which happens in the constructor, and cached after that.
        /// </summary>
        IGeolocator Geolocator
        {
            get
            {
                if (_geolocator == null)
                {
                    _geolocator = DependencyService.Get<IGeolocator>();
                }
                return _geolocator;
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Visibility follows the value on every set, but the start and stop work runs only
                // when the state actually changes.
                compassLayout.IsVisible = value;

                if (value)
                {
                    if (!_isActive)
                    {
                        // Starts the first location request; later requests come from
                        // ReGetLocation.
                        LocationHandler.Instance.GetPosition(this);
                        try
                        {
                            RunCompass();
                        }
                        catch
                        {
                        }

                        StartRotate(tokenRotate.Token);
                    }
                }
                else
                {
                    if (_isActive)
                    {

                        // Cancelling ends the rotate loop and any pending ReGetLocation, and a
                        // fresh source is made at once for the next activation.
                        compassLayout.CancelAnimations();
                        tokenRotate.Cancel();
                        tokenRotate = new CancellationTokenSource();
                        try
                        {
                            compass.Stop();
                        }
                        catch
                        {
                        }

                    }
                }

                // Assigned last, after the loop is started; the first rotate pass and later polls
                // read it asynchronously.
                _isActive = value;

            }
        }

    }
}
