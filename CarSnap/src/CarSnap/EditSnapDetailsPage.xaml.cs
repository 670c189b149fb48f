/*
 * Builds one parking record from a photo, the current position and its address, and the floor,
 * zone and note fields. The constructor asks LocationHandler for the position, with this page as
 * callback. A position that is found starts the address lookup, and any failure puts the failure
 * text in both the label and the field. Photos from the XLabs media picker are saved to one fixed
 * file and shown from it. Saving passes everything to DataManager, sends LocationSavedMessage,
 * reloads the main page and pops this page.
 */
using System;
using System.Threading.Tasks;
using Backgrounding.Messages;
using IServices;
using MyGeolocation;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Media;
using Position = Xamarin.Forms.Maps.Position;

namespace CarSnap
{
    /// <summary>
    /// Snaps a parking: the photo, the position and address, floor, zone and note, saved as a
    /// Manual parking. The main page reloads when it is saved.
    /// </summary>
    public partial class EditSnapDetailsPage : ContentPage, IGetLocationCallback, IGetAddressCallback
    {
        /// <summary>
        /// One fixed name, so each new photo overwrites the last one.
        /// </summary>
        const string ImageFileName = "testSaveImage.jpg";
        const string LocationFailureText = "Couldn't load location.";

        readonly MainSnapPage _mainSnapPage;
        // Stays (0,0), which the pages read as no location, until a position is found.
        Position _position;
        /// <summary>
        /// What is saved as the address until a lookup succeeds.
        /// </summary>
        string _address = LocationFailureText;
        /// <summary>
        /// Passed to saveParkingInfo; it becomes true only once a photo has been written.
        /// </summary>
        bool _isAttachedPhoto;
        /// <summary>
        /// Set as soon as the camera opens, so OnAppearing does not reopen it when the page shows
        /// again after the camera closes.
        /// </summary>
        bool _isCameraOpened;

        public EditSnapDetailsPage(MainSnapPage mainSnapPage)
        {
            InitializeComponent();
            _mainSnapPage = mainSnapPage;
            LocationHandler.Instance.GetPosition(this);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The stored value is turned into text and parsed, so both a bool and the text "True"
            // work; any other text makes bool.Parse throw.
            if (!_isCameraOpened && Application.Current.Properties.ContainsKey("IsAutoOpenCamera") && bool.Parse(Application.Current.Properties["IsAutoOpenCamera"].ToString()))
            {
                await TakePhoto();
            }
        }

        async void OnTakePhotoClicked(object sender, EventArgs args)
        {
            await TakePhoto();
        }

        async Task TakePhoto()
        {
            _isCameraOpened = true;
            IMediaPicker mediaPicker = Resolver.Resolve<IDevice>().MediaPicker;
            ISaveAndLoad saveAndLoad = DependencyService.Get<ISaveAndLoad>();
            try
            {
                MediaFile photo = await mediaPicker.TakePhotoAsync(new CameraMediaStorageOptions());
                // The photo's stream is disposed once the image has been saved.
                using (var stream = photo.Source)
                {
                    await saveAndLoad.SaveImageAsync(ImageFileName, stream);
                }
                // Reached only after saving succeeds; a cancelled or unreadable photo leaves the
                // previous state as it was.
                _isAttachedPhoto = true;
                SnapImage.Source = saveAndLoad.GetImage(ImageFileName);
            }
            catch (OperationCanceledException)
            {
                // The user closed the camera without a photo.
            }
            catch (System.IO.IOException)
            {
                // The photo could not be read: none is attached.
            }
        }

        async void OnSaveClicked(object sender, EventArgs args)
        {
            // An empty zone is saved as "-", while an empty floor or note is saved as an empty
            // string.
            string zone = string.IsNullOrEmpty(ZoneEntry.Text) ? "-" : ZoneEntry.Text;
            // Saves whatever is there at the time, so a save before the position arrives stores
            // (0,0) and the failure text.
            DataManager.Instance.saveParkingInfo(FloorEntry.Text ?? string.Empty, zone, _address, DateTime.Now, _isAttachedPhoto, ParkingSaveType.Manual, _position, NoteEntry.Text ?? string.Empty);
            MessagingCenter.Send(new LocationSavedMessage(), "LocationSavedMessage");
            // The main page reloads after the save, so the new record appears when this page is
            // popped.
            _mainSnapPage.loadData();
            await Navigation.PopAsync();
        }

        public void OnGetLocationSuccess(Position position)
        {
            _position = position;
            // The address is looked up only once a position is known; its result comes back
            // through the address callbacks.
            LocationHandler.Instance.getAddress(this, position);
        }

        public void OnGetLocationFailure(Exception e)
        {
            // A failed location shows the same text as a failed address lookup, and the position
            // stays (0,0).
            OnGetAddressFailure(e);
        }

        public void OnGetAddressSuccess(string address)
        {
            _address = address;
            LocationLabel.Text = address;
        }

        public void OnGetAddressFailure(Exception e)
        {
            _address = LocationFailureText;
            LocationLabel.Text = LocationFailureText;
        }
    }
}
