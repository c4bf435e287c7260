/*
 * Wraps a ServiceContainerInfo for list display and adds nothing to the base InfoViewModel.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class ServiceContainersListItemViewModel : InfoViewModel<ServiceContainerInfo>
    {
        public ServiceContainersListItemViewModel(ServiceContainerInfo serviceContainer) : base(serviceContainer)
        {

        }
    }
}
