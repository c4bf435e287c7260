/*
 * Wraps one FloorplanInfo as a list row and resolves its folder's display name by looking up
 * InFolderKey among the globally known folders, giving null when none matches.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class ViewFloorplanItemViewModel : InfoViewModel<FloorplanInfo>
    {
        #region CTOR
        protected ViewFloorplanItemViewModel(FloorplanInfo floorplan) : base(floorplan) { }

        public static ViewFloorplanItemViewModel Create(FloorplanInfo floorplan)
        {
            return ViewModelSource.Create(() => new ViewFloorplanItemViewModel(floorplan));
        }
        #endregion
        #region PROPS
        public string FolderCommonName => GlobalContext.Folders.SingleOrDefault(x => x.Key == Item.InFolderKey)?.CommonName;
        #endregion
    }
}
