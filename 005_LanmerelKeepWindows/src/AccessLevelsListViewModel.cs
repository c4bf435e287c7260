using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Lists the access levels of a folder and reloads them when they change
    /// </summary>
    public class AccessLevelsListViewModel : ListViewModel<InfoViewModel<AccessLevelInfo>>
    {
        public AccessLevelsListViewModel()
            : base()
        {
            Messenger.Default.Register(this, async (RefreshRequired x) =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(AccessLevelInfo))
                {
                    await LoadData();
                }
            });
        }

        public static Task<AccessLevelsListViewModel> Create(FolderInfo folder)
        {
            var result = ViewModelSource.Create(() => new AccessLevelsListViewModel
            {
                Caption = Properties.Resources.Access_Levels,
                CaptionImage = DXImageHelper.GetImageSource("/Images/Mode/TouchMode_16x16.png")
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
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(AccessLevelsListViewModel), nameof(Initialize))
                    , Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var accessLevels = await GlobalContext.Client.GetAccessLevelsAsync(Folder);
                ItemsCollection.Clear();
                ItemsCollection.AddRange(accessLevels.Select(x => new InfoViewModel<AccessLevelInfo>(x)));
            }
            catch (Exception e)
            {
                if (!IsInitialized) throw e;
                else GlobalContext.HandleException(e, nameof(AccessLevelsListViewModel), nameof(LoadData));
            }
        }

        public void AddAccessLevel()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await AccessLevelViewModel.Create(Folder, null)
            });
        }
    }
}
