/*
 * Shows the cameras of one folder as a tree node whose children are loaded from the server when it
 * is expanded. The constructor adds a placeholder child so the node can be expanded before any
 * camera is fetched. ExpandingAsync swaps that placeholder for camera item nodes sorted by name,
 * and restores it on failure so a later expansion retries. A RefreshRequired message for cameras
 * in the same folder expands the node and reloads it. DoubleClick and AddCamera open documents by
 * sending ShowDocumentRequest messages instead of building views here.
 */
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
    /// Represents video container tree node view model.
    /// </summary>
    public class CamerasContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Gets whether this node is enabled.
        /// </summary>
        public bool IsEnabled { get => GlobalContext.GetLicenseCameraCount(this.Folder) > 0; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="folder">Folder.</param>
        public CamerasContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            this.CommonName = Properties.Resources.Cameras;
            // Without this placeholder the node would have no children, so the tree could not show
            // it as expandable and ExpandingAsync would not get a chance to run.
            this.Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async (RefreshRequired x) =>
            {
                // Both checks must match. A refresh for another folder, or for any type other than
                // CameraInfo, is ignored.
                if (x.FolderKey == this.Folder.Key && x.ForType == typeof(CameraInfo))
                {
                    // IsExpanded is set first so the reloaded children are shown expanded instead
                    // of staying hidden under a collapsed node.
                    this.IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="folder">Parent folder.</param>
        /// <returns>New instance.</returns>
        public static CamerasContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new CamerasContainerNodeViewModel(folder));
        }

        /// <summary>
        /// Expands this node.
        /// </summary>
        /// <returns>Task.</returns>
        public override async Task ExpandingAsync()
        {
            try
            {
                this.ClearDummyNode();
                var items = await GlobalContext.Client.GetCamerasAsync(this.Folder);
                // The whole Nodes collection is replaced rather than filled in place. Cameras are
                // ordered by CommonName, so for example "Lobby" comes before "Yard".
                this.Nodes = new System.Collections.ObjectModel.ObservableCollection<NodeViewModel>(items.OrderBy(x => x.CommonName).Select(x => CamerasItemNodeViewModel.Create(this.Folder, x)));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                // Collapsing and re-adding the placeholder puts the node back into its unloaded
                // state, so the next expansion fetches again.
                this.IsExpanded = false;
                this.Nodes.Add(new DummyNodeViewModel());
            }
        }

        /// <summary>
        /// Handles double click.
        /// </summary>
        public virtual void DoubleClick()
        {
            // The key joins the list view model's name with the folder key, so each folder gets
            // its own cameras list key.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = nameof(CamerasListViewModel) + this.Folder.Key,
                ViewModelFactory = async () =>
                {
                    return await CamerasListViewModel.Create(this.Folder);
                }
            });
        }

        /// <summary>
        /// Adds new camera.
        /// </summary>
        public void AddCamera()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = this.Id,
                ViewModelFactory = async () =>
                {
                    // A null camera is passed because this opens an editor for a new camera rather
                    // than for an existing one.
                    return await CameraViewModel.Create(this.Folder, null);
                }
            });
        }
    }
}
