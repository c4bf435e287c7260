/*
 * View model for a floorplan item that links to another floorplan. It holds the linked
 * FloorplanInfo and an image.
 */
using System.Linq;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;

namespace Lanmerel.Keep.Windows
{
    public class FloorplanLinkItemViewModel : FloorplanItemViewModel<FloorplanItemInfo>
    {
        public FloorplanInfo FloorplanLink { get; set; }
        public virtual byte [] Image { get; set; } 

        /// <summary>
        /// The tooltip uses the name of the "FloorplanLink" object link, or the item's CommonName
        /// when no such link exists; SingleOrDefault throws if there is more than one.
        /// </summary>
        public string Tooltip => Item.ObjectLinks?.SingleOrDefault(x => x.Relation == "FloorplanLink")?.CommonName ?? CommonName;
        protected FloorplanLinkItemViewModel(FloorplanItemInfo floorplanLinkItem) : base(floorplanLinkItem) { }
        public static FloorplanLinkItemViewModel Create(FloorplanItemInfo floorplanLinkItem) => ViewModelSource.Create(() => new FloorplanLinkItemViewModel(floorplanLinkItem));
    }
}
