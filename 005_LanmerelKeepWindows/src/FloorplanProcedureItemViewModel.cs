/*
 * View model for a floorplan item that refers to a procedure, holding the procedure and an image.
 */
using System.Linq;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class FloorplanProcedureItemViewModel : FloorplanItemViewModel<FloorplanItemInfo>
    {
        public virtual HgProcedureInfo Procedure { get; set; }
        public virtual byte [] Image { get; set; }

        /// <summary>
        /// The tooltip prefers the "Procedure" link's CommonName and falls back to the item's own
        /// name; it throws if more than one link has that relation.
        /// </summary>
        public string Tooltip => Item.ObjectLinks?.SingleOrDefault(x => x.Relation == "Procedure")?.CommonName ?? CommonName;
        protected FloorplanProcedureItemViewModel(FloorplanItemInfo floorplanProcedureItem) : base(floorplanProcedureItem) { }
        public static FloorplanProcedureItemViewModel Create(FloorplanItemInfo floorplanProcedureItem) => ViewModelSource.Create(() => new FloorplanProcedureItemViewModel(floorplanProcedureItem));

    }
}
