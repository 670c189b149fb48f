/*
 * Adds AndroidGestureHandler calls to the stock Stepper renderer. Element and property changes are
 * forwarded after the base step, and touches before base dispatch. The stepper is removed from the
 * handler during managed disposal.
 */
using System.ComponentModel;
using CALVINEX.Gestures.Android.Renderers;
using Xamarin.Forms.Platform.Android;
using FStepper = Xamarin.Forms.Stepper;

namespace CALVINEX.Gestures.Android.Renderers
{
    public class StepperRenderer : Xamarin.Forms.Platform.Android.StepperRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<FStepper> e)
        {
            base.OnElementChanged(e);
            // Throws if the stepper does not implement IGestureAwareControl; a null OldElement
            // stays null.
            AndroidGestureHandler.OnElementChanged((IGestureAwareControl)e.OldElement, (IGestureAwareControl)e.NewElement, this);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            AndroidGestureHandler.OnElementPropertyChanged(sender, e, this);
        }

        public override bool DispatchTouchEvent(global::Android.Views.MotionEvent e)
        {
            AndroidGestureHandler.HandleMotionEvent((IGestureAwareControl)Element, e);
            return base.DispatchTouchEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Done before base.Dispose so Element is read before the base teardown.
                AndroidGestureHandler.RemoveInstance((IGestureAwareControl)Element);
            }
            base.Dispose(disposing);
        }
    }
}
