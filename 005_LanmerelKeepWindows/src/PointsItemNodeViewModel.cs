using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm.POCO;
using System;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Leaf for a panel point; it keeps its panel because double-clicking opens the panel editor.
    /// </summary>
    public class PointsItemNodeViewModel : ItemNodeViewModel<BoschPointInfo>
    {
        // PROPERTIES /////////////////////////////////////////////

        public BoschPanelInfo Panel { get; set; }
        
        // METHODS ////////////////////////////////////////////////

        public PointsItemNodeViewModel(FolderInfo folder, BoschPointInfo item, BoschPanelInfo panel) : base(folder, item)
        {
            Panel = panel;
        }
        public static PointsItemNodeViewModel Create(FolderInfo folder, BoschPointInfo item, BoschPanelInfo panel)
        {
            return ViewModelSource.Create(() => new PointsItemNodeViewModel(folder, item, panel));
        }
        public virtual void DoubleClick()
        {
            // Keyed by the panel's key, as the panel node and the panel document are, so each
            // panel opens its own editor document.
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Panel.Key,
                ViewModelFactory = async () =>
                {
                    return await IntrusionPanelViewModel.Create(Folder, Panel);
                }
            });
        }
    }
}
