using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Represents site container tree node view model.
    /// </summary>
    public class SiteContainerNodeViewModel : ContainerNodeViewModel
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="folder">Folder.</param>
        protected SiteContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            // The site node has a fixed, localized label and no child nodes.
            this.CommonName = Properties.Resources.Site;
        }

        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <returns>New instance.</returns>
        public static SiteContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create(() => new SiteContainerNodeViewModel(folder));
        }

        /// <summary>
        /// Expands this node.
        /// </summary>
        /// <returns>Task.</returns>
        public override Task ExpandingAsync()
        {
            // No children to load, so expanding completes at once.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles double click.
        /// </summary>
        public virtual void DoubleClick()
        {
            // The key uses GlobalContext.CurrentFolder and not this node's Folder, so there is one
            // site document per current folder.
            Messenger.Default.Send(new ShowDocumentRequest()
            {
                Key = nameof(EngageSiteViewModel) + GlobalContext.CurrentFolder.Key,
                ViewModelFactory = async () =>
                {
                    // The folder is captured before the await, so the folder that is loaded and
                    // the one handed to the editor always match.
                    var folder = GlobalContext.CurrentFolder;
                    var items = await GlobalContext.Client.GetEngageSitesAsync(GlobalContext.CurrentFolder);
                    // At most one site is expected per folder. More than one makes SingleOrDefault
                    // throw, and none passes null to the editor.
                    return await EngageSiteViewModel.Create(folder, items.SingleOrDefault());
                }
            });
        }
    }
}
