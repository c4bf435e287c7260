/*
 * Wraps a floorplan for a list row and adds its folder's common name, looked up in
 * GlobalContext.Folders by InFolderKey, or null if no folder matches. Because the constructor is
 * protected, Create with ViewModelSource is the way to build one.
 */
namespace Lanmerel.Keep.Windows
{
	using System.Linq;
	using DevExpress.Mvvm.POCO;
	using Lanmerel.Keep.WebApi.Model;

	public class EditFloorplanItemViewModel : InfoViewModel<FloorplanInfo>
	{
		public string FolderCommonName
		{
			get
			{
				return GlobalContext.Folders.SingleOrDefault(x => x.Key == Item.InFolderKey)?.CommonName;
			}
		}

		protected EditFloorplanItemViewModel(FloorplanInfo floorplan)
			: base(floorplan)
		{
		}

		public static EditFloorplanItemViewModel Create(FloorplanInfo floorplan)
		{
			return ViewModelSource.Create(() => new EditFloorplanItemViewModel(floorplan));
		}
	}
}
