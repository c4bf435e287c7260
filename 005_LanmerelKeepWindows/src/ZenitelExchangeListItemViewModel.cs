/*
 * Wraps a GenericInfo exchange record as a list row; the MAC address is read once from the JSON in
 * Item.Values, and the folder name is looked up on each read.
 */
using Lanmerel.Keep.WebApi.Model;
using Keep.Zenitel.Model;
using Newtonsoft.Json;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class ZenitelExchangeListItemViewModel : InfoViewModel<GenericInfo>
    {
        #region Properties
        public string FolderCommonName => GlobalContext.Folders.SingleOrDefault(x => x.Key == Item.InFolderKey)?.CommonName;
        public virtual string MacAddress { get; set; }
        #endregion

        public ZenitelExchangeListItemViewModel(GenericInfo exchange) : base(exchange)
        {
            MacAddress = JsonConvert.DeserializeObject<ZenitelNodeInfo>(Item.Values).MacAddress;
        }
    }
}
