/*
 * Shows a time span as a whole number in the unit named by Filter ("Hour", "Minutes", otherwise
 * days) inside the TimeFrame editor and writes typed numbers back as a time span. The bound value
 * is either TimeSpan or TimeSpanNullable, and AllowNullTimeSpan decides which one the typed text
 * updates. When either property changes, its callback rewrites the editor text with
 * LoadingTimeSpan raised, so EditValueChanged skips its write-back while the control itself is
 * filling the text.
 */
#region Using Directives

using Lanmerel.Keep.Windows.Properties;

using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;

using System;

using System.Windows;
using System.Windows.Controls;

#endregion

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for TimeFrameEdit.xaml
    /// </summary>
    public partial class TimeFrameEdit : LayoutItem
    {
        #region TimeSpanNullable Property

        /// <summary>
        /// Used instead of TimeSpan when AllowNullTimeSpan is true, so an empty editor can stand
        /// for no value.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TimeSpanNullableProperty = System.Windows.DependencyProperty.Register(
            "TimeSpanNullable",
            typeof(System.Nullable<System.TimeSpan>),
            typeof(TimeFrameEdit),
            new System.Windows.PropertyMetadata(new PropertyChangedCallback(OnTimeSpanNullableChanged)));

        public System.Nullable<System.TimeSpan> TimeSpanNullable
        {
            get
            {
                return (System.Nullable<System.TimeSpan>)this.GetValue(TimeSpanNullableProperty);
            }
            set
            {
                this.SetValue(TimeSpanNullableProperty, value);
            }
        }
        /// <summary>
        /// Converts the new value to the Filter unit, so with Filter "Hour", 90 minutes shows as
        /// "1.5". A null value shows as an empty string.
        /// </summary>
        private static void OnTimeSpanNullableChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // for whatever (!!) reason without the following 'bypass' bool flag one edit change triggers another
            (target as TimeFrameEdit).LoadingTimeSpan = true;

            (target as TimeFrameEdit).TimeFrame.Text = ((target as TimeFrameEdit).Filter.Equals("Hour") ? (target as TimeFrameEdit).TimeSpanNullable?.TotalHours.ToString() :
                                                           (target as TimeFrameEdit).Filter.Equals("Minutes") ? (target as TimeFrameEdit).TimeSpanNullable?.TotalMinutes.ToString() : (target as TimeFrameEdit).TimeSpanNullable?.TotalDays.ToString()) ?? "";

            (target as TimeFrameEdit).LoadingTimeSpan = false;
        }

        #endregion

        #region TimeSpan Property

        /// <summary>
        /// Bound value used when AllowNullTimeSpan is false, with TimeSpan.Zero as its default.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TimeSpanProperty = System.Windows.DependencyProperty.Register(
            "TimeSpan",
            typeof(System.TimeSpan),
            typeof(TimeFrameEdit),
            new System.Windows.PropertyMetadata(default(System.TimeSpan), new PropertyChangedCallback(OnTimeSpanChanged)));

        public TimeSpan TimeSpan
        {
            get
            {
                return (TimeSpan)this.GetValue(TimeSpanProperty);
            }
            set
            {
                this.SetValue(TimeSpanProperty, value);
            }
        }
        /// <summary>
        /// TimeSpan.Zero shows as "0" whatever the unit. Other values follow the same unit choice
        /// as the nullable callback, with days for any Filter other than "Hour" or "Minutes".
        /// </summary>
        private static void OnTimeSpanChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // for whatever (!!) reason without the following 'bypass' bool flag one edit change triggers another
            (target as TimeFrameEdit).LoadingTimeSpan = true;

            (target as TimeFrameEdit).TimeFrame.Text =
                (target as TimeFrameEdit).TimeSpan == System.TimeSpan.Zero ? "0" :
                (target as TimeFrameEdit).Filter.Equals("Hour") ? (target as TimeFrameEdit).TimeSpan.TotalHours.ToString() :
                (target as TimeFrameEdit).Filter.Equals("Minutes") ? (target as TimeFrameEdit).TimeSpan.TotalMinutes.ToString() : (target as TimeFrameEdit).TimeSpan.TotalDays.ToString();

            (target as TimeFrameEdit).LoadingTimeSpan = false;
        }
        #endregion

        #region AllowNullable Property
        /// <summary>
        /// Picks which of the two time span properties receives edits, and whether the editor shows
        /// the optional null text.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AllowNullTimeSpanProperty = System.Windows.DependencyProperty.Register(
            "AllowNullTimeSpan",
            typeof(bool),
            typeof(TimeFrameEdit),
            new System.Windows.PropertyMetadata(false, new PropertyChangedCallback(OnAllowNullableChanged)));

        public bool AllowNullTimeSpan
        {
            get
            {
                return (bool)this.GetValue(AllowNullTimeSpanProperty);
            }
            set
            {
                this.SetValue(AllowNullTimeSpanProperty, value);
            }
        }
        /// <summary>
        /// SetNullText only sets the null text when the flag is true, so turning the flag off
        /// leaves any earlier text in place.
        /// </summary>
        private static void OnAllowNullableChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as TimeFrameEdit).SetNullText();
        }
        #endregion

        #region Filter Property
        /// <summary>
        /// Recognised values are "Hour", "Minutes" and "Day", and any other value, including the
        /// empty default, is treated as days. Changing it updates only the tooltip; the displayed
        /// number is recalculated on the next time span change.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FilterProperty = System.Windows.DependencyProperty.Register(
            "Filter",
            typeof(string),
            typeof(TimeFrameEdit),
            new System.Windows.PropertyMetadata("", new PropertyChangedCallback(OnFilterChanged)));

        public string Filter
        {
            get
            {
                return (string)this.GetValue(FilterProperty);
            }
            set
            {
                this.SetValue(FilterProperty, value);
            }
        }
        private static void OnFilterChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as TimeFrameEdit).SetFilterText();
        }
        #endregion

        #region MaxTimeFrame Property

        /// <summary>
        /// Upper bound on the typed number, in Filter units. Values above it are lowered to it when
        /// parsed.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MaxTimeFrameValueProperty = System.Windows.DependencyProperty.Register(
            "MaxTimeFrameValue",
            typeof(int),
            typeof(TimeFrameEdit),
            new System.Windows.PropertyMetadata(int.MaxValue));

        public int MaxTimeFrameValue
        {
            get
            {
                return (int)this.GetValue(MaxTimeFrameValueProperty);
            }
            set
            {
                this.SetValue(MaxTimeFrameValueProperty, value);
            }
        }

        #endregion

        #region Property Fields
        /// <summary>
        /// Raised by the two change callbacks while they set the editor text, so EditValueChanged
        /// does not parse that text back.
        /// </summary>
        public bool LoadingTimeSpan { get; set; }
        #endregion

        #region Constructor
        public TimeFrameEdit()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods

        public void SetNullText()
        {
            if (AllowNullTimeSpan)
            {
                this.TimeFrame.NullText = Properties.Resources.Optional;
            }
        }
        /// <summary>
        /// Builds the tooltip from the localized prefix and the unit name, falling back to days
        /// exactly as the conversions do.
        /// </summary>
        public void SetFilterText()
        {
            this.InfoTip.ToolTip = Properties.Resources.This_field_displays_values_in + " " + (Filter.Equals("Hour") ? Properties.Resources.Hours : Filter.Equals("Minutes") ? Properties.Resources.Minutes : Properties.Resources.Days);
        }

        /// <summary>
        /// Ignores text changes that the change callbacks make themselves and handles only changes
        /// made in the editor.
        /// </summary>
        private void EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!LoadingTimeSpan)
            {
                TimeSpanChanged();
            }
        }

        private void TimeSpanChanged()
        {
            try
            {
                // Only whole numbers parse here. Empty or fractional text, such as "1.5" shown for
                // 90 minutes, takes the else branch and sets zero or null.
                if (int.TryParse(this.TimeFrame.Text, out int i))
                {
                    TimeSpan ts = TimeSpan.Zero;

                    // enforce a maximum value
                    i = MaxTimeFrameValue < i ? MaxTimeFrameValue : i;
                    // Writes the capped number back into the editor so the user sees the value
                    // that is stored, for example "30" becomes "20" when MaxTimeFrameValue is 20.
                    this.TimeFrame.Text = this.TimeFrame.Text != i.ToString() ? i.ToString() : this.TimeFrame.Text;
                    // With Filter "Minutes" and the value 20 this gives a 20-minute span. "Day"
                    // and any unrecognised filter both give days.
                    ts = Filter.Equals("Day") ? ts.Add(TimeSpan.FromDays(i)) :
                         Filter.Equals("Hour") ? ts.Add(TimeSpan.FromHours(i)) :
                         Filter.Equals("Minutes") ? ts.Add(TimeSpan.FromMinutes(i)) : ts.Add(TimeSpan.FromDays(i));

                    // Writes to only one of the two properties, so a binding on the other one is
                    // not updated by edits.
                    if (!AllowNullTimeSpan)
                    {
                        this.TimeSpan = ts;
                    }
                    else
                    {
                        this.TimeSpanNullable = ts;
                    }
                }
                else
                {
                    // Text that does not parse clears the value: zero for the non-nullable
                    // property, null for the nullable one.
                    if (!AllowNullTimeSpan)
                    {
                        this.TimeSpan = new TimeSpan();
                    }
                    else
                    {
                        this.TimeSpanNullable = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or conversion are passed to the shared handler with the
                // control and method names instead of leaving the edit event.
                GlobalContext.HandleException(ex, "TimeFrameEdit", "TimeSpanChanged");
            }
        }


        #endregion
    }
}
