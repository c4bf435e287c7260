/*
 * Loads the floorplans of a folder into the list, either straight from the folder or, with
 * IncludeChildFolders set, through a type search. The list reloads when that option changes and
 * when a RefreshRequired message names this folder and FloorplanInfo. A load failure during
 * initialization shows an error and closes the panel.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class ViewFloorplansListViewModel : ListViewModel<ViewFloorplanItemViewModel>
    {
        #region CTOR
        public ViewFloorplansListViewModel()
        {
            // Registered without a token, so it receives every untokened RefreshRequired; the
            // async lambda catches its own errors because nothing awaits it.
            Messenger.Default.Register<RefreshRequired>(this, async x => { try { if (x.FolderKey == Folder.Key && x.ForType == typeof(FloorplanInfo)) { await LoadData(); } } catch (Exception ex) { GlobalContext.HandleException(ex, nameof(ViewFloorplansListViewModel), nameof(LoadData)); } });
        }

        #endregion
        #region PROPS
        public virtual bool IncludeChildFolders { get; set; }

        protected async void OnIncludeChildFoldersChanged()
        {
            await Refresh();
        }
        #endregion
        #region METHODS
        public async Task Refresh()
        {
            // The list is emptied at once, before the new load finishes.
            ItemsCollection.Clear();
            await LoadData();
        }
        public static Task<ViewFloorplansListViewModel> Create(FolderInfo folder)
        {
            var result = ViewModelSource.Create(() => new ViewFloorplansListViewModel
            {
                 Caption = Properties.Resources.View_Floorplans,
                 CaptionImage = DXImageHelper.GetImageSource("/Images/Maps/Map_16x16.png")
            });
            result.Folder = folder;
            return Task.FromResult(result);
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(ViewFloorplansListViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
           try
           {
               IEnumerable<FloorplanInfo> results = await GlobalContext.Client.GetFloorplansAsync(Folder);
               // With child folders included, the direct folder result is still fetched, then
               // replaced by the search result filtered to FloorplanInfo.
               if (IncludeChildFolders)
               {
                   var customSearch = "type:Floorplan";
                   results = (await GlobalContext.Client.SearchAsync(Folder, customSearch)).OfType<FloorplanInfo>();
               }
               ItemsCollection.Clear();
               ItemsCollection.AddRange(results.Select(x => ViewFloorplanItemViewModel.Create(x)));
           }
           catch (Exception exception)
           {
               // Before initialization the error is rethrown, so Initialize can show it and close
               // the panel.
               if (!IsInitialized) throw;
               GlobalContext.HandleException(exception, nameof(ViewFloorplansListViewModel), nameof(LoadData));
           }
        }
        #endregion
    }
}
