/*
 * Shows a folder's projects as a tree branch that loads on demand. It starts with a placeholder
 * child. ExpandingAsync replaces the placeholder with item nodes built from the folder's "Project"
 * generics, sorted by name. A RefreshRequired message for this folder and project generics expands
 * the branch and reloads it. Double-click and AddProject only send ShowDocumentRequest messages
 * for the project list or for a new project.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace Lanmerel.Keep.Windows
{
    public class ProjectsContainerNodeViewModel : ContainerNodeViewModel
    {
        public bool IsEnabled { get { return GlobalContext.HasVisitorManagement(Folder); } }

        public ProjectsContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Properties.Resources.Projects;
            // The placeholder gives the node an expander until the first expand loads real items.
            Nodes.Add(new DummyNodeViewModel());
            DevExpress.Mvvm.Messenger.Default.Register(this, async (RefreshRequired x) =>
            {
                // Refreshes for other folders or other generic names leave this branch alone.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(GenericInfo) && x.GenericTypeName == "Project")
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static ProjectsContainerNodeViewModel Create(FolderInfo folder)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new ProjectsContainerNodeViewModel(folder));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                // The placeholder is removed before the await; if the fetch throws, the catch puts
                // one back.
                ClearDummyNode();
                var genericInfos = await GlobalContext.Client.GetGenericsAsync(Folder, "Project");
                // The collection is rebuilt on every call, so a reload replaces the old items
                // instead of appending duplicates.
                Nodes = new ObservableCollection<NodeViewModel>(genericInfos.OrderBy(x => x.CommonName).Select(x => ProjectsItemNodeViewModel.Create(Folder, x)));
            }
            catch (Exception ex)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                // Collapsing and restoring the placeholder lets a later expand retry the fetch.
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }

        public virtual void DoubleClick()
        {
            // The fixed prefix plus folder key gives each folder's project list its own key.
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = "ProjectsListViewModel" + Folder.Key, ViewModelFactory = async () => await ProjectsListViewModel.Create(Folder) });
        }

        public void AddProject()
        {
            // A null item asks for a project document with no existing project, keyed by this
            // node's Id.
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest { Key = Id, ViewModelFactory = async () => await ProjectViewModel.Create(Folder, null) });
        }

    }
}
