/*
 * Fills the template builder's combo boxes with fixed choice lists taken from localized resources,
 * plus two year boxes covering ten years from the current one. The constructor runs
 * InitializeComponent first so that the named boxes exist before they are filled.
 */
using System;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    public partial class HolidayTemplateBuilderView : UserControl
    {
        public virtual string[] WeekendPolicy { get; set; } = new string[] { Properties.Resources.Monday_Observance, Properties.Resources.Friday_Observance, Properties.Resources.No_Observance };
        public virtual string[] SpecialHolidays { get; set; } = new string[] { Properties.Resources.Easter_Sunday, Properties.Resources.Good_Friday, Properties.Resources.Easter_Monday };
        /// <summary>
        /// This list has thirteen entries: the twelve months in calendar order, then an All entry.
        /// </summary>
        public virtual string[] Months { get; set; } = new string[] { Properties.Resources.January, Properties.Resources.February, Properties.Resources.March, Properties.Resources.April, Properties.Resources.May, Properties.Resources.June, Properties.Resources.July, Properties.Resources.August, Properties.Resources.September, Properties.Resources.October, Properties.Resources.November, Properties.Resources.December, Properties.Resources.All };
        public virtual string[] HolidayType { get; set; } = new string[] { Properties.Resources.Fixed_Date, Properties.Resources.Relative_Date, Properties.Resources.Special_Date };
        /// <summary>
        /// Unlike the other lists, these are literal strings and are not localized.
        /// </summary>
        public virtual string[] Itter { get; set; } = new string[] { "1", "2", "3", "4", "5" };
        public virtual string[] Days { get; set; } = new string[] { Properties.Resources.Monday, Properties.Resources.Tuesday, Properties.Resources.Wednesday, Properties.Resources.Thursday, Properties.Resources.Friday, Properties.Resources.Saturday, Properties.Resources.Sunday };
        
        public HolidayTemplateBuilderView()
        {
            InitializeComponent();

            SetComboBox(PolicyBox, WeekendPolicy);
            SetComboBox(HolidayBoxType, HolidayType);
            SetComboBox(DayBox , Days);
            SetComboBox(ItterationBox, Itter);
            SetComboBox(MonthBox, Months);
            SetComboBox(SpecialBox, SpecialHolidays);
            SetYearBox(FromYearBox);
            SetYearBox(ToYearBox);
        }

        /// <summary>
        /// Appends the items in array order, so each item's index in the box matches its array
        /// position; calling it again on the same box would add the whole list a second time.
        /// </summary>
        private void SetComboBox(ComboBoxEdit Cb , string[] text)
        {
            foreach (string s in text)
            {
                Cb.Items.Add(s);
            }
        }
        /// <summary>
        /// If the current year is Y, the box gets Y through Y+9. These are added as int values, not
        /// strings like the other boxes.
        /// </summary>
        private void SetYearBox(ComboBoxEdit Cb)
        {
            int year = DateTime.Today.Year;
            for(int i = 0; i < 10 ; i++)
            {
                Cb.Items.Add(year + i);
            }
        }
    }
}
