/*
 * Watches the motion events of each registered gesture-aware control and raises its LongPressing
 * once a finger has stayed down, within the touch slop, for the long-press timeout. Renderers
 * register the native view through OnElementChanged, OnElementPropertyChanged or, for cells,
 * AddGestureRecognizers, and then pass events to HandleMotionEvent. Events for a control with no
 * registered view are dropped. A Down records a Press and starts a one-shot timer. A Move past the
 * slop, an Up, a Cancel or a new Down marks that Press over, and the timer only acts on a Press
 * still pending. Both dictionaries are static and shared by every control, and their entries stay
 * until RemoveInstance drops them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.Views;
using Xamarin.Forms;
using AListView = Android.Widget.ListView;
using View = Android.Views.View;

namespace CALVINEX.Gestures.Android
{
    /// <summary>
    /// Tells a long press from the MotionEvents that the renderers hand on: a finger that goes down
    /// and stays there, neither lifted nor moved past the touch slop, for the long-press time.
    /// </summary>
    public static class AndroidGestureHandler
    {
        /// <summary>
        /// The point where the finger went down, plus a flag that the timer started for this press
        /// reads when it fires.
        /// </summary>
        class Press
        {
            public float X, Y;
            /// <summary>
            /// Set by EndPress. Each timer closure holds its own Press, so it still sees the flag
            /// after the dictionary entry has been removed or replaced.
            /// </summary>
            public bool IsOver;
        }

        /// <summary>
        /// Only controls with an entry here get their events handled, and the view is used to find
        /// a native list and the touch slop.
        /// </summary>
        static readonly Dictionary<IGestureAwareControl, View> views = new Dictionary<IGestureAwareControl, View>();
        /// <summary>
        /// At most one pending press per control.
        /// </summary>
        static readonly Dictionary<IGestureAwareControl, Press> presses = new Dictionary<IGestureAwareControl, Press>();

        public static void OnElementChanged(IGestureAwareControl oldElement, IGestureAwareControl newElement, View view)
        {
            // Ends any pending press of the old element, so its timer cannot fire for a control
            // that has been replaced.
            RemoveInstance(oldElement);
            if (newElement != null)
                views[newElement] = view;
        }

        public static void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e, View view)
        {
            if (sender is IGestureAwareControl element && view != null)
                views[element] = view;
        }

        /// <summary>For a cell, whose native view has no renderer of its own: its touches are listened to.</summary>
        public static void AddGestureRecognizers(IGestureAwareControl element, View view)
        {
            views[element] = view;
            view.Touch += (sender, e) => HandleMotionEvent(element, e.Event);
        }

        public static void RemoveInstance(IGestureAwareControl element)
        {
            if (element == null)
                return;
            views.Remove(element);
            EndPress(element);
        }

        public static void HandleMotionEvent(IGestureAwareControl element, MotionEvent e)
        {
            // Events for a null control, or for one whose view was never registered or has been
            // removed, are ignored.
            if (element == null || !views.TryGetValue(element, out var view))
                return;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // Ending the previous press first marks it over, so its timer, if still
                    // running, does nothing.
                    EndPress(element);
                    var press = new Press { X = e.GetX(), Y = e.GetY() };
                    presses[element] = press;
                    // The callback returns false, so it runs once, one timeout after the Down.
                    Device.StartTimer(TimeSpan.FromMilliseconds(ViewConfiguration.LongPressTimeout), () =>
                    {
                        if (!press.IsOver)
                        {
                            // The press is removed before the event is raised, so a later Up or
                            // Move on the same finger changes nothing.
                            EndPress(element);
                            RaiseLongPressing(element, view, press);
                        }
                        return false;
                    });
                    break;
                case MotionEventActions.Move:
                    // The larger of the two axis distances is compared with the slop. With a slop
                    // of 16 and a Down at (100,100), a Move to (110,120) gives 20 and ends the
                    // press; a Move to (110,112) gives 12 and keeps it.
                    if (presses.TryGetValue(element, out var moved) && Math.Max(Math.Abs(e.GetX() - moved.X), Math.Abs(e.GetY() - moved.Y)) > ViewConfiguration.Get(view.Context).ScaledTouchSlop)
                        EndPress(element);
                    break;
                // Up, Cancel and any other action end the press, so lifting the finger before the
                // timeout means no long press.
                default:
                    EndPress(element);
                    break;
            }
        }

        static void EndPress(IGestureAwareControl element)
        {
            // Only a press that is still pending gets marked; with none, nothing happens.
            if (presses.Remove(element, out var press))
                press.IsOver = true;
        }

        static void RaiseLongPressing(IGestureAwareControl element, View view, Press press)
        {
            // A list hands on the row under the finger as the tapped item, as Android's list does,
            // and as the pressed item.
            var args = new LongPressEventArgs();
            // A row is looked up only for a Forms ListView whose native view is, or contains, an
            // Android ListView.
            if (element is Xamarin.Forms.ListView list && FindListView(view) is AListView nativeList)
            {
                // Uses the Down point cut to whole pixels, e.g. (35.7, 250.2) becomes (35, 250).
                int position = nativeList.PointToPosition((int)press.X, (int)press.Y);
                // No row (-1) or a position beyond the templated items leaves Item null, and no
                // tap is reported.
                if (position >= 0 && position < list.TemplatedItems.Count)
                {
                    ((IListViewController)list).NotifyRowTapped(position, list.TemplatedItems[position]);
                    args.Item = list.TemplatedItems[position].BindingContext;
                }
            }
            element.RaiseLongPressing(args);
        }

        /// <summary>
        /// A depth-first search through the child views. It returns the first Android ListView
        /// found, the view itself included, or null if there is none.
        /// </summary>
        static AListView FindListView(View view)
        {
            if (view is AListView nativeList)
                return nativeList;
            var group = view as ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                var found = FindListView(group.GetChildAt(i));
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
