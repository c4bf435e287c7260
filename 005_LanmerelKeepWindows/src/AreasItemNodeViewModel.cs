using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Leaf node for one area; it holds its panel so it can open the panel document.
    /// </summary>
    [POCOViewModel]
    public class AreasItemNodeViewModel : ItemNodeViewModel<BoschAreaInfo>
    {
        public BoschPanelInfo Panel { get; set; }
        public AreasItemNodeViewModel(FolderInfo folder, BoschAreaInfo item, BoschPanelInfo panel) : base(folder, item)
        {
            Panel = panel;
        }

        public static AreasItemNodeViewModel Create(FolderInfo folder, BoschAreaInfo item, BoschPanelInfo panel)
        {
            return ViewModelSource.Create<AreasItemNodeViewModel>(() => new AreasItemNodeViewModel(folder, item, panel));
        }

        public virtual void DoubleClick()
        {
            // The key depends only on the folder, so every area in a folder opens the same panel
            // document.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = $"{nameof(IntrusionPanelViewModel)}{Folder.Key}",
                ViewModelFactory = async () => await IntrusionPanelViewModel.Create(Folder, Panel)
            });
        }
    }
}
