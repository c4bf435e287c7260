/*
 * One panel in the tree. The constructor adds three fixed child containers (areas, points and
 * outputs) for this panel, so this node's ExpandingAsync has nothing to fetch and completes at
 * once. Double-click requests the panel editor on the default messenger, keyed by this node's Id.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class PanelsItemNodeViewModel : ItemNodeViewModel<BoschPanelInfo>
    {
        // METHODS ////////////////////////////////////////////////

        public bool IsEnabled
        {
            get
            {
                // Same license check as the panels container: true only when the folder's licensed
                // panel count is above zero.
                return GlobalContext.GetLicensePanelCount(Folder) > 0;
            }
        }

        public PanelsItemNodeViewModel(FolderInfo folder, BoschPanelInfo item) : base(folder, item)
        {
            Nodes.Add(AreasContainerNodeViewModel.Create(Folder, Item));
            Nodes.Add(PointsContainerNodeViewModel.Create(Folder, Item));
            Nodes.Add(IntrusionOutputsContainerNodeViewModel.Create(Folder, Item));
        }
        public static PanelsItemNodeViewModel Create(FolderInfo folder, BoschPanelInfo item)
        {
            return ViewModelSource.Create(() => new PanelsItemNodeViewModel(folder, item));
        }
        public Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }
        public virtual void DoubleClick()
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Id,
                ViewModelFactory = async () =>
                {
                    return await IntrusionPanelViewModel.Create(Folder, Item);
                }
            });
        }
    }
}
