/*
 * Shows a message with two buttons. OK only closes the popup. The other stores true under
 * IsDisableCompassSuggestDialogue in the application properties, saves them and then closes.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace CarSnap
{
    /// <summary>
    /// Suggests the compass on the first tap on Navigation; the user can turn it off for good.
    /// </summary>
    public class CompassSuggestPopupPage : PopupPage
    {
        public CompassSuggestPopupPage()
        {
            var okButton = new Button { Text = "OK" };
            okButton.Clicked += async (sender, e) => await Navigation.PopPopupAsync();

            var disableButton = new Button { Text = "Don't show again" };
            disableButton.Clicked += async (sender, e) =>
            {
                Application.Current.Properties["IsDisableCompassSuggestDialogue"] = true;
                // Saved before closing, so the choice survives even if the app ends right after.
                await Application.Current.SavePropertiesAsync();
                await Navigation.PopPopupAsync();
            };

            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 20,
                Children =
                {
                    new Label { Text = "Follow the compass to your car: the arrow points to where you parked." },
                    okButton,
                    disableButton
                }
            };
        }
    }
}
