/*
 * Rebuilds the report's row collection from the loaded objects and then narrows it with the active
 * filters. Each row is an ExpandoObject used as a string-keyed dictionary and filled by
 * AddReportData from the main object and, depending on the association type, from a day, an
 * associated item or a single card. Duplicate removal runs first, then each filter in turn
 * replaces ReportData with a new collection holding only the rows it keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System.Dynamic;
using System.Collections;
using System.Windows;
using DevExpress.Xpf.DocumentViewer;

namespace Lanmerel.Keep.Windows
{
    public partial class ReportViewModel : GenericDocumentViewModel<GenericInfo, ReportModel>
    {
        private void SetReportData()
        {
            // Clearing first means a call with null KeepObjects, or with no keyed assigned column,
            // leaves an empty report, though the filters below still run over it.
            ReportData.Clear();

            if (KeepObjects != null)
            {
                if (AssignedColumns.Any(x => x.Key != null))
                {
                    foreach (var KeepObject in KeepObjects)
                    {
                        // AssociatedType is tested before ReportType, so a report whose associated
                        // type is "None" or "Week" takes those branches even when it is an
                        // AccessLevel report.
                        if (AssociatedType == "None")
                        {
                            IDictionary<string, object> Data = new ExpandoObject();
                            AddReportData(KeepObject.Object, Data);
                            ReportData.Add(Data);
                        }
                        else if (AssociatedType == "Week")
                        {
                            // A week report yields one row per day for each object, and each row
                            // carries that day under the "Date" key next to the object's values.
                            foreach (var Day in Days)
                            {
                                IDictionary<string, object> Data = new ExpandoObject();
                                Data.Add("Date", Day);
                                AddReportData(KeepObject.Object, Data);
                                ReportData.Add(Data);
                            }
                        }
                        else if (ReportType == "AccessLevel" && KeepObject.Associations != null)
                        {
                            foreach (var KeepAssociation in KeepObject.Associations)
                            {
                                var Person = KeepAssociation as PersonInfo;
                                if (Person != null && Person != null && Person.CardAssignments.Any())
                                {
                                    // The full card list is kept so it can be put back once the
                                    // per-card rows are built.
                                    var allCards = Person.CardAssignments;
                                    // foreach evaluates Person.CardAssignments once, so replacing
                                    // the property inside the loop does not change which cards are
                                    // visited. A person with three cards yields three rows, each
                                    // built while CardAssignments holds only that one card.
                                    foreach (var card in Person.CardAssignments)
                                    {
                                        var Data = new ExpandoObject() as IDictionary<string, object>;
                                        var PersonOneCard = Person;
                                        PersonOneCard.CardAssignments = new[] { card };
                                        AddReportData(KeepObject.Object, Data);
                                        AddReportData(PersonOneCard, Data);
                                        AddReportData(card, Data);
                                        ReportData.Add(Data);
                                    }
                                    // Restores the person's original card list after the loop has
                                    // set it to a single card on each pass.
                                    Person.CardAssignments = allCards;
                                }
                                else
                                {
                                    // Associations that are not a person, or persons with no
                                    // cards, still get one row combining the object with the
                                    // association.
                                    IDictionary<string, object> Data = new ExpandoObject();
                                    AddReportData(KeepObject.Object, Data);
                                    AddReportData(KeepAssociation, Data);
                                    ReportData.Add(Data);
                                }
                            }
                        }
                        else
                        {
                            if (KeepObject.Associations != null)
                            {
                                foreach (var KeepAssociation in KeepObject.Associations)
                                {
                                    IDictionary<string, object> Data = new ExpandoObject();
                                    AddReportData(KeepObject.Object, Data);
                                    AddReportData(KeepAssociation, Data);
                                    ReportData.Add(Data);
                                }
                            }
                        }
                    }
                }
            }

            if (NoDuplicates)
            {
                // Rows that ExpandoObjectComparer treats as equal collapse to one, and Distinct
                // keeps the first of each group in its original order.
                ReportData = new ObservableCollection<IDictionary<string, object>>(ReportData.Distinct(ExpandoObjectComparer.Default()).OfType<IDictionary<string, object>>());
            }

            if (Filters?.Any(x => x.Type == "DaysNotUsed") == true)
            {
                // Every row must hold an int under "LastUsedDays", because the value is unboxed
                // directly. A row with 30 is kept when DaysNotUsed is 30 and dropped when it is
                // 31.
                ReportData = new ObservableCollection<IDictionary<string, object>>(ReportData.Where(x => ((int)x["LastUsedDays"]) >= this.ReportFilterViewModel.DaysNotUsed));
            }

            if (Filters?.Any(x => x.Type == "ArrivalDate") == true)
            {
                // Rows without an "ArrivalTime" key are kept, and rows whose arrival is the text
                // "Never" are dropped.
                ReportData = new ObservableCollection<IDictionary<string, object>>(ReportData.Where(x => x.ContainsKey("ArrivalTime") ? ((string)x["ArrivalTime"]) != "Never" : true));
            }

            if (Filters?.Any(x => x.Type == "ArrivedAfter") == true)
            {
                var date = DateTime.MinValue;
                ReportData = new ObservableCollection<IDictionary<string, object>>(ReportData.Where(x =>
                {
                    // Here both missing and "Never" arrivals are kept. A parsed time is kept only
                    // if it is on or after ArrivedAfter, and text that fails to parse drops the
                    // row.
                    if (!x.ContainsKey("ArrivalTime")) return true;
                    if (((string)x["ArrivalTime"]) != "Never")
                    {
                        return DateTime.TryParse((string)x["ArrivalTime"], out date) ? date >= this.ReportFilterViewModel.ArrivedAfter : false;
                    }
                    else
                    {
                        return true;
                    }
                }));
            }

            if (this.ReportFilterViewModel.CustomFormProperty?.IsDateTime == true)
            {
                if (this.ReportFilterViewModel.CustomFormPropertyStartDate != null)
                {
                    ReportData = new ObservableCollection<IDictionary<string, object>>(ReportData.Where(x =>
                    {
                        // A row survives only if its "CustomData" plus property-name entry is a
                        // DateTime on or after the start date and, when an end date is set, on or
                        // before it. A missing key or a non-DateTime value drops the row, and a
                        // null end date leaves no upper limit.
                        return x.ContainsKey($"CustomData{this.ReportFilterViewModel.CustomFormProperty.Property}") && x[$"CustomData{this.ReportFilterViewModel.CustomFormProperty.Property}"] is DateTime ?
                        (DateTime)x[$"CustomData{this.ReportFilterViewModel.CustomFormProperty.Property}"] >= this.ReportFilterViewModel.CustomFormPropertyStartDate
                        ? (this.ReportFilterViewModel.CustomFormPropertyEndDate != null ? ((DateTime)x[$"CustomData{this.ReportFilterViewModel.CustomFormProperty.Property}"]) <= this.ReportFilterViewModel.CustomFormPropertyEndDate : true)
                         : false : false;
                    }));
                }
            }
        }
    }
}
