/*
 * Shows a modal checklist of associable objects and reports which ones are chosen. Both ShowDialog
 * overloads turn each AssociationViewModel in items into a row keyed by its Key and pre-tick rows
 * whose Key appears among assignedItems. They sort the rows by CommonName and block until the
 * window closes. Callers then read ButtonResult and BatchAssignmentItems.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class BatchAssignmentViewModel
    {
        private BatchAssignmentView BatchAssignmentView { get; set; }
        public virtual ObservableCollection<BatchAssignmentItemViewModel> BatchAssignmentItems { get; set; }
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public static BatchAssignmentViewModel ShowDialog(IList items, IList assignedItems)
        {
            var viewModel = ViewModelSource.Create<BatchAssignmentViewModel>();
            // Only this overload accepts null items, treating them as an empty list; assignedItems
            // must be non-null in both overloads.
            items = items ?? new List<BatchAssignmentItemViewModel>();

            // Entries of other types are skipped. Example: items Zeta (key 1) and Alpha (key 2),
            // with key 1 assigned, give Alpha unticked followed by Zeta ticked.
            viewModel.BatchAssignmentItems = new ObservableCollection<BatchAssignmentItemViewModel>(items.OfType<AssociationViewModel>().Select(x =>
                new BatchAssignmentItemViewModel
                {
                    Key = x.Key,
                    CommonName = x.CommonName,
                    IsSelected = assignedItems.OfType<AssociationViewModel>().Any(y => y.Key == x.Key)
                }
            ).OrderBy(z => z.CommonName));

            viewModel.BatchAssignmentView = new BatchAssignmentView()
            {
                Owner = GlobalContext.MainView,
                Title = "Batch Assignment"
            };
            viewModel.BatchAssignmentView.DataContext = viewModel;
            viewModel.BatchAssignmentView.ShowDialog();
            return viewModel;
        }

        /// <summary>
        /// Same as the overload above but with a caller-chosen title, and items must not be null
        /// here.
        /// </summary>
        public static BatchAssignmentViewModel ShowDialog(IList items, IList assignedItems, string title)
        {
            var viewModel = ViewModelSource.Create<BatchAssignmentViewModel>();
            viewModel.BatchAssignmentItems = new ObservableCollection<BatchAssignmentItemViewModel>(items.OfType<AssociationViewModel>().Select(x =>
                new BatchAssignmentItemViewModel
                {
                    Key = x.Key,
                    CommonName = x.CommonName,
                    IsSelected = assignedItems.OfType<AssociationViewModel>().Any(y => y.Key == x.Key)
                }
            ).OrderBy(z => z.CommonName));

            viewModel.BatchAssignmentView = new BatchAssignmentView()
            {
                Owner = GlobalContext.MainView,
                Title = title
            };
            viewModel.BatchAssignmentView.DataContext = viewModel;
            viewModel.BatchAssignmentView.ShowDialog();
            return viewModel;
        }

        public void Ok()
        {
            // Stays Cancel unless this runs, so any other way of closing counts as cancel.
            ButtonResult = PromptButtons.Ok;
            this.BatchAssignmentView.Close();
        }
    }
}
