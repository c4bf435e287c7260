/*
 * Shows a modal dialog with two checklists, one of settings to copy and one of items to copy them
 * to, and reports the user's picks. ShowDialog builds both lists sorted by name, blocks until the
 * window closes and returns the view model for the caller to read ButtonResult, Settings and
 * Items.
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
    public class CopySettingsViewModel
    {
        private CopySettingsView CopySettingsView { get; set; }
        public virtual ObservableCollection<CopySettingsItemViewModel> Settings { get; set; }
        public virtual ObservableCollection<CopySettingsItemViewModel> Items { get; set; }
        public PromptButtons ButtonResult { get; set; } = PromptButtons.Cancel;

        public static CopySettingsViewModel ShowDialog(IList items, IList assignedItems, IList settings, IList assignedSettings, string title)
        {
            var viewModel = ViewModelSource.Create<CopySettingsViewModel>();
            // Settings are plain strings, so their rows have no Key and all start unticked.
            viewModel.Settings = new ObservableCollection<CopySettingsItemViewModel>(settings.OfType<string>().Select(x =>
                new CopySettingsItemViewModel
                {
                    CommonName = x,
                    IsSelected = false
                }
            ).OrderBy(z => z.CommonName));

            // Only AssociationViewModel entries become rows, ticked when their Key appears among
            // assignedItems; items, assignedItems and settings must all be non-null.
            viewModel.Items = new ObservableCollection<CopySettingsItemViewModel>(items.OfType<AssociationViewModel>().Select(x =>
                new CopySettingsItemViewModel
                {
                    Key = x.Key,
                    CommonName = x.CommonName,
                    IsSelected = assignedItems.OfType<AssociationViewModel>().Any(y => y.Key == x.Key)
                }
            ).OrderBy(z => z.CommonName));

            viewModel.CopySettingsView = new CopySettingsView()
            {
                Owner = GlobalContext.MainView,
                Title = title
            };
            viewModel.CopySettingsView.DataContext = viewModel;
            viewModel.CopySettingsView.ShowDialog();
            return viewModel;
        }

        public void Ok()
        {
            ButtonResult = PromptButtons.Ok;
            this.CopySettingsView.Close();
        }

        /// <summary>
        /// Unlike Ok, this leaves ButtonResult at Cancel.
        /// </summary>
        public void Close()
        {
            this.CopySettingsView.Close();
        }
    }
}
