using Xamarin.Forms;

namespace CarSnap
{
    /// <summary>
    /// An icon image drawn in the Foreground colour.
    /// </summary>
    public class IconView : Image
    {
        public static readonly BindableProperty ForegroundProperty =
            BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(IconView), Color.Default);

        public Color Foreground
        {
            get { return (Color)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }
    }
}
