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
            // Keyed by the panel's key, as the panel node and the panel document are, so each
            // panel opens its own editor document.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Panel.Key,
                ViewModelFactory = async () => await IntrusionPanelViewModel.Create(Folder, Panel)
            });
        }
    }
}
