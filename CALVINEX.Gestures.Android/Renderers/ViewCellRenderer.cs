/*
 * Builds a ViewCell's Android view through the base renderer and attaches the cell's gesture
 * recognizers to it. The view is remembered so later cell property changes are forwarded to the
 * handler against it.
 */
using Android.Content;
using Android.Views;
using CALVINEX.Gestures.Android.Renderers;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using FViewCell = Xamarin.Forms.ViewCell;

namespace CALVINEX.Gestures.Android.Renderers
{
    public class ViewCellRenderer : Xamarin.Forms.Platform.Android.ViewCellRenderer
    {
        /// <summary>
        /// Holds the last built view; null before GetCellCore runs.
        /// </summary>
        View view;
        protected override View GetCellCore(Xamarin.Forms.Cell item, View convertView, ViewGroup parent, Context context)
        {
            view = base.GetCellCore(item, convertView, parent, context);
            AndroidGestureHandler.AddGestureRecognizers((IGestureAwareControl)item, view);
            return view;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnCellPropertyChanged(sender, args);
            // Passes the view from the latest GetCellCore call.
            AndroidGestureHandler.OnElementPropertyChanged(sender, args, view);
        }
    }
}
