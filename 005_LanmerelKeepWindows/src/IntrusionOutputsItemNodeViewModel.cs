/*
 * Tree leaf for one panel output that keeps a reference to its owning panel. Double-clicking sends
 * a show-document request on the default messenger for the owning panel's editor rather than an
 * editor for the output.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows
{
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
            // Keyed by the panel's key, as the panel node and the panel document are, so each
            // panel opens its own editor document.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = Panel.Key,
                ViewModelFactory = async () =>
                {
                    // The factory runs only when the document is created. It receives the panel,
                    // not the output, so the editor that opens is the same whichever of the
                    // panel's outputs was clicked.
                    return await IntrusionPanelViewModel.Create(Folder, Panel);
                }
            });
        }
    }
}
