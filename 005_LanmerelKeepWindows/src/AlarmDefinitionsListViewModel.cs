/*
 * Shows the alarm definitions of one folder as a list. It reloads them when a RefreshRequired
 * message names the same folder and exactly AlarmDefinitionInfo. Create sets the caption, image
 * and Folder, Initialize performs the first load, and AddAlarmDefinition asks for an editor for a
 * definition in this folder.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class AlarmDefinitionsListViewModel : ListViewModel<AlarmDefinitionsListItemViewModel>
    {
        public static Task<AlarmDefinitionsListViewModel> Create(FolderInfo folder)
        {
            var viewModel = ViewModelSource.Create(() => new AlarmDefinitionsListViewModel
            {
                Caption = Resources.Alarm_Definitions,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Toolbox Items/Report2_16x16.png")
            });
            viewModel.Folder = folder;
            return Task.FromResult(viewModel);
        }

        public AlarmDefinitionsListViewModel()
        {
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // The type test is an exact match, so a message for a subtype of
                // AlarmDefinitionInfo does not trigger a reload.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(AlarmDefinitionInfo))
                    await LoadData();
            });
        }

        /// <summary>
        /// Errors from the first load reach this catch because LoadData rethrows until
        /// IsInitialized is set. The user sees the handled message and the panel closes.
        /// </summary>
        protected override async Task Initialize()
        {
            try { await LoadData(); }
            catch (Exception ex) 
            { 
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AlarmDefinitionsListViewModel), nameof(Initialize)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var data = await GlobalContext.Client.GetAlarmDefinitionsAsync(Folder);

                // Clear runs only after the fetch has returned, so a failed request keeps the
                // previous rows.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(data.Select(x => new AlarmDefinitionsListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // After initialization, load errors are only passed to HandleException and never
                // shown from here.
                if (!IsInitialized)
                    throw;

                GlobalContext.HandleException(ex, nameof(AlarmDefinitionsListViewModel), nameof(LoadData));
            }
        }

        /// <summary>
        /// Both extra arguments to AlarmDefinitionViewModel.Create are null and are passed
        /// alongside Folder.
        /// </summary>
        public void AddAlarmDefinition()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => { return await Lanmerel.Keep.Windows.AlarmDefinitionViewModel.Create(Folder, null, null); }
            });
        }
    }
}
