/*
 * A leaf node labelled Visitor Calendar under a folder. Its enabled state comes from
 * GlobalContext.HasVisitorManagement, which is queried again on every read. Expanding it loads
 * nothing. Double-clicking sends a ShowDocumentRequest whose key joins a fixed prefix with the
 * folder key and whose factory builds a VisitsViewModel for that folder.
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
    public class VisitorCalendarContainerNodeViewModel : ContainerNodeViewModel
    {

        #region Public Properties
        /// <summary>
        /// A computed property with no cached value and no change notification of its own, so
        /// bindings see a new value only when they read it again.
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
        protected VisitorCalendarContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Resources.Visitor_Calendar;
        }

        /// <summary>
        /// Create instance of VisitorCalendarContainerNodeViewModel
        /// </summary>
        /// <param name="folder">People folder</param>
        /// <returns>new instance</returns>
        public static new VisitorCalendarContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<VisitorCalendarContainerNodeViewModel>(() =>
                new VisitorCalendarContainerNodeViewModel(folder));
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
            // The "VisitsViewModel" prefix keeps this document's key apart from the other
            // documents opened for the same folder, for example "VisitsViewModel" followed by the
            // folder key.
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = "VisitsViewModel" + Folder.Key,
                ViewModelFactory = async () => await VisitsViewModel.Create(Folder)
            });
        }

        
        
        #endregion


    }
}
