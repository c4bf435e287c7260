/*
 * Builds the filter panel view model that a report dialog shows for a report item. Each method
 * awaits a factory's Create. Six of them first fetch the person for GlobalContext.CurrentUser
 * through GlobalContext.Client, then pass that person with Owner.Context.Folder, the report item,
 * false and cronjob.
 */
using DevExpress.Mvvm.UI.Interactivity;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public partial class ObjectBehavior : Behavior<UIElement>
    {
        /// <summary>
        /// No person lookup happens here. The input report gets a new GenericInfo and only
        /// cronjob's CommonName, not the cronjob object.
        /// </summary>
        private async Task<PanelViewModel> DialogInputReport(LocalMetadata reportitem)
        {
            return await InputReportViewModel.Create(Owner.Context.Folder,
                new GenericInfo(),
                reportitem,
                this.cronjob.CommonName);
        }
        private async Task<PanelViewModel> DialogAccessRightsPeopleReport(LocalMetadata reportitem)
        {
            // The folder is read before the await, so the view model gets the folder that was
            // current when the dialog was requested.
            var folder = Owner.Context.Folder;
            // The person is fetched from the server every time and is not cached in this code.
            var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
            return await AccessRightsPeopleReportFilterViewModel.Create(folder, person, reportitem, false, cronjob);
        }
        /// <summary>
        /// This follows the same folder, person and cronjob sequence as the people report; only the
        /// factory differs.
        /// </summary>
        private async Task<PanelViewModel> DialogAccessRightsReadersReport(LocalMetadata reportitem)
        {
            var folder = Owner.Context.Folder;
            var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
            return await AccessRightsReadersReportFilterViewModel.Create(folder, person, reportitem, false, cronjob);
        }
        private async Task<PanelViewModel> DialogContactTracingReport(LocalMetadata reportitem)
        {
            var folder = Owner.Context.Folder;
            var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
            return await ContactTracingReportFilterViewModel.Create(folder, person, reportitem, false, cronjob);
        }
        private async Task<PanelViewModel> DialogCardholderTardinessReport(LocalMetadata reportitem)
        {
            var folder = Owner.Context.Folder;
            var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
            return await CardholderTardinessReportFilterViewModel.Create(folder, person, reportitem, false, cronjob);
        }
        private async Task<PanelViewModel> DialogVARLicenseReport(LocalMetadata reportitem)
        {
            var folder = Owner.Context.Folder;
            var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
            return await VARLicenseReportFilterViewModel.Create(folder, person, reportitem, false, cronjob);
        }
        private async Task<PanelViewModel> DialogAssignedCardsReport(LocalMetadata reportitem)
        {
            var folder = Owner.Context.Folder;
            var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
            return await AssignedCardsReportFilterViewModel.Create(folder, person, reportitem, false, cronjob);
        }
        /// <summary>
        /// A new person-based report dialog would follow this same three-step shape.
        /// </summary>
        private async Task<PanelViewModel> DialogAreaReport(LocalMetadata reportitem)
        {
            var folder = Owner.Context.Folder;
            var person = await GlobalContext.Client.GetPersonByUserAsync(GlobalContext.CurrentUser);
            return await AreaReportFilterViewModel.Create(folder, person, reportitem, false, cronjob);
        }
    }
}
