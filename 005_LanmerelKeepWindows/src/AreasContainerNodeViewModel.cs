/*
 * Shows the areas of one panel as a branch of the folder tree that loads when it is expanded. The
 * constructor puts a DummyNodeViewModel in Nodes and subscribes to RefreshRequired. ExpandingAsync
 * calls ClearDummyNode, asks GlobalContext.Client for the panel's areas and swaps Nodes for
 * AreasItemNodeViewModel children sorted by CommonName. A matching refresh message sets IsExpanded
 * and reloads. A failed load shows the error, collapses the node and adds a DummyNodeViewModel
 * back.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class AreasContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Panel whose areas are fetched. Every child node is given it too, so their double-click
        /// opens this panel's document.
        /// </summary>
        public BoschPanelInfo Panel { get; set; }
        public AreasContainerNodeViewModel(FolderInfo folder, BoschPanelInfo panel) : base(folder)
        {
            CommonName = Properties.Resources.Areas;
            Nodes.Add(new DummyNodeViewModel());
            Panel = panel;
            Messenger.Default.Register<RefreshRequired>(this, async x =>
            {
                // Only a message whose FolderKey equals this folder's key and whose ForType is
                // BoschPanelInfo triggers a reload. Any other refresh message is ignored.
                if (x.FolderKey == Folder.Key && x.ForType == typeof(BoschPanelInfo))
                {
                    IsExpanded = true;
                    await ExpandingAsync();
                }
            });
        }

        public static AreasContainerNodeViewModel Create(FolderInfo folder, BoschPanelInfo panel)
        {
            // Built through ViewModelSource so that the DevExpress POCO view model type is
            // created. Use this rather than the constructor.
            return ViewModelSource.Create<AreasContainerNodeViewModel>(() => new AreasContainerNodeViewModel(folder, panel));
        }

        public override async Task ExpandingAsync()
        {
            try
            {
                ClearDummyNode();
                var items = await GlobalContext.Client.GetBoschAreasAsync(Panel);
                // Nodes is replaced by a new collection rather than cleared and refilled.
                Nodes = new ObservableCollection<NodeViewModel>(
                    items.OrderBy(x => x.CommonName)
                    .Select(x => AreasItemNodeViewModel.Create(Folder, x, Panel)));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(FolderExplorerViewModel), nameof(ExpandingAsync)), Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                IsExpanded = false;
                Nodes.Add(new DummyNodeViewModel());
            }
        }
    }
}
