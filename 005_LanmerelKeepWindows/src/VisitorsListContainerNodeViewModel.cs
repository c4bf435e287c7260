/*
 * A leaf node labelled Visitors under a folder, enabled only while
 * GlobalContext.HasVisitorManagement returns true for that folder. Expanding it loads nothing.
 * Double-clicking sends a ShowDocumentRequest keyed by "VisitorsListViewModel" plus the folder
 * key, with a factory that builds a VisitorsListViewModel for the folder.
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
    public class VisitorsListContainerNodeViewModel : ContainerNodeViewModel
    {

        #region Public Properties
        /// <summary>
        /// Calls GlobalContext on every get rather than storing the result, so the value tracks the
        /// current context whenever it is read.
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
        /// Protected, so instances come from Create, which passes the folder on to the base
        /// container constructor.
        /// </summary>
        protected VisitorsListContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Resources.Visitors;
        }

        /// <summary>
        /// Create instance of VisitorsListContainerNodeViewModel
        /// </summary>
        /// <param name="folder">People folder</param>
        /// <returns>new instance</returns>
        public static new VisitorsListContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<VisitorsListContainerNodeViewModel>(() =>
                new VisitorsListContainerNodeViewModel(folder));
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
            // The key's prefix separates this list from the other documents opened for the same
            // folder, such as the calendar's "VisitsViewModel" key.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = "VisitorsListViewModel" + Folder.Key,
                ViewModelFactory = async () => await VisitorsListViewModel.Create(Folder)
            });
        }



        #endregion


    }
}
