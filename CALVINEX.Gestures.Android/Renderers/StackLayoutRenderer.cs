/*
 * Routes a StackLayout renderer's element changes, property changes and touches to
 * AndroidGestureHandler, with this renderer as the native view. The layout is deregistered on
 * managed disposal.
 */
using CALVINEX.Gestures.Android.Renderers;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CALVINEX.Gestures.Android.Renderers
{
    public class StackLayoutRenderer : VisualElementRenderer<StackLayout>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
        {
            base.OnElementChanged(e);
            // Follows the base call so the layout renderer has handled the new element first.
            AndroidGestureHandler.OnElementChanged(e.OldElement, e.NewElement, this);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            AndroidGestureHandler.OnElementPropertyChanged(sender, e, this);
        }

        public override bool DispatchTouchEvent(global::Android.Views.MotionEvent e)
        {
            AndroidGestureHandler.HandleMotionEvent(this.Element, e);
            // The handler observes the touch; whether it is consumed is still up to base dispatch.
            return base.DispatchTouchEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                AndroidGestureHandler.RemoveInstance(this.Element);
            }
            base.Dispose(disposing);
        }
    }
}
