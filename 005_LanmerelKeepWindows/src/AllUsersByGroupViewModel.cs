/*
 * Builds the view model behind the all-users-by-group report. Create sets the caption, icon,
 * report settings and folder on a DevExpress ViewModelSource proxy. Initialize runs the base
 * report generation. LoadData asks the web API, through AllUsersByGroup, for the rows matching the
 * stored settings, turns the dynamic results into typed items sorted by username and then by last
 * login, and publishes them as ReportData. Close clears the streaming client and disposes the
 * aggregate stream before the base close runs.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.JobRunner.Jobs;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Properties;
using Reports.ReportItemModel;
using Reports.ReportLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// This is view model for all user per group report.
    /// </summary>
    public class AllUsersByGroupViewModel : GenericReportViewModel<AllUsersByGroupReportItemModel>
    {
        /// <summary>
        /// Re-declared with new to give typed access to the base item; the getter casts, so a base
        /// item of any other type throws InvalidCastException when read.
        /// </summary>
        public new AllUsersByGroupMetadata ReportItem { get => (AllUsersByGroupMetadata)base.ReportItem; set => base.ReportItem = value; }

        /// <summary>
        /// Collection name handed to AllUsersByGroup in LoadData.
        /// </summary>
        public string Collection = "KeepObjects";

        public AllUsersByGroupViewModel(GenericInfo generic) : base(generic)
        {
        }

        /// <summary>
        /// Creates an instance of AllUsersByGroupViewmodel
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="report"></param>
        /// <param name="reportItem"></param>
        /// <param name="commonName"></param>
        /// <returns>AllUsersByGroupViewModel</returns>
        public static Task<AllUsersByGroupViewModel> Create(FolderInfo folder, GenericInfo report, AllUsersByGroupMetadata reportItem, string commonName)
        {
            // ViewModelSource.Create returns a runtime-generated descendant that adds
            // property-change notification, so the properties set below notify the view.
            var vm = ViewModelSource.Create(() => new AllUsersByGroupViewModel(report));

            // For example, a commonName of "Admins" gives "Admins " followed by the Report
            // resource, while null or empty falls back to the All_Users_By_Group_Report resource.
            vm.Caption = (!string.IsNullOrEmpty(commonName) ? commonName + " " + Resources.Report : Resources.All_Users_By_Group_Report);

            vm.ReportItem = reportItem;

            vm.CaptionImage = DXImageHelper.GetImageSource("/Images/Reports/GroupHeader_16x16.png");

            vm.Folder = folder;

            // Nothing is awaited here; the finished view model is wrapped in an already completed
            // task.
            return Task.FromResult(vm);
        }

        protected override async Task Initialize()
        {
            // Exceptions from report generation are written to the console and not rethrown, so
            // the task returned by Initialize completes normally.
            try
            {
                await GenerateReport();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// This method will load the data from web api call. That will immediatly update the data grid.
        /// </summary>
        /// <returns></returns>
        public async override Task LoadData()
        {
            // A new Client is built on each load from the current global base address and token.
            var client = new Client(GlobalContext.Client.BaseAddress, GlobalContext.Client.TokenResponse, 
                null, GlobalContext.USER_AGENT);

            var allUsersByGroup = new AllUsersByGroup(client, Collection, Folder);

            // The report parameters come from the stored settings: hide personal info, include
            // child folders and the selected groups.
            var reportPerams = allUsersByGroup.CreateAllUserForGroupReportPerams(ReportItem.HidePersonalInfo, ReportItem.IncludeChildFolders, ReportItem.Groups, null, null);

            List<dynamic> data = await allUsersByGroup.LoadData(reportPerams);

            Console.WriteLine(data);

            try
            {
                // Members of the dynamic rows bind at runtime, so a missing member or an
                // incompatible value throws here and goes to the message box, leaving ReportData
                // unchanged. Rows with the same Username are ordered by LastLogin.
                ReportData = new ObservableCollection<AllUsersByGroupReportItemModel>(
                                        data.Select(x => new AllUsersByGroupReportItemModel
                                        {
                                            Username = x.UserName,
                                            LastLogin = x.LastLogin,
                                            Person = x.Person,
                                            WorkPhone = x.WorkPhone,
                                            WorkEmail = x.WorkEmail,
                                            Group = x.Group,
                                            Disabled = x.Disabled,
                                            LastPasswordChange = x.LastPasswordChange,
                                            TwoFactorAuthentication = x.TwoFactorAuthentication,
                                            InstanceName = x.InstanceName,
                                            Tags = x.Tags
                                        })
                                        .OrderBy(x => x.Username).ThenBy(x => x.LastLogin));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(GlobalContext.HandleException(ex, nameof(AllUsersByGroupViewModel), nameof(LoadData)), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
        }

        public override Task Saving()
        {
            // No save work is done; the method returns an already completed task.
            return Task.CompletedTask;
        }

        public override void Close()
        {
            // The streaming client is cleared and the aggregate stream is disposed, if present,
            // before the base close runs.
            StreamingClient = null;
            AggStream?.Dispose();
            base.Close();
        }
    }
}
