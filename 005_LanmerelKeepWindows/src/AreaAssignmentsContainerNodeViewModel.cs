/*
 * Tree nodes for the area assignments of one folder. The container shows a placeholder until it is
 * expanded, then shows one item node per assignment, fetched from the server and sorted by name.
 * Both the container and the item nodes expose IsEnabled, which is true only while the folder's
 * licensed panel count is above zero. Double-click and add send ShowDocumentRequest messages that
 * build the list or editor view model lazily.
 */
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Windows.Properties;
using System;
using DevExpress.Xpf.Core;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class AreaAssignmentsContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// The panel count is worked out on every read, so a changed count is seen the next time
        /// the binding reads it.
        /// </summary>
        public bool IsEnabled => GlobalContext.GetLicensePanelCount(Folder) > 0;

        public AreaAssignmentsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Resources.Area_Assignments;
            Nodes.Add(new DummyNodeViewModel());
            // The node reloads only when the refresh names this folder and the area-assignment
            // type; any other refresh is ignored.
            this.Register<RefreshRequired>(async x =>
            {
                if (x.FolderKey == Folder.Key)
                {
                    if (x.ForType == typeof(AreaAssignmentInfo))
                    {
                        IsExpanded = true;
                        await ExpandingAsync();
                    }
                }
            });
        }
        
        public static AreaAssignmentsContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new AreaAssignmentsContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                // The placeholder is removed before the await, so a failed fetch has to put it
                // back (see the catch block).
                ClearDummyNode();
                IEnumerable<AreaAssignmentInfo> income = await GlobalContext.Client.GetAreaAssignmentInfoAsync(Folder);
                Nodes = new ObservableCollection<NodeViewModel>(income.OrderBy(x => x.CommonName).Select(x => AreaAssignmentsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception e)
            {
                DXMessageBox.Show(GlobalContext.HandleException(e, nameof(FolderExplorerViewModel), "ExpandingAsync"), Resources.Error, MessageBoxButton.OK,
                                                            MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                // With the placeholder restored and the node collapsed, a later expansion runs
                // this load again.
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public virtual void DoubleClick()
        {
            // The document key joins the list view model's name and the folder key, so each folder
            // gets its own list document.
            Messenger.Default.Send(new ShowDocumentRequest { Key = $"{nameof(AreaAssignmentsListViewModel)}{Folder.Key}", ViewModelFactory = async () => await AreaAssignmentsListViewModel.Create(Folder) });
        }

        public void AddAreaAssignment()
        {
            // Passing null as the item opens the editor for a new assignment.
            Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await AreaAssignmentViewModel.Create(Folder, null) });
        }
    }

    public class AreaAssignmentsItemNodeViewModel : ItemNodeViewModel<AreaAssignmentInfo>
    {
        public bool IsEnabled => GlobalContext.GetLicensePanelCount(Folder) > 0;

        public AreaAssignmentsItemNodeViewModel(FolderInfo folder, AreaAssignmentInfo item) : base(folder, item) { }

        public static AreaAssignmentsItemNodeViewModel Create(FolderInfo folder, AreaAssignmentInfo item)
        {
            return ViewModelSource.Create(() => new AreaAssignmentsItemNodeViewModel(folder, item));
        }

        public virtual void DoubleClick()
        {
            // The document is keyed by the item's Id, which is the assignment's Key.
            Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await AreaAssignmentViewModel.Create(Folder, Item) });
        }
    }
}
