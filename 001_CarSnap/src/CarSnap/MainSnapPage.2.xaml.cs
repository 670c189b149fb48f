using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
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
                    case CustomTabButtonState.Disable:
                        icon.Foreground = Color.FromHex("#e4eaf0");
                        label.TextColor = Color.FromHex("#e4eaf0");
                        break;
                }
            }
        }


    }
}
