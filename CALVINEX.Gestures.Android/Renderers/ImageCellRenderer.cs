/*
 * Takes the view the base ImageCellRenderer builds for a cell and attaches the cell's gesture
 * recognizers to it. The view is remembered so cell property changes are forwarded to the handler
 * with that view.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using CALVINEX.Gestures.Android.Renderers;
using Xamarin.Forms.Platform.Android;
using FImageCell = Xamarin.Forms.ImageCell;

namespace CALVINEX.Gestures.Android.Renderers
{
    public class ImageCellRenderer : Xamarin.Forms.Platform.Android.ImageCellRenderer
    {
        /// <summary>
        /// Holds the most recent cell view and is null before GetCellCore runs.
        /// </summary>
        View view;
        protected override View GetCellCore(Xamarin.Forms.Cell item, View convertView, ViewGroup parent, Context context)
        {
            view = base.GetCellCore(item, convertView, parent, context);
            // Runs on every call, whether the base returned a new view or one built from
            // convertView.
            AndroidGestureHandler.AddGestureRecognizers((IGestureAwareControl)item, view);
            return view;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnCellPropertyChanged(sender, args);
            AndroidGestureHandler.OnElementPropertyChanged(sender, args, view);
        }
    }
}
