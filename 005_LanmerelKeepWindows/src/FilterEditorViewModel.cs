using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Lanmerel.Keep.Windows;
using DevExpress.Data.Filtering;

#pragma warning disable CS8618

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Filter dialog whose columns are loaded asynchronously through a caller-supplied delegate;
    /// callers read FilterCriteria and ButtonResult after it closes.
    /// </summary>
    public class FilterEditorViewModel : PanelViewModel
    {   
        private FilterEditorView FilterQueryView { get; set; }

        // Function pointer for Loading FilterColumns
        private Func<Task<IEnumerable<FilterColumn>>> LoadFilterColumns { get; set; }
        
        // Available Columns
        public virtual ObservableCollection<FilterColumn> FilterColumns { get; set; }

        // Method triggered by POCO viewModel when FilterColumns is changed.
        public void OnFilterColumnsChanged()
        {
            // The loading overlay stays up until Initialize assigns the column collection, which
            // raises this change.
            this.ShowLoading = false;
        }

        public virtual bool ShowLoading { get; set; } = true;
        public CriteriaOperator FilterCriteria { get; set; }
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        /// <summary>
        /// This method Works like MessageBox.Show, where ButtonResult references your button result.
        /// Valid Buttons: Ok and Cancel (both are optional).
        /// </summary>
        /// <param name="loadFilterColumns"> Loads the available columns. </param>
        /// <param name="filterCriteria"> Filter criteria of the existing filter </param>
        public static FilterEditorViewModel ShowDialog(Func<Task<IEnumerable<FilterColumn>>> loadFilterColumns,
            CriteriaOperator filterCriteria)
        {
            var vm = ViewModelSource.Create<FilterEditorViewModel>(() => new FilterEditorViewModel());
            vm.LoadFilterColumns = loadFilterColumns;
            // The existing criteria are handed to the view once loading finishes, and the view
            // writes them back on close.
            vm.FilterCriteria = filterCriteria;

            // Create/show dialog allowing user to create or edit filter.
            vm.FilterQueryView = new FilterEditorView { 
                Owner = GlobalContext.MainView,
                DataContext = vm
            };
            // Blocks until the window closes; the view saves the filter on any close, so
            // FilterCriteria changes even on Cancel and ButtonResult tells whether to use it.
            vm.FilterQueryView.ShowDialog();

            return vm;
        }

        /// <summary>
        /// Loads the available filter columns.
        /// </summary>
        protected override async Task Initialize()
        {
            // The delegate must not be null; any exception it throws surfaces through the view's
            // awaited Loaded call.
            var availableColumns = await LoadFilterColumns();
            FilterColumns = new ObservableCollection<FilterColumn>(availableColumns);
        }


        public void Ok()
        {
            ButtonResult = PromptButtons.Ok;
            FilterQueryView.Close();
        }

        public void Cancel()
        {
            FilterQueryView.Close();
        }
    }
}
