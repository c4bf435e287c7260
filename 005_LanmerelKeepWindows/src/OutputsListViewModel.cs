using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides a view model for outputs list
    /// </summary>
    public class OutputsListViewModel : ListViewModel<OutputsListItemViewModel>
    {
        /// <summary>
        /// Sets up messenger to refresh when data is changed
        /// </summary>
        public OutputsListViewModel() : base()
        {
            // Reloads when a RefreshRequired message names this folder and output records; all
            // other messages are ignored.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                //refreshes the list when any output is modified
                try
                {
                    if (x.FolderKey == Folder.Key && x.ForType == typeof(DorveviaOutputInfo)) await LoadData();
                }
                catch (Exception ex)
                {
                    GlobalContext.HandleException(ex, nameof(OutputsListViewModel), nameof(LoadData));
                }
            });
        }

        /// <summary>
        /// Creates the list of outputs
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static Task<OutputsListViewModel> Create(FolderInfo folder)
        {
            // ViewModelSource builds the proxy that raises change notifications.
            var vm = ViewModelSource.Create(() => new OutputsListViewModel
            {
                Caption = Resources.Outputs,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Support/Suggestion_16x16.png")
            });

            // Folder is needed by LoadData and by the refresh handler.
            vm.Folder = folder;

            return Task.FromResult(vm);
        }

        /// <summary>
        /// Displays the output list
        /// </summary>
        protected override async Task Initialize()
        {
            // A failure on first load is reported and the panel closes.
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(OutputsListViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Close();
            }
        }

        /// <summary>
        /// Loads the outputs of the folder that are not linked to a reader
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                // The search returns every output in the folder; outputs linked to a reader are
                // filtered out below.
                var items = await GlobalContext.Client.SearchAsync(Folder, "type:DorveviaOutput");
                // Cleared only after the search succeeds, so errors keep the previous rows.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(
                    items.OfType<DorveviaOutputInfo>()
                        .Where(x => !x.ObjectLinks.Any(y => y.Relation == "Reader"))
                        .Select(x => new OutputsListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Rethrown before initialization for Initialize to report; afterwards handled and
                // the old rows are kept.
                if (!IsInitialized) throw ex;

                GlobalContext.HandleException(ex, nameof(OutputsListViewModel), nameof(LoadData));
            }
        }
    }
}
