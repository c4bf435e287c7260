/*
 * Code-behind for the reader view. The Cameras tab is shown only when a video player plugin is
 * registered, and the control's load and unload events are forwarded to its `PanelViewModel`. It
 * also watches the reader view model for new `AssignedScheduleDurations` and rebuilds one checkbox
 * column per schedule in `AccessGrid` whenever that collection is replaced or changes.
 */
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Interaction logic for EngageReaderView.xaml
    /// </summary>
    public partial class EngageReaderView : UserControl
    {
        private EngageReaderViewModel EngageReaderViewModel { get; set; }
        public EngageReaderView()
        {
            InitializeComponent();

            if (GlobalContext.VideoPlayerPlugins.Any())
            {
                CamerasTab.Visibility = Visibility.Visible;
            }

            DataContextChanged += OnDataContextChanged;
            Loaded += async (sender, e) =>
            {
                // `DataContext` is expected to be a `PanelViewModel` when these events fire; the
                // cast fails otherwise.
                await ((PanelViewModel)DataContext).Loaded();
            };
            Unloaded += (sender, e) =>
            {
                ((PanelViewModel)DataContext).Unloaded();
            };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (EngageReaderViewModel != null)
                EngageReaderViewModel.PropertyChanged -= PropertyChanged;
            EngageReaderViewModel = (EngageReaderViewModel)DataContext;
            // The handler is detached from the old context and attached to the new one on every
            // DataContext change.
            if (EngageReaderViewModel != null)
                EngageReaderViewModel.PropertyChanged += PropertyChanged;
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EngageReaderViewModel.AssignedScheduleDurations))
            {
                GenerateAccessGridColumns();
                // Each new collection gets its own change handler, so adding or removing schedules
                // also rebuilds the columns.
                EngageReaderViewModel.AssignedScheduleDurations.CollectionChanged += (x, y) =>
                {
                    GenerateAccessGridColumns();

                };
            }
        }

        private void GenerateAccessGridColumns()
        {
            // Schedule columns are recognized by their header containing the localized Schedule
            // text, so they are cleared before being rebuilt and other columns are kept.
            foreach (var col in AccessGrid.Columns.Where(x => ((string)x.Header)?.Contains(Properties.Resources.Schedule) ?? false).ToList())
            {
                AccessGrid.Columns.Remove(col);
            }

            // For example, a duration with `Index` 0 gives a column headed with the Schedule text
            // followed by "1", bound to entry 0 of the row's `AccessSchedules`.
            foreach (var item in EngageReaderViewModel.AssignedScheduleDurations)
            {
                AccessGrid.Columns.Add(new DevExpress.Xpf.Grid.GridColumn
                {
                    Header = string.Format("{0} {1}", Properties.Resources.Schedule, item.Index + 1),
                    HeaderTemplate = (DataTemplate)Application.Current.FindResource("ScheduleTemplate"),
                    CellTemplate = GetScheduleCellTemplate(item.Index)
                });
            }
        }

        /// <summary>
        /// Builds the cell template in code because the binding path depends on `index`. The
        /// template is a white `Grid` holding a centered `CheckEdit` that is bound to the
        /// `IsSelected` of the row's schedule at that position.
        /// </summary>
        private DataTemplate GetScheduleCellTemplate(int index)
        {
            //Create the visual tree
            var FEFactoryGrid = new FrameworkElementFactory(typeof(Grid));
            FEFactoryGrid.SetValue(Grid.BackgroundProperty, Brushes.White);

            var FEFactoryCheckEdit = new FrameworkElementFactory(typeof(DevExpress.Xpf.Editors.CheckEdit));
            FEFactoryCheckEdit.SetBinding(DevExpress.Xpf.Editors.CheckEdit.IsCheckedProperty, new Binding($"RowData.Row.AccessSchedules[{index}].IsSelected"));
            FEFactoryCheckEdit.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);

            FEFactoryGrid.AppendChild(FEFactoryCheckEdit);

            //Create the DataTemplate
            var dataTemplate = new DataTemplate();
            dataTemplate.VisualTree = FEFactoryGrid;

            return dataTemplate;
        }
    }
}
