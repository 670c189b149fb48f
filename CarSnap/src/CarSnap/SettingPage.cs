/*
 * A settings page with one switch whose state is kept in Application.Current.Properties under
 * "IsAutoOpenCamera". The constructor restores the saved value, and the toggle handler stores and
 * saves it.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Platform.Services.Media;

namespace CarSnap
{
    public partial class SettingPage : ContentPage
    {
        IMediaPicker _mediaPicker;
        readonly TaskScheduler _scheduler = TaskScheduler.FromCurrentSynchronizationContext();
        public SettingPage()
        {
            Title = "Setting"; // Title for controller page

            InitializeComponent();

            // On first run the key is absent and the switch keeps its XAML default. The value is
            // stored as a bool, so ToString then Parse round-trips as "True" or "False".
            if (Application.Current.Properties.ContainsKey("IsAutoOpenCamera")) {
                AutoCamSW.IsToggled = Boolean.Parse(Application.Current.Properties["IsAutoOpenCamera"].ToString());
            }
           
        }

        void OnAutoCamSwitchToggled(object sender, EventArgs args)
        {
			Application.Current.Properties["IsAutoOpenCamera"] = AutoCamSW.IsToggled;
			// Not awaited; the handler returns before the save finishes.
			Application.Current.SavePropertiesAsync();        
        }
    }
}
