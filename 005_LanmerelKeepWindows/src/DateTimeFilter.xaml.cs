/*
 * A layout group that lets the user pick a date filter mode (no filter, a relative time frame, or
 * an explicit range) and turns that choice into StartDate and EndDate values plus a readable
 * label. Changes to the mode, the dates or the editors all lead into FilterChanged. FilterChanged
 * also writes the mode and any valid time frame back to GlobalContext.UserSettings, and the
 * constructor reads them from there. When IsScheduledReport is true, the range mode is removed
 * from the combo box and is reset to no filter if it is set.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Lanmerel.Keep.Windows {

	/// <summary>
	/// Interaction logic for DateTimeFilter.xaml
	/// </summary>
	public partial class DateTimeFilter : DevExpress.Xpf.LayoutControl.LayoutGroup {
		#region dependency property

		public static readonly DependencyProperty DateTimeFilterTypeProperty =
			DependencyProperty.Register(nameof(DateTimeFilterType), typeof(DateTimeFilterType), typeof(DateTimeFilter),
				new PropertyMetadata(OnDateTimeFilterTypeChanged));

		public static readonly DependencyProperty StartDateProperty =
			DependencyProperty.Register(nameof(StartDate), typeof(DateTime?), typeof(DateTimeFilter),
				new PropertyMetadata(OnStartDateChanged));

		public static readonly DependencyProperty EndDateProperty =
			DependencyProperty.Register(nameof(EndDate), typeof(DateTime?), typeof(DateTimeFilter),
				new PropertyMetadata(OnEndDateChanged));

		public static readonly DependencyProperty TimeFrameStringProperty =
			DependencyProperty.Register(nameof(TimeFrameString), typeof(string), typeof(DateTimeFilter),
				new PropertyMetadata());

		public static readonly DependencyProperty IsScheduledReportProperty =
			DependencyProperty.Register(nameof(IsScheduledReport), typeof(bool), typeof(DateTimeFilter),
				new PropertyMetadata());

		public DateTimeFilterType DateTimeFilterType {
			get => (DateTimeFilterType)GetValue(DateTimeFilterTypeProperty);
			set => SetValue(DateTimeFilterTypeProperty, value);
		}

		/// <summary>
		/// Assigning NoFilter re-enters this callback with the new value, and that second call runs
		/// FilterChanged. Returning here means no filter is ever computed for the rejected range
		/// mode.
		/// </summary>
		private static void OnDateTimeFilterTypeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
			if (((DateTimeFilter)target).IsScheduledReport &&
				((DateTimeFilter)target).DateTimeFilterType == DateTimeFilterType.DateRange) {
				((DateTimeFilter)target).DateTimeFilterType = DateTimeFilterType.NoFilter;
				return;
			}
			((DateTimeFilter)target).FilterChanged();
		}

		public DateTime? StartDate {
			get => (DateTime?)GetValue(StartDateProperty);
			set => SetValue(StartDateProperty, value);
		}

		private static void OnStartDateChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
			((DateTimeFilter)target).FilterChanged();
		}

		public DateTime? EndDate {
			get => (DateTime?)GetValue(EndDateProperty);
			set => SetValue(EndDateProperty, value);
		}

		private static void OnEndDateChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
			((DateTimeFilter)target).FilterChanged();
		}

		public string TimeFrameString {
			get => (string)GetValue(TimeFrameStringProperty);
			set => SetValue(TimeFrameStringProperty, value);
		}

		public bool IsScheduledReport {
			get => (bool)GetValue(IsScheduledReportProperty);
			set => SetValue(IsScheduledReportProperty, value);
		}

		#endregion dependency property

		/// <summary>
		/// Seeds the shared settings with a one-hour time frame when none exist, then restores the
		/// saved mode and time-frame text. Assigning the mode runs its change callback only when
		/// the value differs from the current one. The range editors start at yesterday's midnight
		/// and end at now.
		/// </summary>
		public DateTimeFilter() {
			InitializeComponent();
			if (GlobalContext.UserSettings.DateTimeFilter == null) {
				GlobalContext.UserSettings.DateTimeFilter = new DateTimeFilterModel {
					DateTimeFilterType = DateTimeFilterType.TimeFrame,
					TimeFrame = "1h",
				};
			}
			DateTimeFilterType = GlobalContext.UserSettings.DateTimeFilter.DateTimeFilterType;
			TimeFrame.Text = GlobalContext.UserSettings.DateTimeFilter.TimeFrame;
			StartingAt.DateTime = DateTime.Today.AddDays(-1);
			EndingAt.DateTime = DateTime.Now;
		}

		private void EditValueChanged(object sender, EditValueChangedEventArgs e) {
			FilterChanged();
		}
		/// <summary>
		/// The model is recreated if missing because the mode is stored before the switch runs.
		/// </summary>
		private void FilterChanged() {
			if (GlobalContext.UserSettings.DateTimeFilter == null) {
				GlobalContext.UserSettings.DateTimeFilter = new DateTimeFilterModel();
			}
			GlobalContext.UserSettings.DateTimeFilter.DateTimeFilterType = DateTimeFilterType;
			switch (DateTimeFilterType) {
				case DateTimeFilterType.NoFilter:
					StartDate = null;
					EndDate = null;
					FilterDescription.Label = Properties.Resources.All_Dates;
					break;
				case DateTimeFilterType.TimeFrame:
					// The pattern finds the first run of one to nine digits directly followed by a
					// unit letter, so "12h" gives 12 hours. Nine digits keep the count below
					// int.MaxValue for int.Parse. Text that does not match leaves the dates, the
					// label and the saved time frame unchanged.
					var regex = new Regex(@"(?<measure>\d{1,9})(?<selector>[mhdwMy])");
					var match = regex.Match(TimeFrame.Text);
					if (match.Success) {
						GlobalContext.UserSettings.DateTimeFilter.TimeFrame = TimeFrame.Text;
						var measure = int.Parse(match.Groups["measure"].Value);
						// Counts too large to subtract from now fall back to one thousand years,
						// as for years.
						try {
						switch (match.Groups["selector"].Value) {
							case "m": StartDate = DateTime.Now.AddMinutes(-measure); break;
							case "d": StartDate = DateTime.Now.AddDays(-measure); break;
							// Weeks are counted in days, so "2w" subtracts 14 days.
							case "w": StartDate = DateTime.Now.AddDays(7d * -measure); break;
							case "M": StartDate = DateTime.Now.AddMonths(-measure); break;
							case "y": {
								// Counts above 1000 are capped, so "5000y" looks back 1000 years.
								if (measure > 1000) {
									measure = 1000;
								}
								StartDate = DateTime.Now.AddYears(-measure);
							}
								break;
							case "h":
							default: StartDate = DateTime.Now.AddHours(-measure); break;
						}
						} catch (ArgumentOutOfRangeException) {
							StartDate = DateTime.Now.AddYears(-1000);
						}
						EndDate = DateTime.Now;
						// Times at midnight show only the date, and other times use the short "g"
						// date-and-time format, so a start at 00:00 shows just its date.
						FilterDescription.Label =
							(StartDate.Value.TimeOfDay == TimeSpan.Zero ? StartDate.Value.ToShortDateString() :
							StartDate.Value.ToString("g")) + " - " +
							(EndDate.Value.TimeOfDay == TimeSpan.Zero ? EndDate.Value.ToShortDateString() : EndDate.Value.ToString("g"));
					}
					break;
				case DateTimeFilterType.DateRange:
					// The range copies the two editors' values, and its label follows the same
					// midnight rule as the time frame.
					StartDate = StartingAt.DateTime;
					EndDate = EndingAt.DateTime;
					FilterDescription.Label =
						(StartDate.Value.TimeOfDay == TimeSpan.Zero ? StartDate.Value.ToShortDateString() :
						StartDate.Value.ToString("g")) + " - " +
						(EndDate.Value.TimeOfDay == TimeSpan.Zero ? EndDate.Value.ToShortDateString() : EndDate.Value.ToString("g"));
					break;
				default:
					break;
			}
		}

		private void OnPopupOpening(object sender, OpenPopupEventArgs e) {
			if (sender is ComboBoxEdit comboBoxEdit) {
				// The replacement is also an EnumMemberInfo array, so later openings apply the
				// same filter again with the same result.
				if (comboBoxEdit.ItemsSource is EnumMemberInfo[] enumMemberInfoArray && IsScheduledReport) {
					comboBoxEdit.ItemsSource = enumMemberInfoArray.Where(x => x.Id is DateTimeFilterType dtft && dtft != DateTimeFilterType.DateRange).ToArray();
				}
			}
		}
	}
}
