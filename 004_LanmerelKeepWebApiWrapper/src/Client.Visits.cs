using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper.OAuthModel;
using Flurl;
using Flurl.Http;
using Flurl.Http.Configuration;
using Flurl.Util;
using Newtonsoft.Json.Bson;
using TokenResponse = Lanmerel.Keep.WebApi.Wrapper.OAuthModel.TokenResponse;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        /// <summary>
        /// Convenience method to set the Host person of a VisitInfo
        /// </summary>
        /// <param name="visit"></param>
        /// <param name="host"></param>
        [Obsolete]
        public async Task SetHostForVisitAsync(VisitInfo visit, PersonInfo host)
        {
            // Single throws if the visit has no "Host" link or has more than one, so a visit
            // without a host relation fails before any request is sent.
            await Put(host, visit.Href, visit.Links.Single(x => x.Relation == "Host"));
        }

        /// <summary>
        /// Convenience method to get the Host person of a VisitInfo
        /// </summary>
        /// <param name="visit"></param>
        /// <returns></returns>
        [Obsolete]
        public async Task<PersonInfo> GetHostOfVisitAsync(VisitInfo visit)
        {
            // The host is read from the path built from the visit's Href followed by its "Host"
            // link.
            return await Get<PersonInfo>(visit.Href, visit.Links.Single(x => x.Relation == "Host"));
        }

        /// <summary>
        /// Convenience method to get the Attendees of a VisitInfo
        /// </summary>
        /// <param name="visit"></param>
        /// <returns></returns>
        public async Task<IEnumerable<PersonInfo>> GetAttendeesForVisitAsync(VisitInfo visit)
        {
            // The visit must carry exactly one "Attendees" link, or Single throws before the
            // request.
            return await Get<IEnumerable<PersonInfo>>(visit.Href, visit.Links.Single(link => link.Relation == "Attendees"));
        }

        /// <summary>
        /// Convenience method to add an Attendee to the collection of attendees of a VisitInfo
        /// </summary>
        /// <param name="visit"></param>
        /// <param name="person"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        [Obsolete("This method is for Visitor Management v1.0")]
        public async Task<PersonInfo> AddAttendeeToVisitAsync(
            VisitInfo visit, PersonInfo person, AttendeeStatus? status = null
        )
        {
            try
            {
                // Passing false to AppendPathSegment keeps slashes in Href as path separators
                // instead of encoding them.
                var url = BaseAddress.AppendPathSegment(visit.Href, false)
                    .AppendPathSegment(visit.Links.Single(l => l.Relation == "Attendees"), false);
                // The status parameter is sent only when supplied, as the enum member name.
                if (status != null) url = url.SetQueryParam("status", status.ToString(), false, NullValueHandling.Remove);
                return await url.WithClient(FlurlClient).PostJsonAsync(person).ReceiveJson<PersonInfo>();
            }
            catch (FlurlHttpException ex)
            {
                // Any Flurl failure is rethrown as FailedOutcomeException, which carries the
                // response body, URL and HTTP status of the failed call.
                throw new FailedOutcomeException(ex, inFunction:nameof(AddAttendeeToVisitAsync));
            }
        }
        /// <summary>
        /// Convenience method to remove an Attendee from a VisitInfo
        /// </summary>
        /// <param name="visit"></param>
        /// <param name="personKey"></param>
        /// <returns></returns>
        public async Task RemoveAttendeeFromVisitAsync(VisitInfo visit, string personKey)
        {
            // The person key is passed after the "Attendees" link, so only that one attendee is
            // addressed.
            await Delete(visit.Href, visit.Links.Single(x => x.Relation == "Attendees"), personKey);
        }

        /// <summary>
        /// Convenience method to set the VisitStatus
        /// </summary>
        /// <param name="visit"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public async Task SetVisitStatusAsync(VisitInfo visit, VisitStatus status)
        {
            // The status is sent as the enum member name, not its numeric value.
            await Put(status.ToString(), visit.Href, visit.Links.Single(x => x.Relation == "Status"));
        }

        /// <summary>
        /// Convenience method to set the AttendeeStatus
        /// </summary>
        /// <param name="visit"></param>
        /// <param name="personKey"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public async Task SetAttendeeStatusAsync(VisitInfo visit, string personKey, AttendeeStatus status)
        {
            // The person key and "status" follow the "Attendees" link, so only that attendee's
            // status is set.
            await Put(status.ToString(), visit.Href, visit.Links.Single(x => x.Relation == "Attendees"), personKey,
                "status");
        }

        /// <summary>
        /// Convenience method to Get Buildings for the given FolderInfo.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public async Task<IEnumerable<BuildingInfo>> GetBuildingsAsync(FolderInfo folder)
        {
            // These folder helpers need exactly one link with the given relation on the folder;
            // Single throws otherwise.
            return await Get<IEnumerable<BuildingInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Buildings"));
        }

        /// <summary>
        ///  Convenience method to Add Buildings for the given FolderInfo.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<BuildingInfo> AddBuildingAsync(FolderInfo folder, BuildingInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "Buildings"));
        }

        /// <summary>
        ///  Convenience method to Update a Building.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task UpdateBuildingAsync(BuildingInfo item)
        {
            // Only the item is passed, so no folder link is needed to update it.
            await Put(item);
        }

        public async Task DeleteBuildingAsync(BuildingInfo item)
        {
            await Delete(item);
        }


        public async Task<IEnumerable<VisitorManagementSettingsInfo>> GetVisitorManagementSettingsInfoAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<VisitorManagementSettingsInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "VisitorManagementSettings"));
        }

        public async Task<VisitorManagementSettingsInfo> AddVisitorManagementSettingsInfoAsync(FolderInfo folder, VisitorManagementSettingsInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "VisitorManagementSettings"));
        }

        public async Task UpdateVisitorManagementSettingsInfoAsync(VisitorManagementSettingsInfo item)
        {
            await Put(item);
        }

        public async Task DeleteVisitorManagementSettingsInfoAsync(VisitorManagementSettingsInfo item)
        {
            await Delete(item);
        }

        /// <summary>
        /// Convenience method to Get Attendees for the given FolderInfo.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public async Task<IEnumerable<AttendeeInfo>> GetAttendeesAsync(FolderInfo folder)
        {
            // This is the folder's "Attendees" link, separate from the visit-level "Attendees"
            // link used above.
            return await Get<IEnumerable<AttendeeInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "Attendees"));
        }

        /// <summary>
        /// Convenience method to Add Attendees for the given FolderInfo.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task<AttendeeInfo> AddAttendeeAsync(FolderInfo folder, AttendeeInfo item)
        {
            return await Post(item, folder.Href, folder.Links.Single(x => x.Relation == "Attendees"));
        }

        /// <summary>
        /// Convenience method to Update an Attendee.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public async Task UpdateAttendeeAsync(AttendeeInfo item)
        {
            await Put(item);
        }

        public async Task DeleteAttendeeAsync(AttendeeInfo item)
        {
            await Delete<AttendeeInfo>(item);
        }
    }
}
