using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.EditStrategy;
using DevExpress.Xpf.Grid;
using Lanmerel.Keep.WebApi.Model;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The screens' search-as-you-type picker: a combo box whose list comes from SearchBoxItemsSourceConverter.
    /// In the cell of a list of AssociationViewModel (App.xaml's AssociationTemplate) it picks the row's object: from the
    /// Candidates that the grid's view names, less the rows already listed, or, where it names none or the list is null,
    /// from a search of the server for the view's SearchType and the typed text (insert mode). Such a view adds rows through
    /// its new item row, and its RefreshCommand, which the view hands to its view model, commits a pending row edit;
    /// RemoveCommand removes a row. A cell whose row is no AssociationViewModel (a visit's host or visitor) and whose ItemsSource is the
    /// row's list of AssociationViewModel gets what the search finds in that list; its EditValue binding takes the pick.
    /// </summary>
    public class SearchBox : ComboBoxEdit
    {
        static readonly SearchBoxItemsSourceConverter ItemsSourceConverter = new SearchBoxItemsSourceConverter();

        public static readonly RoutedCommand RemoveCommand = new RoutedCommand(nameof(RemoveCommand), typeof(SearchBox));

        public static readonly DependencyProperty CandidatesProperty = DependencyProperty.RegisterAttached("Candidates", typeof(IEnumerable), typeof(SearchBox),
            new PropertyMetadata((d, e) => AddRows((GridViewBase)d)));

        public static readonly DependencyProperty SearchTypeProperty = DependencyProperty.RegisterAttached("SearchType", typeof(string), typeof(SearchBox),
            new PropertyMetadata((d, e) => AddRows((GridViewBase)d)));

        // Bound OneWayToSource to the view model's Refresh…AssociationsCommand, which its save runs before it reads the trackers.
        public static readonly DependencyProperty RefreshCommandProperty = DependencyProperty.RegisterAttached("RefreshCommand", typeof(DelegateCommand), typeof(SearchBox),
            new PropertyMetadata(null, null, (d, value) => value ?? new DelegateCommand(() => ((DataViewBase)d).CommitEditing())));

        public static readonly DependencyProperty RowProperty = DependencyProperty.Register(nameof(Row), typeof(object), typeof(SearchBox),
            new PropertyMetadata((d, e) => ((SearchBox)d).UpdateItems()));

        public static IEnumerable GetCandidates(DependencyObject view) => (IEnumerable)view.GetValue(CandidatesProperty);
        public static void SetCandidates(DependencyObject view, IEnumerable value) => view.SetValue(CandidatesProperty, value);
        public static string GetSearchType(DependencyObject view) => (string)view.GetValue(SearchTypeProperty);
        public static void SetSearchType(DependencyObject view, string value) => view.SetValue(SearchTypeProperty, value);
        public static DelegateCommand GetRefreshCommand(DependencyObject view) => (DelegateCommand)view.GetValue(RefreshCommandProperty);
        public static void SetRefreshCommand(DependencyObject view, DelegateCommand value) => view.SetValue(RefreshCommandProperty, value);

        /// <summary>
        /// The AssociationViewModel of the cell's row, or a row that lists its choices as the box's ItemsSource.
        /// </summary>
        public object Row
        {
            get => GetValue(RowProperty);
            set => SetValue(RowProperty, value);
        }

        GridControl Grid { get; set; }

        bool IsInsertMode => Grid != null && GetCandidates(Grid.View) == null;

        static SearchBox()
        {
            CommandManager.RegisterClassCommandBinding(typeof(GridControl), new CommandBinding(RemoveCommand,
                (sender, e) => ((IList)((GridControl)sender).ItemsSource).Remove(e.Parameter), (sender, e) => e.CanExecute = true));
        }

        static void AddRows(GridViewBase view)
        {
            view.AddingNewRow -= AddRow;
            view.AddingNewRow += AddRow;
        }

        static void AddRow(object sender, AddingNewEventArgs e) => e.NewObject = new AssociationViewModel();

        protected override void OnLoadedInternal()
        {
            base.OnLoadedInternal();
            for (DependencyObject parent = this; parent != null && Grid == null; parent = VisualTreeHelper.GetParent(parent))
                Grid = parent as GridControl;
            UpdateItems();
        }

        protected override void OnPopupOpened()
        {
            base.OnPopupOpened();
            UpdateItems();
        }

        // The choices: the candidates (BaseInfo ones wrapped) less the rows listed, or in insert mode the row's SearchResults.
        void UpdateItems()
        {
            if (Grid == null || !(Row is AssociationViewModel row))
                return;
            var candidates = GetCandidates(Grid.View);
            ItemsSource = ItemsSourceConverter.Convert(new object[] { IsInsertMode, row,
                candidates as IEnumerable<IInfoViewModel> ?? candidates?.OfType<BaseInfo>().Select(x => new AssociationViewModel(x)).ToList(),
                Grid.ItemsSource, true }, typeof(object), null, CultureInfo.CurrentCulture);
        }

        async Task Search(string text)
        {
            var found = await GlobalContext.Client.SearchAsync((Grid.DataContext as PanelViewModel)?.Folder ?? GlobalContext.CurrentFolder,
                $"type:{GetSearchType(Grid.View)} /{Regex.Escape(text)}/i");
            var results = (Row as AssociationViewModel)?.SearchResults ?? (ICollection<AssociationViewModel>)ItemsSource;
            results.Clear();
            results.AddRange(found.Select(x => new AssociationViewModel(x)));
            UpdateItems();
        }

        // A pick sets the row's Key and Item (the Item setter keeps the one it replaces for the save's Update).
        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            base.OnEditValueChanged(oldValue, newValue);
            if (Row is AssociationViewModel row && SelectedItem is AssociationViewModel picked && picked.Item?.Key != row.Item?.Key)
            {
                row.Key = picked.Key;
                row.Item = picked.Item;
            }
        }

        protected override EditStrategyBase CreateEditStrategy() => new SearchStrategy(this);

        class SearchStrategy : ComboBoxEditStrategy
        {
            public SearchStrategy(ComboBoxEdit editor) : base(editor) { }

            // Typed text in insert mode searches the server.
            protected override void ProcessChangeText(ChangeTextItem item, bool showPopup = true)
            {
                if (Editor is SearchBox box && box.IsInsertMode && box.Row != null)
                    _ = box.Search(item.Text);
                base.ProcessChangeText(item, showPopup);
            }
        }
    }
}
