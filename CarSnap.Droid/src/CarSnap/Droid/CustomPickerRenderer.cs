/*
 * Renders each Xamarin.Forms Picker on Android as a Spinner whose choices come from the Picker's
 * Items. The renderer keeps the Picker in a field so that the Spinner's selection handler can copy
 * each chosen position back into the Picker's SelectedIndex.
 */
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using CarSnap.Droid;

[assembly: ExportRenderer(typeof(Picker), typeof(CustomPickerRenderer))]
namespace CarSnap.Droid
{
    public class CustomPickerRenderer : ViewRenderer<Picker, Spinner>
    {
        Picker picker;

        public CustomPickerRenderer():base(){}

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // The Spinner is built only for a fresh attachment; a call that carries an old
            // element, or has no element, returns without building anything.
            if (e.OldElement != null || this.Element == null)
                return;

            picker = e.NewElement;
            var source = e.NewElement.Items;

            var spinner = new Spinner(this.Context);
            spinner.ItemSelected += spinner_ItemSelected;

            var adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem, source);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = adapter;

            SetNativeControl(spinner);
        }

        void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The Spinner position is used as the Picker index because both are built from the
            // same Items list.
            picker.SelectedIndex = e.Position;
        }
    }
}
