/*
 * Code-behind for the alarm definition panel. It keeps the filter editor button enabled only while
 * the bound view model reports assigned event types, and it opens a filter editor dialog over the
 * view model's filter query text. Columns for the dialog are built from every event of each
 * assigned event type: each event's Base64 BSON payload is decoded, and the first supported
 * occurrence of each field name becomes a filter column. Loaded and Unloaded are forwarded to the
 * DataContext, which must be a PanelViewModel.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors.Settings;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for AlarmDefinitionView.xaml
    /// </summary>
    public partial class AlarmDefinitionView : UserControl
    {
        public AlarmDefinitionViewModel AlarmDefinitionViewModel { get; set; }

        public AlarmDefinitionView()
        {
            InitializeComponent();
            // Starts disabled; only the PropertyChanged handler below turns it on again, once the
            // view model raises HasAssignedEventTypes.
            FilterQuery.ActualButtons[0].IsEnabled = false;
            DataContextChanged += OnDataContextChanged;
            Loaded += async (object sender, RoutedEventArgs e) => await ((PanelViewModel)DataContext).Loaded();
            Unloaded += (object sender, RoutedEventArgs e) => ((PanelViewModel)DataContext).Unloaded();
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old context is read with as, so a context of another type is skipped, while the
            // new one is cast directly and throws if it is neither null nor an
            // AlarmDefinitionViewModel.
            var oldViewModel = e.OldValue as AlarmDefinitionViewModel;
            if (oldViewModel != null)
                oldViewModel.PropertyChanged -= PropertyChanged;
            AlarmDefinitionViewModel = (AlarmDefinitionViewModel)DataContext;
            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (AlarmDefinitionViewModel != null)
                AlarmDefinitionViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AlarmDefinitionViewModel.HasAssignedEventTypes))
            {
                FilterQuery.ActualButtons[0].IsEnabled = AlarmDefinitionViewModel.HasAssignedEventTypes;
            }
        }

        private void FilterQueryEditor(object sender, RoutedEventArgs e)
        {
            var criteria = AlarmDefinitionViewModel.FilterQuery?.ToFilterCriteria();
            
            // A backslash in the legacy string form marks a custom expression that the editor
            // cannot represent, so the dialog is never opened for it.
            if (criteria?.LegacyToString()?.IndexOf(@"\") > -1)
            {
                DXMessageBox.Show(Properties.Resources.Filter_Query_Editor_Does_Not_Support_Custom_Expressions,
                           Properties.Resources.Filter_Query_Editor, MessageBoxButton.OKCancel);
                return;
            }

            if (string.IsNullOrEmpty(AlarmDefinitionViewModel.FilterQuery) || criteria != null)
            {
                // An empty query opens the editor with null criteria, that is, with no starting
                // filter; LoadFilterColumns is handed over as a delegate rather than awaited here.
                var filterEditor = FilterEditorViewModel.ShowDialog(LoadFilterColumns, criteria);
            
                if (filterEditor.ButtonResult == PromptButtons.Ok)
                {
                    // Only an OK result writes back, with the criteria turned into query text
                    // using the columns the dialog ended up with.
                    AlarmDefinitionViewModel.FilterQuery = filterEditor.FilterCriteria.ToFilterQuery(filterEditor.FilterColumns);
                }
            }
            else
            {
                DXMessageBox.Show(Properties.Resources.Unsupported_filter_query_Please_manually_modify_the_filter_query_or_remove_it_to_use_the_filter_editor,
                    Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async Task<IEnumerable<FilterColumn>> LoadFilterColumns()
        {
            var filterColumns = new List<FilterColumn>();
            var events = new List<EventMessageData>();

            // Requests run one event type at a time, each awaited before the next, and all events
            // are gathered before any column is built; no assigned types gives an empty list.
            foreach (var eventTypeKey in AlarmDefinitionViewModel.AssignedEventTypes.Select(x => x.Key).ToArray())
            {
                events.AddRange(await GlobalContext.Client.GetEventsAsync(AlarmDefinitionViewModel.Folder, forKeys: new string[] { eventTypeKey }));
            }

            foreach (EventMessageData eventData in events)
            {
                var bsonDocument = BsonSerializer.Deserialize<BsonDocument>(Convert.FromBase64String(eventData.EventDataBsonBase64));
                InitializeFilterColumns(filterColumns, bsonDocument);
            }

            return filterColumns;
        }

        private void InitializeFilterColumns(List<FilterColumn> filterColumns, BsonDocument bsonDocument)
        {
            foreach (var bsonElement in bsonDocument)
            {
                // The first occurrence of a field name wins: if Count is Int32 in one event and
                // Int64 in a later one, the column stays int. A field first seen with an unmapped
                // type is not added, so a later event can still add it.
                if (!filterColumns.Any(x => x.FieldName == bsonElement.Name))
                {
                    var type = bsonElement.Value is BsonString ? typeof(string) :
                        bsonElement.Value is BsonInt32 ? typeof(int) :
                        bsonElement.Value is BsonInt64 ? typeof(Int64) :
                        bsonElement.Value is BsonBoolean ? typeof(bool) :
                        bsonElement.Value is BsonDateTime ? typeof(DateTime) :
                        null as Type;

                    // Doubles, nested documents, arrays and other unmapped BSON types give null
                    // and are skipped, as are date-time fields, so only string, int, long and bool
                    // fields become columns.
                    if (type != null && type != typeof(DateTime))
                    {
                        // Strings get a regular-expression mask that limits the characters
                        // allowed; int and long fields get null edit settings.
                        var editSettings = type == typeof(string) ? new TextEditSettings() { MaskType = MaskType.RegEx, Mask = @"([\w,\d,\s,@,-])*" } :
                            type == typeof(bool) ? new CheckEditSettings() as BaseEditSettings :
                            type == typeof(DateTime) ? new DateEditSettings() { Mask = "G", MaskUseAsDisplayFormat = true } as BaseEditSettings :
                            null;

                        filterColumns.Add(new CustomGridFilterColumn()
                        {
                            ColumnCaption = bsonElement.Name.AddSpacesToSentence(true),
                            FieldName = bsonElement.Name,
                            ColumnType = type,
                            EditSettings = editSettings
                        });
                    }
                }
            }
        }
    }
}
