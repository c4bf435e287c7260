/*
 * Collects the HgProcedure objects of a folder through paged searches and shows the editable ones
 * as list rows. Create sets Folder after building the proxy, and Initialize performs the first
 * load, closing the panel if it fails. RefreshRequired messages for the same folder and the
 * HgProcedureInfo type reload the list.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class TriggersAndProceduresListViewModel : ListViewModel<TriggersAndProceduresListItemViewModel>
    {
        public TriggersAndProceduresListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async (x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(HgProcedureInfo))
                {
                    await LoadData();
                }
            });
        }

        public static Task<TriggersAndProceduresListViewModel> Create(FolderInfo folder)
        {

            var vm = ViewModelSource.Create(() => new TriggersAndProceduresListViewModel
            {
                Caption = Properties.Resources.Triggers_and_Procedures,
                CaptionImage = DevExpress.Xpf.Core.DXImageHelper.GetImageSource("/Images/Programming/Scripts_16x16.png")
            });

            vm.Folder = folder;

            return Task.FromResult(vm);
        }
        protected async override Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, "TriggersAndProceduresListViewModel", "Initialize"), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var hgProceduresList = new List<HgProcedureInfo>();
                var page = 0;
                IEnumerable<HgProcedureInfo> hgProceduresResult;

                // Pages are requested from 0 upward, and the loop continues while a page holds at
                // least 1000 results, which is taken as a full page. Example: pages of 1000 and
                // then 250 take two requests. Pages of 1000 and then none also take two, with the
                // second ending at the break.
                do
                {
                    hgProceduresResult = (await GlobalContext.Client.SearchAsync(Folder, "type:HgProcedure", page++)).OfType<HgProcedureInfo>();
                    if (!hgProceduresResult.Any())
                    {
                        break;
                    }
                    // Read-only entries are dropped only after the page has been counted, so the
                    // page-size test still sees the unfiltered count.
                    hgProceduresList.AddRange(hgProceduresResult.Where(x => !GlobalContext.IsReadOnly(x)));
                } while (hgProceduresResult.Count() >= 1000);

                // Clearing happens only after all pages arrive, so a failing search keeps the
                // previous rows.
                ItemsCollection.Clear();

                ItemsCollection.AddRange(hgProceduresList.Select(x => new TriggersAndProceduresListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                if (!IsInitialized)
                {
                    throw ex;
                }

                GlobalContext.HandleException(ex, "TriggersAndProceduresListViewModel", "LoadData");
            }
        }

        public void AddTriggerAndProcedure()
        {
            // Opens a new document with a null Key. The factory builds the editor view model only
            // when it is invoked.
            Messenger.Default.Send(new ShowDocumentRequest() { Key = null, ViewModelFactory = async () => await TriggerAndProcedureViewModel.Create(Folder) });
        }
    }
}
