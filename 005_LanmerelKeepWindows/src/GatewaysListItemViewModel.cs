/*
 * Wraps one EngageIpGatewayInfo as a list row through the shared info view model base.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class GatewaysListItemViewModel : InfoViewModel<EngageIpGatewayInfo>
    {
        public GatewaysListItemViewModel(EngageIpGatewayInfo engageIpGateway)
            :base(engageIpGateway)
        {
        }
    }
}
