using DevExpress.Xpf.Scheduler.Printing;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides a view model for the local area list item
    /// </summary>
    public class LocalAreaListItemViewModel : InfoViewModel<LocalAreaInfo>
    {
        /// <summary>
        /// Sets the local area info
        /// </summary>
        /// <param name="areaInfo"></param>
        public LocalAreaListItemViewModel(LocalAreaInfo areaInfo) : base(areaInfo) { }

        /// <summary>
        /// Gets the maximum occupancy of the local area
        /// </summary>
        public virtual string MaxOcupancy => Item.MaximumOccupancy == -1 ? Resources.Unlimited_Occupants : Item.MaximumOccupancy.ToString();
    }
}
