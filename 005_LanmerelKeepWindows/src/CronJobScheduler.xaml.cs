/*
 * Turns the schedule inputs on this WPF user control into the fields of the bound
 * CronExpressionViewModel: time of day, daily, weekly or monthly recurrence, and weekday check
 * boxes. Each dependency-property callback writes some of Hours, Minutes, DayOfMonth, Month and
 * DayOfWeek on CronJobExpression, and does nothing while that expression is null. Weekday choices
 * are kept in Flag, seven booleans from Sunday at 0 to Saturday at 6. OnFlagValueChanged turns
 * them into the day-of-week field and calls OnChecked to tick the matching boxes. Several
 * callbacks write the same fields, so whichever runs last decides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public partial class CronJobScheduler : UserControl
    {
        /// <summary>
        /// Starts out from GlobalContext.GlobalTimeZones, so the control offers the same zone list
        /// as the rest of the application unless a caller replaces it.
        /// </summary>
        public virtual Dictionary<string, string> TimeZones { get; set; } = GlobalContext.GlobalTimeZones;

        public CronJobScheduler()
        {
            InitializeComponent();
        }

        public DateTime? CronJobTime
        {
            get { return (DateTime?)GetValue(CronJobTimeProperty); }
            set { SetValue(CronJobTimeProperty, value); }
        }

        public static readonly DependencyProperty CronJobTimeProperty =
            DependencyProperty.Register("CronJobTime", typeof(DateTime?), typeof(CronJobScheduler), new PropertyMetadata(OnCronJobTimeChanged));
        /// <summary>
        /// Copies only the hour and minute of CronJobTime, as unpadded numbers: a time of 09:05
        /// gives Hours "9" and Minutes "5". The date and seconds are ignored. Nothing is written
        /// while the time is null or no expression is bound.
        /// </summary>
        private static void OnCronJobTimeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var model = (CronJobScheduler)target;
            if (model.CronJobTime.HasValue && model.CronJobExpression != null)
            {
                model.CronJobExpression.Hours = model.CronJobTime.Value.Hour.ToString();
                model.CronJobExpression.Minutes = model.CronJobTime.Value.Minute.ToString();
            }
        }

        public CronExpressionViewModel CronJobExpression
        {
            get { return (CronExpressionViewModel)GetValue(CronJobExpressionProperty); }
            set { SetValue(CronJobExpressionProperty, value); }
        }

        public static readonly DependencyProperty CronJobExpressionProperty =
            DependencyProperty.Register("CronJobExpression", typeof(CronExpressionViewModel), typeof(CronJobScheduler), new PropertyMetadata(null));

        public int RecurrencePatternType
        {
            get { return (int)GetValue(RecurrencePatternTypeProperty); }
            set { SetValue(RecurrencePatternTypeProperty, value); }
        }

        public static readonly DependencyProperty RecurrencePatternTypeProperty =
            DependencyProperty.Register("RecurrencePatternType", typeof(int), typeof(CronJobScheduler), new PropertyMetadata(null));

        public int MonthlyPattern
        {
            get { return (int)GetValue(MonthlyPatternProperty); }
            set { SetValue(MonthlyPatternProperty, value); }
        }

        public static readonly DependencyProperty MonthlyPatternProperty =
            DependencyProperty.Register("MonthlyPattern", typeof(int), typeof(CronJobScheduler), new PropertyMetadata(OnMonthlyPatternChanged));
        /// <summary>
        /// Any of the three monthly inputs rebuilds the whole monthly part from all three current
        /// values, so the order in which they are set does not change the result.
        /// </summary>
        private static void OnMonthlyPatternChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            BuildMonthlyExpression((CronJobScheduler)target);
        }

        public int MonthlyValue
        {
            get { return (int)GetValue(MonthlyValueProperty); }
            set { SetValue(MonthlyValueProperty, value); }
        }

        public static readonly DependencyProperty MonthlyValueProperty =
            DependencyProperty.Register("MonthlyValue", typeof(int), typeof(CronJobScheduler), new PropertyMetadata(OnMonthlyValueChanged));
        private static void OnMonthlyValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            BuildMonthlyExpression((CronJobScheduler)target);
        }

        public int MonthlyDateValue
        {
            get { return (int)GetValue(MonthlyDateValueProperty); }
            set { SetValue(MonthlyDateValueProperty, value); }
        }

        public static readonly DependencyProperty MonthlyDateValueProperty =
            DependencyProperty.Register("MonthlyDateValue", typeof(int), typeof(CronJobScheduler), new PropertyMetadata(OnMonthlyDateValueChanged));
        private static void OnMonthlyDateValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            BuildMonthlyExpression((CronJobScheduler)target);
        }

        public int DailyValue
        {
            get { return (int)GetValue(DailyValueProperty); }
            set { SetValue(DailyValueProperty, value); }
        }

        public static readonly DependencyProperty DailyValueProperty =
            DependencyProperty.Register("DailyValue", typeof(int), typeof(CronJobScheduler), new PropertyMetadata(OnDailyValueChanged));
        private static void OnDailyValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var model = (CronJobScheduler)target;
            if (model.CronJobExpression != null && model.RecurrencePatternType == 1)
            {
                model.CronJobExpression.DayOfMonth = string.Format("*/{0}", model.DailyValue);
                model.CronJobExpression.Month = "*";
                model.CronJobExpression.DayOfWeek = "*";
            }
        }

        public int WeeklyValue
        {
            get { return (int)GetValue(WeeklyValueProperty); }
            set { SetValue(WeeklyValueProperty, value); }
        }

        public static readonly DependencyProperty WeeklyValueProperty =
            DependencyProperty.Register("WeeklyValue", typeof(int), typeof(CronJobScheduler), new PropertyMetadata(OnWeeklyValueChanged));
        private static void OnWeeklyValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var model = (CronJobScheduler)target;
            if (model.CronJobExpression != null && model.RecurrencePatternType == 2)
            {
                model.CronJobExpression.DayOfMonth = string.Format("*/{0}", model.WeeklyValue * 7);
                model.CronJobExpression.Month = "*";
                if (model.Flag != null)
                {
                    OnFlagValueChanged(target, new DependencyPropertyChangedEventArgs());
                }
            }
        }

        public string TimeZone
        {
            get { return (string)GetValue(TimeZoneProperty); }
            set { SetValue(TimeZoneProperty, value); }
        }

        public static readonly DependencyProperty TimeZoneProperty =
            DependencyProperty.Register("TimeZone", typeof(string), typeof(CronJobScheduler), new PropertyMetadata(null));

        /// <summary>
        /// Indexed 0 (Sunday) to 6 (Saturday). OnFlagValueChanged reads all seven slots, so the
        /// list must have at least seven entries before it runs.
        /// </summary>
        public List<bool> Flag
        {
            get { return (List<bool>)GetValue(FlagProperty); }
            set { SetValue(FlagProperty, value); }
        }

        public static readonly DependencyProperty FlagProperty =
           DependencyProperty.Register("Flag", typeof(List<bool>), typeof(CronJobScheduler), new PropertyMetadata(OnFlagValueChanged));
        /// <summary>
        /// Builds an ascending comma list of the set days: Monday and Friday set gives "1,5", and
        /// no day set gives "*". When a day is set, it also calls OnChecked with the control as
        /// sender, which ticks the matching check boxes.
        /// </summary>
        private static void OnFlagValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var model = (CronJobScheduler)target;
            var flag = new StringBuilder();
            // Runs from 0 to 6 inclusive, which covers all seven weekdays.
            for (int i = 0; i <= 6; i++)
            {
                if (model.Flag[i])
                {
                    if (flag.Length > 0)
                    {
                        flag.Append(string.Format(",{0}", i));
                    }
                    else
                    {
                        flag.Append(i);
                    }
                }
            }
            if (model.CronJobExpression != null)
            {
                if (flag.Length > 0)
                {
                    model.CronJobExpression.DayOfWeek = flag.ToString();
                    model.OnChecked(target, new RoutedEventArgs());
                }
                else
                {
                    model.CronJobExpression.DayOfWeek = "*";
                }
            }
        }

        public bool UseCustomExpression
        {
            get { return (bool)GetValue(UseCustomExpressionProperty); }
            set { SetValue(UseCustomExpressionProperty, value); }
        }

        public static readonly DependencyProperty UseCustomExpressionProperty =
            DependencyProperty.Register("UseCustomExpression", typeof(bool), typeof(CronJobScheduler), new PropertyMetadata(null));

        public static void BuildMonthlyExpression(CronJobScheduler scheduler)
        {
            if (scheduler.CronJobExpression == null)
            {
                return;
            }
            if (scheduler.MonthlyPattern == 2)
            {
                scheduler.CronJobExpression.DayOfWeek = "*";
                scheduler.CronJobExpression.Month = string.Format("*/{0}", scheduler.MonthlyValue);
                scheduler.CronJobExpression.DayOfMonth = "1";
            }
            if (scheduler.MonthlyPattern == 3)
            {
                scheduler.CronJobExpression.DayOfWeek = "*";
                scheduler.CronJobExpression.DayOfMonth = string.Format("{0}", scheduler.MonthlyDateValue);
                scheduler.CronJobExpression.Month = "*";
            }
        }

        /// <summary>
        /// Serves two kinds of sender. A day check box stores its state in the matching Flag slot.
        /// The control itself makes the boxes reflect Flag.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            var button = sender as DevExpress.Xpf.Editors.CheckEdit;
            if (button != null)
            {
                switch (button.Name)
                {
                    case "Sunday":
                        Flag[0] = button?.IsChecked == true;
                        break;
                    case "Monday":
                        Flag[1] = button?.IsChecked == true;
                        break;
                    case "Tuesday":
                        Flag[2] = button?.IsChecked == true;
                        break;
                    case "Wednesday":
                        Flag[3] = button?.IsChecked == true;
                        break;
                    case "Thursday":
                        Flag[4] = button?.IsChecked == true;
                        break;
                    case "Friday":
                        Flag[5] = button?.IsChecked == true;
                        break;
                    case "Saturday":
                        Flag[6] = button?.IsChecked == true;
                        break;
                    default:
                        break;
                }
                // Changing an item inside Flag does not go through SetValue, so WPF does not fire
                // the Flag callback. Calling it directly keeps DayOfWeek in step with the boxes.
                OnFlagValueChanged(this, new DependencyPropertyChangedEventArgs());
            }
            // Reached when OnFlagValueChanged passes the control as sender. It only ticks boxes
            // whose flag is set and never unticks any. A box that is already ticked is left alone,
            // so it is not set again.
            var control = sender as CronJobScheduler;
            if (control != null)
            {
                if (control.Flag[0]) { if (Sunday.IsChecked == false) { Sunday.IsChecked = true; } }
                if (control.Flag[1]) { if (Monday.IsChecked == false) { Monday.IsChecked = true; } }
                if (control.Flag[2]) { if (Tuesday.IsChecked == false) { Tuesday.IsChecked = true; } }
                if (control.Flag[3]) { if (Wednesday.IsChecked == false) { Wednesday.IsChecked = true; } }
                if (control.Flag[4]) { if (Thursday.IsChecked == false) { Thursday.IsChecked = true; } }
                if (control.Flag[5]) { if (Friday.IsChecked == false) { Friday.IsChecked = true; } }
                if (control.Flag[6]) { if (Saturday.IsChecked != true) { Saturday.IsChecked = true; } }
            }
        }

        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            RecurrencePatternType = 1;
            CronJobTime = new DateTime();
            OnDailyValueChanged(this, new DependencyPropertyChangedEventArgs());
            OnFlagValueChanged(this, new DependencyPropertyChangedEventArgs());
            OnCronJobTimeChanged(this, new DependencyPropertyChangedEventArgs());
        }

    }
}
