/*
 * Wraps one configuration template GenericInfo for the list grid, adding nothing to the base.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class ConfigurationTemplatesListItemViewModel : GenericInfoViewModel<GenericInfo, ViewModel>
    {
        public ConfigurationTemplatesListItemViewModel(GenericInfo item)
            : base(item)
        {

        }
    }
}
