/*
 * Lists the groups of one folder. Create builds a POCO view model with caption, icon and folder
 * already set. Initialize loads the groups through the client, and later RefreshRequired messages
 * for this folder and for GroupInfo reload them. AddGroup requests, by message, a document for a
 * new group in the same folder.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class GroupsListViewModel : ListViewModel<GroupsListItemViewModel>
    {
        ///<summary>
        ///Initializes a new instance of the GroupsListViewModel class.
        ///</summary>
        public GroupsListViewModel()
        {
            // Reloads only when the message names this folder and group records; other refresh
            // messages are ignored.
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GroupInfo))
                {
                    await LoadData();
                }
            });
        }

        ///<summary>
        ///Creates an instance of the GroupsListViewModel class.
        ///</summary>
        public static Task<GroupsListViewModel> Create(FolderInfo folder)
        {
            return Task.FromResult(ViewModelSource.Create(() => new GroupsListViewModel { Caption = Properties.Resources.Groups, CaptionImage = DXImageHelper.GetImageSource("/Images/People/UserGroup_16x16.png"), Folder = folder }));
        }

        protected override async Task Initialize()
        {
            try
            {
                await LoadData();
            }
            catch (Exception ex)
            {
                // A failed first load is reported in a message box, and the list is then closed
                // rather than left empty.
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(GroupsListViewModel), nameof(Initialize)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                Close();
            }
        }

        public async Task LoadData()
        {
            try
            {
                var items = await GlobalContext.Client.GetGroupsAsync(Folder);
                // The list is cleared only after the fetch succeeds, so a failed request leaves
                // the previous groups in place.
                ItemsCollection.Clear();
                ItemsCollection.AddRange(items.Select(x => new GroupsListItemViewModel(x)));
            }
            catch (Exception ex)
            {
                // Before initialization the error is rethrown so that Initialize can report it and
                // close. After that, refresh failures only go to the handler.
                if (!IsInitialized)
                {
                    throw ex;
                }
                GlobalContext.HandleException(ex, nameof(GroupsListViewModel), nameof(LoadData));
            }
        }

        public void AddGroup()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                //Here we use null to indicate that we want a new group.
                Key = null,

                ViewModelFactory = async () => await GroupViewModel.Create(Folder, null),
            });
        }
    }
}
