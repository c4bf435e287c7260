/*
 * Wraps a service record for a list row and shows its LastPing converted to local time, or null
 * when no ping is recorded.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class BoschServicesListItemViewModel : InfoViewModel<BoschServiceInfo>
    {
        public BoschServicesListItemViewModel(BoschServiceInfo boschService) : base(boschService) { }

        public System.DateTime? LastPing
        {
            get 
            {
                return Item.LastPing?.ToLocalTime(); 
            }
        }
    }
}
