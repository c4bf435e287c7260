using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Leaf for a panel output; it keeps its panel because double-clicking opens the panel editor,
    /// not an output editor.
    /// </summary>
    public class IntrusionOutputsItemNodeViewModel : ItemNodeViewModel<BoschOutputInfo>
    {
        // PROPERTIES /////////////////////////////////////////////

        public BoschPanelInfo Panel { get; set; }
        
        // METHODS ////////////////////////////////////////////////

        public IntrusionOutputsItemNodeViewModel(FolderInfo folder, BoschOutputInfo item, BoschPanelInfo panel) : base(folder, item)
        {
            Panel = panel;
        }
        public static IntrusionOutputsItemNodeViewModel Create(FolderInfo folder, BoschOutputInfo item, BoschPanelInfo panel)
        {
            return ViewModelSource.Create(() => new IntrusionOutputsItemNodeViewModel(folder, item, panel));
        }
        public virtual void DoubleClick()
        {
            // The key depends on the folder alone, so every output and point double-click in a
            // folder shares one panel document, whichever panel it belongs to.
            Messenger.Default.Send(new ShowDocumentRequest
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
