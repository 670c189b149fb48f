/*
 * Carries one option's label as the bindable Text, empty by default, so it can be set in XAML or
 * bound.
 */
using Xamarin.Forms;

namespace CarSnap
{
    /// <summary>
    /// One option of a SegmentedControl.
    /// </summary>
    public class SegmentedControlOption : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption), string.Empty);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
