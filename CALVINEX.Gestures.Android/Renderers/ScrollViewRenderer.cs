/*
 * Attaches gesture handling to a ScrollView's content view rather than to the scroll view itself.
 * On each element change, a ChildViewAdded handler is re-subscribed that finds the content view
 * and passes it to AndroidGestureHandler. Touches still go through this renderer, and property
 * changes are not forwarded.
 */
using Android.Views;
using CALVINEX.Gestures.Android.Renderers;
using Xamarin.Forms.Platform.Android;
using FScrollView = Xamarin.Forms.ScrollView;

namespace CALVINEX.Gestures.Android.Renderers
{
    public class ScrollViewRenderer : Xamarin.Forms.Platform.Android.ScrollViewRenderer
    {
        /// <summary>
        /// Keeps the current handler so it can be unsubscribed before a replacement is added.
        /// </summary>
        System.EventHandler<ChildViewAddedEventArgs> childViewAdded;

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            // Removing the previous handler prevents duplicate subscriptions; removing null does
            // nothing.
            ChildViewAdded -= childViewAdded;
            childViewAdded = (object s, ChildViewAddedEventArgs ev) =>
            {
                View v = GetChildAt(0);
                // When the first child is an AHorizontalScrollView, the content is that wrapper's
                // own first child.
                if (v is AHorizontalScrollView horizV)
                {
                    v = horizV.GetChildAt(0);
                }
                AndroidGestureHandler.OnElementChanged((IGestureAwareControl)e.OldElement, (IGestureAwareControl)e.NewElement, v);
            };
            // Subscribed before base.OnElementChanged so children added during base setup are
            // caught.
            ChildViewAdded += childViewAdded;
            base.OnElementChanged(e);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            AndroidGestureHandler.HandleMotionEvent((IGestureAwareControl)Element, e);
            return base.DispatchTouchEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                AndroidGestureHandler.RemoveInstance((IGestureAwareControl)Element);
            }
            base.Dispose(disposing);
        }
    }
}
