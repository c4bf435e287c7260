/*
 * Leaf tree node for one Bosch service: it has no children, so ExpandingAsync completes at once,
 * and a double-click opens the service dialog for its item. IsEnabled follows the folder's license
 * panel count, as on the container node.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    public class BoschServicesItemNodeViewModel : ItemNodeViewModel<BoschServiceInfo>
    {
        public bool IsEnabled => GlobalContext.GetLicensePanelCount(Folder) > 0;

        public BoschServicesItemNodeViewModel(FolderInfo folder, BoschServiceInfo item) : base(folder, item)
        {
        }

        public static BoschServicesItemNodeViewModel Create(FolderInfo folder, BoschServiceInfo item)
            => ViewModelSource.Create(() => new BoschServicesItemNodeViewModel(folder, item));

        public Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }

        public virtual async Task DoubleClick()
        {
            await BoschServiceViewModel.ShowDialog(Folder, Item);
        }
    }
}
