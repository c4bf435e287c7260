using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Opening an associated item's document (the badge type screens copy badge types into other instances).
    /// </summary>
    public static partial class GlobalContext
    {
        /// <summary>
        /// The document view model of the associated item, in the item's own folder (a badge type opens in its designer).
        /// </summary>
        public static async Task<PanelViewModel> CreateDocumentDataModel(AssociationViewModel associationViewModel, bool newItem = false)
        {
            var item = associationViewModel.Item;
            var folder = await Client.GetFolderAsync(item.InFolderHref);
            switch (item)
            {
                case BadgeTypeInfo badgeType:
                    return await BadgeTypeViewModel.Create(folder, badgeType);
                default:
                    return null;
            }
        }
    }
}
