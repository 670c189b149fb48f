// The gesture-aware Xamarin.Forms controls: each raises LongPressing when its platform handler
// sees a long press on it.
using System;

namespace CALVINEX.Gestures
{
    /// <summary>
    /// The contract that AndroidGestureHandler relies on. It keys its dictionaries by the control
    /// object and, once a long press is recognised, calls RaiseLongPressing from its timer
    /// callback. Any class can take part by implementing both members as the classes below do.
    /// </summary>
    public interface IGestureAwareControl
    {
        /// <summary>
        /// Handlers receive the control itself as sender.
        /// </summary>
        event EventHandler<LongPressEventArgs> LongPressing;

        /// <summary>
        /// Public so the platform handler can call it. A direct call raises the event with the
        /// arguments given, with no touch needed.
        /// </summary>
        void RaiseLongPressing(LongPressEventArgs e);
    }

    /// <summary>
    /// The handler creates a new instance for each long press, so presses never share arguments.
    /// </summary>
    public class LongPressEventArgs : EventArgs
    {
        /// <summary>On a list, the item of the row under the finger; else null.</summary>
        public object Item { get; set; }
    }

    /// <summary>
    /// Each class here pairs one Xamarin.Forms control with the LongPressing event and a
    /// RaiseLongPressing that does nothing when no handler is attached; the base control otherwise
    /// works as before. The names match the Xamarin.Forms ones, so a file that imports both
    /// namespaces has to qualify them, as this file does for the base classes.
    /// </summary>
    public class Button : Xamarin.Forms.Button, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class Label : Xamarin.Forms.Label, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class Image : Xamarin.Forms.Image, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class Frame : Xamarin.Forms.Frame, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    /// <summary>
    /// A page can take part as well; the handler only needs a native view registered for it.
    /// </summary>
    public class ContentPage : Xamarin.Forms.ContentPage, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class ProgressBar : Xamarin.Forms.ProgressBar, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class SearchBar : Xamarin.Forms.SearchBar, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class Slider : Xamarin.Forms.Slider, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class Stepper : Xamarin.Forms.Stepper, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class Switch : Xamarin.Forms.Switch, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    /// <summary>
    /// For a TableView, as for every class here except ListView, the handler raises LongPressing
    /// with Item left null.
    /// </summary>
    public class TableView : Xamarin.Forms.TableView, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    /// <summary>
    /// The only control for which the handler looks up a row. It finds the Android ListView in the
    /// native view, takes the row under the Down point, reports it as tapped, and sets Item to that
    /// row's binding context.
    /// </summary>
    public class ListView : Xamarin.Forms.ListView, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    /// <summary>
    /// A Move past the touch slop ends the press, so a scroll never becomes a long press.
    /// </summary>
    public class ScrollView : Xamarin.Forms.ScrollView, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class Grid : Xamarin.Forms.Grid, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class StackLayout : Xamarin.Forms.StackLayout, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class AbsoluteLayout : Xamarin.Forms.AbsoluteLayout, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class RelativeLayout : Xamarin.Forms.RelativeLayout, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class ContentView : Xamarin.Forms.ContentView, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    /// <summary>
    /// The cell classes have no renderer of their own. Their native view has to be handed to
    /// AddGestureRecognizers, with the cell as the key, before they get any events.
    /// </summary>
    public class EntryCell : Xamarin.Forms.EntryCell, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class ImageCell : Xamarin.Forms.ImageCell, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class SwitchCell : Xamarin.Forms.SwitchCell, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class TextCell : Xamarin.Forms.TextCell, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }

    public class ViewCell : Xamarin.Forms.ViewCell, IGestureAwareControl
    {
        public event EventHandler<LongPressEventArgs> LongPressing;
        public void RaiseLongPressing(LongPressEventArgs e) => LongPressing?.Invoke(this, e);
    }
}
