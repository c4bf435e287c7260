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
            // The key holds only the folder key, so a point of another panel in the same folder
            // reuses that same document.
            DevExpress.Mvvm.Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = "IntrusionPanelViewModel" + Folder.Key,
                ViewModelFactory = async () =>
                {
                    return await IntrusionPanelViewModel.Create(Folder, Panel);
                }
            });
        }
    }
}
