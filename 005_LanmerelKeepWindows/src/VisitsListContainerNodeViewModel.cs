/*
 * A leaf node labelled Visits under a folder, enabled according to
 * GlobalContext.HasVisitorManagement for that folder. It loads no children on expand. A
 * double-click sends a ShowDocumentRequest keyed by "VisitsListViewModel" plus the folder key,
 * with a factory that creates a VisitsListViewModel for the folder.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;


namespace Lanmerel.Keep.Windows
{
    public class VisitsListContainerNodeViewModel : ContainerNodeViewModel
    {

        #region Public Properties
        /// <summary>
        /// Re-evaluated on each read, so toggling visitor management in the context shows up the
        /// next time a binding reads it.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return GlobalContext.HasVisitorManagement(Folder);
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Sets only the display name; the folder itself is stored by the base container
        /// constructor.
        /// </summary>
        protected VisitsListContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Resources.Visits;
        }

        /// <summary>
        /// Create instance of VisitsListContainerNodeViewModel
        /// </summary>
        /// <param name="folder">People folder</param>
        /// <returns>new instance</returns>
        public static new VisitsListContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<VisitsListContainerNodeViewModel>(() =>
                new VisitsListContainerNodeViewModel(folder));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Return completed task
        /// </summary>
        /// <returns>Completed task</returns>
        public override async Task ExpandingAsync()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Handler called when user double clicks on this node
        /// </summary>
        public virtual void DoubleClick()
        {
            // "VisitsListViewModel" differs from the calendar's "VisitsViewModel" prefix, so the
            // visits list and the calendar for one folder get separate document keys.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = "VisitsListViewModel" + Folder.Key,
                ViewModelFactory = async () => await VisitsListViewModel.Create(Folder)
            });
        }



        #endregion


    }
}
