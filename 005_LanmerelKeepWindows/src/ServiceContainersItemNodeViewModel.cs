/*
 * Leaf node for one service container in the tree. Double-clicking awaits
 * ServiceContainerViewModel.ShowDialog with the folder and this item.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    [POCOViewModel]
    public class ServiceContainersItemNodeViewModel : ItemNodeViewModel<ServiceContainerInfo>
    {
        public ServiceContainersItemNodeViewModel(FolderInfo folder, ServiceContainerInfo item) : base(folder, item)
        {
        }

        public static ServiceContainersItemNodeViewModel Create(FolderInfo folder, ServiceContainerInfo item)
        {
            return ViewModelSource.Create<ServiceContainersItemNodeViewModel>(() => new ServiceContainersItemNodeViewModel(folder, item));
        }

        /// <summary>
        /// A leaf has nothing to load, so expanding completes at once and leaves Nodes untouched.
        /// </summary>
        public Task ExpandingAsync()
        {
            return Task.CompletedTask;
        }

        public virtual async Task DoubleClick()
        {
            await ServiceContainerViewModel.ShowDialog(Folder, Item);
        }
    }
}
