/*
 * Wraps a GenericInfo entry as a server list item, with ServerModel as its model type.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class ServerListItemViewModel : GenericInfoViewModel<GenericInfo, ServerModel>
    {

        public ServerListItemViewModel(GenericInfo item) : base(item)
        {
        }
    }
}
