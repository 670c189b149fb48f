/*
 * A Xamarin.Forms view that holds a list of option children and a selected value string. Setting
 * SelectedValue raises ValueChanged on every assignment, even when the new value equals the old
 * one.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CarSnap
{
    public class SegmentedControl : View, IViewContainer<SegmentedControlOption>
    {
        public SegmentedControl()
        {
            // Starts as an empty list, so callers can add options without a null check.
            Children = new List<SegmentedControlOption>();
        }

        public IList<SegmentedControlOption> Children { get; set; }

        string selectedValue;

        public event ValueChangedEventHandler ValueChanged;
        public delegate void ValueChangedEventHandler(object sender, EventArgs e);

        public string SelectedValue
        {
            get
            {
                return this.selectedValue;
            }

            set
            {
                this.selectedValue = value;
                if (this.ValueChanged != null)
                    this.ValueChanged(this, EventArgs.Empty);
            }
        }

    }

}
