/*
 * Shows a folder's triggers and procedures as a tree node whose children are loaded from a server
 * search when it is expanded. A placeholder child, added in the constructor, keeps the node
 * expandable until ExpandingAsync replaces it with item nodes sorted by name. Procedures marked
 * read-only in their metadata are left out of the tree. On failure the error is shown, the node
 * collapses and the placeholder returns so a later expansion retries. A RefreshRequired message
 * for HgProcedureInfo in the same folder re-expands and reloads the node, and DoubleClick and
 * AddTriggerAndProcedure open documents through ShowDocumentRequest messages.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents TriggersAndProcedures container tree node view model.
    /// </summary>
    public class TriggersAndProceduresContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="folder">Folder.</param>
        public TriggersAndProceduresContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            this.CommonName = Properties.Resources.Triggers_and_Procedures;
            this.Nodes.Add(new DummyNodeViewModel());

            Messenger.Default.Register<RefreshRequired>(this, async (RefreshRequired x) =>
            {
                // Only refreshes for HgProcedureInfo in this node's own folder trigger a reload.
                // Other types and other folders are ignored.
                if (x.FolderKey == this.Folder.Key && x.ForType == typeof(HgProcedureInfo))
                {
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
        public static TriggersAndProceduresContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new TriggersAndProceduresContainerNodeViewModel(folder));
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
                // The search result is still filtered by OfType below, so any item that is not an
                // HgProcedureInfo is dropped.
                var items = await GlobalContext.Client.SearchAsync(this.Folder, "type:HgProcedure", 0, 1000, false, false, null);
                // A procedure is hidden when any metadata entry with Application "IsReadOnly" has
                // Values JSON whose IsReadOnly is true. For example, {"IsReadOnly":true} hides it,
                // while {"IsReadOnly":false} or JSON without that property gives false and keeps
                // it. Values that fail to parse throw, and the catch below handles it.
                this.Nodes = new System.Collections.ObjectModel.ObservableCollection<NodeViewModel>(items.OfType<HgProcedureInfo>().Where(x => !x.Metadata.Any(y => y.Application == "IsReadOnly" && JsonConvert.DeserializeAnonymousType(y.Values, new { IsReadOnly = false }).IsReadOnly)).OrderBy(x => x.CommonName).Select(x => TriggersAndProceduresItemNodeViewModel.Create(this.Folder, x)));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                // Collapsing and restoring the placeholder leaves the node unloaded, so expanding
                // it again repeats the search.
                this.IsExpanded = false;
                this.Nodes.Add(new DummyNodeViewModel());
            }
        }

        /// <summary>
        /// Handles double click.
        /// </summary>
        public virtual void DoubleClick()
        {
            // The key joins the list view model's name with the folder key, so each folder has a
            // distinct list key.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = nameof(TriggersAndProceduresListViewModel) + this.Folder.Key,
                ViewModelFactory = async () =>
                {
                    return await TriggersAndProceduresListViewModel.Create(this.Folder);
                }
            });
        }

        /// <summary>
        /// Adds new trigger and/or procedure.
        /// </summary>
        public void AddTriggerAndProcedure()
        {
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = this.Id,
                ViewModelFactory = async () =>
                {
                    // Passing null opens the editor for a new trigger or procedure instead of an
                    // existing one.
                    return await TriggerAndProcedureViewModel.Create(this.Folder, null);
                }
            });
        }
    }
}
