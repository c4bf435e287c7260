/*
 * Wraps a building for a list row and flattens its address into separate columns.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class BuildingListItemViewModel : InfoViewModel<BuildingInfo>
    {
        public string Street
        {
            get
            {
                // The null-conditional makes each address column null, instead of throwing, when
                // the building has no Address.
                return Item.Address?.Street;
            }
        }
        public string City
        {
            get
            {
                return Item.Address?.City;
            }
        }
        public string Province
        {
            get
            {
                return Item.Address?.Province;
            }
        }
        public string Postal
        {
            get
            {
                return Item.Address?.PostalCode;
            }
        }
        public string Country
        {
            get
            {
                return Item.Address?.Country;
            }
        }
        /// <summary>
        /// The base InfoViewModel keeps the building as Item, which every column reads.
        /// </summary>
        public BuildingListItemViewModel(BuildingInfo item) : base(item) { }
    }
}
