/*
 * Builds a TextCell's Android view through the base renderer and attaches the cell's gesture
 * recognizers to it. The view is kept so later cell property changes are forwarded with that view.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using CALVINEX.Gestures.Android.Renderers;
using Xamarin.Forms.Platform.Android;
using FTextCell = Xamarin.Forms.TextCell;

namespace CALVINEX.Gestures.Android.Renderers
{
    public class TextCellRenderer : Xamarin.Forms.Platform.Android.TextCellRenderer
    {
        /// <summary>
        /// Most recent view from GetCellCore; null until the first call.
        /// </summary>
        View view;
        protected override View GetCellCore(Xamarin.Forms.Cell item, View convertView, ViewGroup parent, Context context)
        {
            view = base.GetCellCore(item, convertView, parent, context);
            // Runs on every call, including when the base works from a recycled convertView.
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
