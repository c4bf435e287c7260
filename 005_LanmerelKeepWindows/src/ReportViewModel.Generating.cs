/*
 * Generates and schedules reports for the report view. GenerateReport checks before it replaces
 * shown data and fills the filter either from AutoFilterValues or from a dialog. Once the filter
 * is confirmed, it loads type data, builds the week's days and pages in access granted and denied
 * events. It then rebuilds the custom form column and calls SetReportData. ScheduleReport shows
 * the scheduling dialog and closes the view on Ok, and the private predicates test rows against
 * fields of the shared ReportFilterViewModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;

using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;

using MongoDB.Bson;

namespace Lanmerel.Keep.Windows
{
	public partial class ReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
	{
		public async Task GenerateReport()
		{
			// The filter is replaced before the confirmation prompt, so cancelling still leaves a
			// fresh, empty filter in place.
			ReportFilterViewModel = new ReportFilterViewModel();
			if (ReportData.Any())
			{
				if (DXMessageBox.Show(Resources.You_are_about_to_generate_a_new_report_the_data_curently_displayed_may_be_changed, Resources.Warning, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK) return;
			}

			if (AutoFilterReport)
			{
				foreach (var item in AutoFilterValues)
				{
					// Each entry is read as a name, then a colon, then a value. Only the second
					// part is used as the value, and names other than StartDate and EndDate are
					// ignored.
					var values = item.Split(":"[0]);
					switch (values[0])
					{
						case "StartDate":
							{
								ReportFilterViewModel.StartDate = DateTime.Parse(values[1]);
								break;
							}
						case "EndDate":
							{
								ReportFilterViewModel.EndDate = DateTime.Parse(values[1]);
								break;
							}
						default:
							break;
					}
				}

				// Setting Ok lets the automatic path pass the same check that a confirmed dialog
				// does.
				ReportFilterViewModel.ButtonResult = PromptButtons.Ok;
			}
			else
			{
				ReportFilterViewModel = ReportFilterViewModel.ShowDialog(Folder, Filters);
			}

			IsSpecialCaptionSet = false;
			Caption = CommonName;

			if (ReportFilterViewModel.ButtonResult == PromptButtons.Ok)
			{
				IsGenerating = true;
				try
				{
					await LoadReportTypeData();
					await LoadAssociatedTypeData();

					if (DateType == "Week")
					{
						// Builds seven consecutive days from the start of the week that holds
						// DayInWeek. The week starts on Monday when InAndOut is set or any filter
						// is TimeAdjustment, and on Sunday otherwise.
						Days = Enumerable.Range(0, 7).Select(x => ObjectPersistence.StartOfWeek(ReportFilterViewModel.DayInWeek.Value, ReportFilterViewModel.InAndOut || ReportFilterViewModel.Filters.Any(y => y.Type.Equals("TimeAdjustment")) ? DayOfWeek.Monday : DayOfWeek.Sunday).AddDays(x)).ToArray();
					}

					if (Columns.Contains("LastEvent") || Columns.Contains("LastUsed") || Columns.Contains("LastUsedDays"))
					{
						LastUsedEvents = true;
					}

					if (Columns.Contains("ArrivalTime") || DateType == "Week")
					{
						// The range is one day when ArrivalDate or ArrivedAfter is set, otherwise
						// the week in Days. The end is the next midnight minus 1 ms, so day D
						// gives D 00:00:00.000 to D 23:59:59.999.
						var startingOn = ReportFilterViewModel.ArrivalDate ?? ReportFilterViewModel.ArrivedAfter?.Date ?? Days?.First();
						var endingOn = (ReportFilterViewModel.ArrivalDate ?? ReportFilterViewModel.ArrivedAfter?.Date ?? Days?.Last())?.AddDays(1).AddMilliseconds(-1);
						var i = 0;
						Events.Clear();

						// Fetches pages of 1000 with i as the page index. The loop stops on a page
						// shorter than 1000, once 10000 events are held, or when the view closes,
						// and each page is sorted newest first only within itself.
						while (!IsClosed)
						{
							var ev = await GlobalContext.Client.GetEventsAsync(Folder, i++, 1000, forKeys: new[] { GlobalContext.AccessGrantedEventType.Key, GlobalContext.AccessDeniedEventType.Key }, startingOn: startingOn, endingOn: endingOn);
							var events = ev.OrderByDescending(x => x.OccurredOn).Select(x => new ReportEventViewModel { Event = x, EventData = ObjectPersistence.BsonBase64To<IDictionary<string, object>>(x.EventDataBsonBase64) });
							Events = new ObservableCollection<ReportEventViewModel>(Events.Concat(events));
							if (ev.Count() != 1000 || Events.Count() >= 10000) break;
						}
					}

					// The previous run's custom column is taken out first, so repeated runs never
					// leave two of them.
					if (CustomFormColumn != null)
					{
						AvailableColumns.Remove(CustomFormColumn);
						AssignedColumns.Remove(CustomFormColumn);
					}

					if (Filters?.Any(x => x.Type == "CustomForm") == true && ReportFilterViewModel.IsCustomFormSelected)
					{
						// The key prefix "CustomData" matches the keys that
						// IsCustomFormDateInRange reads from row data.
						CustomFormColumn = new AssociationViewModel(new BaseInfo(), true)
						{
							CommonName = ReportFilterViewModel.CustomFormProperty.Property,
							Key = "CustomData" + ReportFilterViewModel.CustomFormProperty.Property
						};
						AvailableColumns.Add(CustomFormColumn);
						AssignedColumns.Add(CustomFormColumn);
					}

					SetReportData();
				}
				catch (Exception ex)
				{
					DXMessageBox.Show(GlobalContext.HandleException(ex, "ReportViewModel", "GenerateReport"), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
				}
				// Reached after both success and a caught exception, so the generating flag is
				// always cleared.
				IsGenerating = false;
			}
		}

		public async Task ScheduleReport()
		{
			ReportFilterViewModel = new ReportFilterViewModel();
			if (ReportData.Any())
			{
				if (DXMessageBox.Show(Resources.You_are_about_to_generate_a_new_report_the_data_curently_displayed_may_be_changed, Resources.Warning, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK) return;
			}

			if (ScheduleSupported)
			{
				ReportFilterViewModel = ReportFilterViewModel.ShowDialog(Folder as InstanceInfo, Filters, await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser), ReportItem, ReportMetadataType);

				IsSpecialCaptionSet = false;
				Caption = CommonName;

				if (ReportFilterViewModel.ButtonResult == PromptButtons.Ok)
				{
					IsDirty = false;
					Close();
				}
			}
		}

		/// <summary>
		/// For each access level, matches the folder's Person documents, unwinds ObjectLinks, keeps
		/// links to that level and returns the _id values. Results are merged, so a person in two
		/// levels appears once, and a larger timeout value is passed when Folder has no
		/// InFolderKey.
		/// </summary>
		async Task<string[]> GetPersonKeysForAccessLevels(IEnumerable<AccessLevelInfo> accessLevels)
		{
			var retVal = new string[0];
			foreach (var item in accessLevels)
			{
				var pipeline = new[] {
				new BsonDocument("$match", new BsonDocument {
						{ "$and",
							new BsonArray {
								new BsonDocument("InFolderId", ObjectId.Parse(Folder.Key)),
								new BsonDocument("_t", "Person")
							}
						}
			}),
			new BsonDocument("$unwind", "$ObjectLinks"),
			new BsonDocument("$match", new BsonDocument("ObjectLinks.LinkedObjectId", ObjectId.Parse(item.Key))),
			new BsonDocument
			{
				{ "$project",
					new BsonDocument
					{
						{ "_id", 1 }
					}
				}
			}
			};
				retVal = retVal.Concat((await GlobalContext.Client.AggregateAsync(Folder, "KeepObjects", pipeline, Folder?.InFolderKey == null ? 60 : 30)).Select(x => x["_id"].ToString())).ToArray();
			}
			return retVal.Distinct().ToArray();
		}

		/// <summary>
		/// Saving does no work here.
		/// </summary>
		public override Task Saving()
		{
			return Task.CompletedTask;
		}

		private bool MatchesBadgeFilter(ReportItemViewModel x)
		{
			// Objects that are not PersonInfo yield null, so they match only when BadgeKey is
			// null. SingleOrDefault throws if a person has more than one BadgeType link.
			return this.ReportFilterViewModel.BadgeKey == (x.Object as PersonInfo)?.ObjectLinks?.SingleOrDefault(y => y.Relation == "BadgeType")?.LinkedObjectKey;
		}
		private bool IsUnusedLongEnough(IDictionary<string, object> x)
		{
			// The LastUsedDays value must be a boxed int, or the cast throws.
			return (int)x["LastUsedDays"] >= ReportFilterViewModel.DaysNotUsed;
		}
		private bool IsCustomFormDateInRange(IDictionary<string, object> x)
		{
			// True only when the custom value is a DateTime and a start date is set with the value
			// on or after it. An end date, when given, must also not be passed, so without a start
			// date this is always false.
			return (x.ContainsKey("CustomData" + ReportFilterViewModel.CustomFormProperty.Property) && x["CustomData" + ReportFilterViewModel.CustomFormProperty.Property] is DateTime customFormValue)
					   && (ReportFilterViewModel.CustomFormPropertyStartDate.HasValue && customFormValue >= ReportFilterViewModel.CustomFormPropertyStartDate)
					   && (!ReportFilterViewModel.CustomFormPropertyEndDate.HasValue || ((DateTime)x["CustomData" + ReportFilterViewModel.CustomFormProperty.Property]) <= ReportFilterViewModel.CustomFormPropertyEndDate);
		}
	}
}
