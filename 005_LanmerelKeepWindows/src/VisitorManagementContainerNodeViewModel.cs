/*
 * A container node labelled Visitor Management that builds its whole subtree in the constructor.
 * It adds six child nodes, all created for the same folder, in a fixed order. Since the children
 * already exist, ExpandingAsync has nothing to load and completes at once. Create hides the base
 * factory and returns this type through ViewModelSource.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class VisitorManagementContainerNodeViewModel : ContainerNodeViewModel
    {

        #region Constructors
        protected VisitorManagementContainerNodeViewModel(FolderInfo folder) : base(folder)
        {
            CommonName = Resources.Visitor_Management;
            // The children are created eagerly, one per Add, and the order of these calls is the
            // order in which they appear in Nodes.
            this.Nodes.Add(VisitorCalendarContainerNodeViewModel.Create(folder));
            this.Nodes.Add(CompaniesContainerNodeViewModel.Create(folder));
            this.Nodes.Add(ProjectsContainerNodeViewModel.Create(folder));
            this.Nodes.Add(VisitsListContainerNodeViewModel.Create(folder));
            this.Nodes.Add(VisitorsListContainerNodeViewModel.Create(folder));
            this.Nodes.Add(RestrictedAccessListContainerNodeViewModel.Create(folder));
        }

        /// <summary>
        /// Create instance of VisitorManagementContainerNodeViewModel
        /// </summary>
        /// <param name="folder">People folder</param>
        /// <returns>new instance</returns>
        public static new VisitorManagementContainerNodeViewModel Create(FolderInfo folder)
        {
            return ViewModelSource.Create<VisitorManagementContainerNodeViewModel>(() =>
                new VisitorManagementContainerNodeViewModel(folder));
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

        #endregion


    }
}
