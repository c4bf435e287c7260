/*
 * Row view model for a Zenitel station; ConnectedTo is the common name of the station's one
 * "ParentNode" object link, or null when it has none.
 */
using Lanmerel.Keep.WebApi.Model;
using Keep.Zenitel.Model;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class ZenitelStationListItemViewModel : InfoViewModel<ZenitelStationInfo>
    {
        #region Properties
        public string ConnectedTo => Item.ObjectLinks.SingleOrDefault(x => x.Relation == "ParentNode")?.CommonName;
        #endregion

        public ZenitelStationListItemViewModel(ZenitelStationInfo station) : base(station) {}
    }
}
