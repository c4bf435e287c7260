/*
 * Maps SPC panels, panel users, user profiles with their panel and area entries, calendars, areas
 * and zones onto HTTP calls against the Keep web API. Most URLs are built from a parent object's
 * Href plus the Href of the link on that parent whose Relation matches a fixed name, so callers
 * must first hold a FolderInfo, SpcPanelInfo or profile returned by the API that carries those
 * Links. The lookup-by-id methods build their URL directly with Flurl and rethrow any
 * FlurlHttpException as a FailedOutcomeException tagged with the method name. The other methods
 * hand the body and path parts to the class's shared Get, Post, PostWithParams, Put and Delete
 * helpers. Profile panel and area entries use fixed path segments instead of links.
 */
using System.Collections.Generic;
using System.Linq;
using Flurl.Http;
using Lanmerel.Keep.WebApi.Model;
using System.Net.Http;
using Flurl;
using System;

namespace Lanmerel.Keep.WebApi.Wrapper
{
	public partial class Client
	{
		#region SpcPanel Methods
		public async System.Threading.Tasks.Task<IEnumerable<SpcPanelInfo>> GetSpcPanelsAsync(FolderInfo folder)
		{
			// Single throws InvalidOperationException when the folder has no "SpcPanels" link or
			// has more than one, before any request is sent; every link lookup in this class
			// behaves the same way.
			return await Get<IEnumerable<SpcPanelInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "SpcPanels").Anchor.Href);
		}

		public async System.Threading.Tasks.Task<SpcPanelInfo> GetSpcPanelByRegistrationIdAsync(FolderInfo folder, string RegistrationId)
		{
			try
			{
				// The segments join as BaseAddress/folder.Href/link.Href with a query string; for
				// example, with folder Href "folders/7", link Href "spcpanels" and RegistrationId
				// "R1", the request goes to .../folders/7/spcpanels?RegistrationId=R1.
				return await BaseAddress.AppendPathSegment(folder.Href)
										.AppendPathSegment(folder.Links.Single(x => x.Relation == "SpcPanels").Anchor.Href)
										.SetQueryParam("RegistrationId", RegistrationId, false, NullValueHandling.Ignore)
										.WithClient(FlurlClient).GetJsonAsync<SpcPanelInfo>();
			}
			catch (FlurlHttpException fhe)
			{
				// Only Flurl HTTP failures are wrapped; an InvalidOperationException from the
				// Single link lookup above passes through unchanged even though it runs inside the
				// try.
				throw new FailedOutcomeException(fhe, inFunction: nameof(GetSpcPanelByRegistrationIdAsync));
			}
		}

		public async System.Threading.Tasks.Task<SpcPanelInfo> GetSpcPanelBySessionIdAsync(FolderInfo folder, int SessionId)
		{
			try
			{
				// SessionId is an int, so NullValueHandling.Ignore never drops it; the parameter
				// is always sent, including for 0.
				return await BaseAddress.AppendPathSegment(folder.Href)
										.AppendPathSegment(folder.Links.Single(x => x.Relation == "SpcPanels").Anchor.Href)
										.SetQueryParam("SessionId", SessionId, NullValueHandling.Ignore)
										.WithClient(FlurlClient).GetJsonAsync<SpcPanelInfo>();
			}
			catch (FlurlHttpException fhe)
			{
				throw new FailedOutcomeException(fhe, inFunction: nameof(GetSpcPanelBySessionIdAsync));
			}
		}

		public async System.Threading.Tasks.Task UpdateSpcPanelStatusAsync(SpcPanelInfo spcPanel, SpcPanelStatusItem Status)
		{
			// The status item is sent to the panel's "Status" link, not to the panel's own Href,
			// so only the status resource is targeted.
			await Put(Status, spcPanel.Href, spcPanel.Links.Single(l => l.Relation == "Status").Anchor.Href);
		}

		public async System.Threading.Tasks.Task ResetSpcPanelEncKeyAsync(SpcPanelInfo spcPanel)
		{
			// Unlike the neighbouring key and IV updates, this Put passes no body, only the panel
			// Href and the "ResetEnc" link.
			await Put(spcPanel.Href, spcPanel.Links.Single(l => l.Relation == "ResetEnc").Anchor.Href);
		}

		public async System.Threading.Tasks.Task UpdateSpcPanelEncKeyAsync(SpcPanelInfo spcPanel, byte[] EncKeyBin)
		{
			// The raw key bytes are handed to Put as the body; how the byte array is serialized
			// depends on Put.
			await Put(EncKeyBin, spcPanel.Href, spcPanel.Links.Single(l => l.Relation == "EncKey").Anchor.Href);
		}

		public async System.Threading.Tasks.Task UpdateSpcPanelEncIVAsync(SpcPanelInfo spcPanel, byte[] EncIv)
		{
			await Put(EncIv, spcPanel.Href, spcPanel.Links.Single(l => l.Relation == "EncIV").Anchor.Href);
		}

		public async System.Threading.Tasks.Task<SpcPanelInfo> AddSpcPanelAsync(FolderInfo folder, SpcPanelInfo spcPanel)
		{
			// The new panel is posted to the folder's panel collection, and the awaited result is
			// returned as a new SpcPanelInfo, separate from the argument.
			return await Post(spcPanel, folder.Href, folder.Links.Single(x => x.Relation == "SpcPanels").Anchor.Href);
		}

		public async System.Threading.Tasks.Task UpdateSpcPanelAsync(SpcPanelInfo spcPanel)
		{
			// Whole-object updates go to the item's own Href, with no link lookup; the same
			// pattern is used for users, profiles, calendars, areas and zones below.
			await Put(spcPanel, spcPanel.Href);
		}

		public async System.Threading.Tasks.Task DeleteSpcPanelAsync(SpcPanelInfo spcPanel)
		{
			await Delete(spcPanel.Href);
		}

		public async System.Threading.Tasks.Task UpdateSpcPanelLastPollAsync(SpcPanelInfo spcPanel)
		{
			// String.Empty is the body, so the request carries no value from the caller; only the
			// panel and the "LastPoll" relation select what is updated. The next two methods work
			// the same way for their own links.
			await Put(String.Empty, spcPanel.Href, spcPanel.Links.Single(x => x.Relation == "LastPoll").Anchor.Href);
		}

		public async System.Threading.Tasks.Task UpdateSpcPanelLastEventAsync(SpcPanelInfo spcPanel)
		{
			await Put(String.Empty, spcPanel.Href, spcPanel.Links.Single(x => x.Relation == "LastEvent").Anchor.Href);
		}

		public async System.Threading.Tasks.Task UpdateSpcPanelLastNetworkEventAsync(SpcPanelInfo spcPanel)
		{
			await Put(String.Empty, spcPanel.Href, spcPanel.Links.Single(x => x.Relation == "LastNetworkEvent").Anchor.Href);
		}
		#endregion

		#region SpcPanelUser Methods
		public async System.Threading.Tasks.Task<IEnumerable<SpcPanelUserInfo>> GetSpcPanelUsersAsync(FolderInfo folder)
		{
			// Users hang off the folder's "SpcUsers" link, not off a panel.
			return await Get<IEnumerable<SpcPanelUserInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "SpcUsers").Anchor.Href);
		}
		public async System.Threading.Tasks.Task<SpcPanelUserInfo> GetSpcPanelUserByPersonIdAsync(FolderInfo folder, string PersonId)
		{
			try
			{
				// A null PersonId is left out of the query string by NullValueHandling.Ignore, and
				// false means Flurl encodes the value itself.
				return await BaseAddress.AppendPathSegment(folder.Href)
										.AppendPathSegment(folder.Links.Single(x => x.Relation == "SpcUsers").Anchor.Href)
										.SetQueryParam("PersonId", PersonId, false, NullValueHandling.Ignore)
										.WithClient(FlurlClient).GetJsonAsync<SpcPanelUserInfo>();
			}
			catch (FlurlHttpException fhe)
			{
				throw new FailedOutcomeException(fhe, inFunction: nameof(GetSpcPanelUserByPersonIdAsync));
			}
		}

		public async System.Threading.Tasks.Task<SpcPanelUserInfo> AddSpcPanelUserAsync(FolderInfo folder, SpcPanelUserInfo SpcPanelUser, PersonInfo person)
		{
			// The person is linked by key only: the anonymous object's property name, PersonKey,
			// is the name under which the key is passed alongside the posted user.
			return await PostWithParams(SpcPanelUser, new { PersonKey = person.Key }, folder.Href, folder.Links.Single(x => x.Relation == "SpcUsers").Anchor.Href);

		}

		public async System.Threading.Tasks.Task UpdateSpcPanelUserAsync(SpcPanelUserInfo SpcPanelUser)
		{
			await Put(SpcPanelUser, SpcPanelUser.Href);
		}

		public async System.Threading.Tasks.Task DeleteSpcPanelUserAsync(SpcPanelUserInfo SpcPanelUser)
		{
			await Delete(SpcPanelUser.Href);
		}
		#endregion

		#region SpcPanelUserProfile Methods
		public async System.Threading.Tasks.Task<IEnumerable<SpcPanelUserProfileInfo>> GetSpcPanelUserProfilesAsync(FolderInfo folder)
		{
			return await Get<IEnumerable<SpcPanelUserProfileInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "SpcUserProfiles").Anchor.Href);
		}

		public async System.Threading.Tasks.Task<SpcPanelUserProfileInfo> GetSpcPanelUserProfileByAccessLevelIdAsync(FolderInfo folder, string AccessLevelId)
		{
			try
			{
				// Same URL pattern as the panel lookup, using the folder's "SpcUserProfiles" link
				// and an AccessLevelId query parameter.
				return await BaseAddress.AppendPathSegment(folder.Href)
										.AppendPathSegment(folder.Links.Single(x => x.Relation == "SpcUserProfiles").Anchor.Href)
										.SetQueryParam("AccessLevelId", AccessLevelId, false, NullValueHandling.Ignore)
										.WithClient(FlurlClient).GetJsonAsync<SpcPanelUserProfileInfo>();
			}
			catch (FlurlHttpException fhe)
			{
				throw new FailedOutcomeException(fhe, inFunction: nameof(GetSpcPanelUserProfileByAccessLevelIdAsync));
			}
		}

		public async System.Threading.Tasks.Task<SpcPanelUserProfileInfo> AddSpcPanelUserProfileAsync(FolderInfo folder, SpcPanelUserProfileInfo SpcPanelUserProfile, AccessLevelInfo AccessLevel)
		{
			// As with users, the access level is passed by key under the property name
			// AccessLevelKey rather than inside the posted profile.
			return await PostWithParams(SpcPanelUserProfile, new { AccessLevelKey = AccessLevel.Key }, folder.Href, folder.Links.Single(x => x.Relation == "SpcUserProfiles").Anchor.Href);

		}

		public async System.Threading.Tasks.Task UpdateSpcPanelUserProfileAsync(SpcPanelUserProfileInfo SpcPanelUserProfile)
		{
			await Put(SpcPanelUserProfile, SpcPanelUserProfile.Href);
		}

		public async System.Threading.Tasks.Task DeleteSpcPanelUserProfileAsync(SpcPanelUserProfileInfo SpcPanelUserProfile)
		{
			await Delete(SpcPanelUserProfile.Href);
		}


		public async System.Threading.Tasks.Task AddPanelRelationEntryItemAsync(SpcPanelUserProfileInfo userProfile, PanelRelationEntryItem entryItem)
		{
			// Panel entries use the fixed segment "panelentries" under the profile Href instead of
			// a link from Links, so the profile needs no matching link.
			await Post(entryItem, userProfile.Href, "panelentries");
		}
		/// <summary>
		/// Not async, so a null entryItem throws NullReferenceException at the call itself rather
		/// than inside the returned task; the entry is addressed by its SpcPanelId.
		/// </summary>
		public System.Threading.Tasks.Task DeletePanelRelationEntryItemAsync(SpcPanelUserProfileInfo userProfile, PanelRelationEntryItem entryItem)
		{
			return Delete(userProfile.Href, "panelentries", entryItem.SpcPanelId);
		}

		public async System.Threading.Tasks.Task AddPanelAreaEntryItemAsync(SpcPanelUserProfileInfo userProfile, PanelRelationEntryItem panelRelation, PanelAreaEntryItem entryItem)
		{
			// The area collection path is nested under the panel entry; for a SpcPanelId of 12 the
			// segment is "panelentries/12/areaentries".
			await Post(entryItem, userProfile.Href, "panelentries/" + panelRelation.SpcPanelId + "/areaentries");
		}
		public System.Threading.Tasks.Task DeletePanelAreaEntryItemAsync(SpcPanelUserProfileInfo userProfile, PanelRelationEntryItem panelRelation, PanelAreaEntryItem entryItem)
		{
			// The trailing slash ends the fixed part, and the area id is passed to Delete as a
			// separate part; for panel 12 the path starts "panelentries/12/areaentries/".
			return Delete(userProfile.Href, "panelentries/" + panelRelation.SpcPanelId + "/areaentries/", entryItem.SpcPanelAreaId);
		}
		#endregion


		#region SpcPanelCalendar Methods
		public async System.Threading.Tasks.Task<IEnumerable<SpcPanelCalendarInfo>> GetSpcPanelCalendarsAsync(FolderInfo folder)
		{
			// Calendars are read from the folder's "SpcCalendars" link.
			return await Get<IEnumerable<SpcPanelCalendarInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "SpcCalendars").Anchor.Href);
		}

		public async System.Threading.Tasks.Task<SpcPanelCalendarInfo> AddSpcPanelCalendarAsync(FolderInfo folder, SpcPanelCalendarInfo SpcPanelCalendar)
		{
			return await Post(SpcPanelCalendar, folder.Href, folder.Links.Single(x => x.Relation == "SpcCalendars").Anchor.Href);

		}

		public async System.Threading.Tasks.Task UpdateSpcPanelCalendarAsync(SpcPanelCalendarInfo SpcPanelCalendar)
		{
			await Put(SpcPanelCalendar, SpcPanelCalendar.Href);
		}

		public async System.Threading.Tasks.Task DeleteSpcPanelCalendarAsync(SpcPanelCalendarInfo SpcPanelCalendar)
		{
			await Delete(SpcPanelCalendar.Href);
		}
		#endregion

		#region SpcPanelArea Methods
		public async System.Threading.Tasks.Task<IEnumerable<SpcPanelAreaInfo>> GetSpcPanelAreasAsync(SpcPanelInfo SpcPanel)
		{
			// Areas belong to a panel, so the link is looked up on the SpcPanelInfo, not on a
			// folder.
			return await Get<IEnumerable<SpcPanelAreaInfo>>(SpcPanel.Href, SpcPanel.Links.Single(x => x.Relation == "SpcAreas").Anchor.Href);
		}

		public async System.Threading.Tasks.Task<SpcPanelAreaInfo> AddSpcPanelAreaAsync(SpcPanelInfo SpcPanel, SpcPanelAreaInfo SpcPanelArea)
		{
			return await Post(SpcPanelArea, SpcPanel.Href, SpcPanel.Links.Single(x => x.Relation == "SpcAreas").Anchor.Href);

		}

		public async System.Threading.Tasks.Task UpdateSpcPanelAreaAsync(SpcPanelAreaInfo SpcPanelArea)
		{
			await Put(SpcPanelArea, SpcPanelArea.Href);
		}

		public async System.Threading.Tasks.Task UpdateSpcPanelAreaModeAsync(SpcPanelAreaInfo SpcPanelArea, SpcPanelAreaMode mode)
		{
			// Only the mode is sent, to the area's "Mode" link; the rest of the area is left out
			// of the request.
			await Put(mode, SpcPanelArea.Href, SpcPanelArea.Links.Single(l => l.Relation == "Mode").Anchor.Href);
		}

		public async System.Threading.Tasks.Task DeleteSpcPanelAreaAsync(SpcPanelAreaInfo SpcPanelArea)
		{
			await Delete(SpcPanelArea.Href);
		}
		#endregion

		#region SpcPanelZone Methods
		public async System.Threading.Tasks.Task<IEnumerable<SpcPanelZoneInfo>> GetSpcPanelZonesAsync(SpcPanelInfo SpcPanel)
		{
			return await Get<IEnumerable<SpcPanelZoneInfo>>(SpcPanel.Href, SpcPanel.Links.Single(x => x.Relation == "SpcZones").Anchor.Href);
		}

		public async System.Threading.Tasks.Task<SpcPanelZoneInfo> AddSpcPanelZoneAsync(SpcPanelInfo SpcPanel, string areaObjectId, SpcPanelZoneInfo SpcPanelZone)
		{
			// The shorthand new { areaObjectId } names the property after the variable, so the
			// value is passed under the name areaObjectId with that exact casing.
			return await PostWithParams(SpcPanelZone, new { areaObjectId }, SpcPanel.Href, SpcPanel.Links.Single(x => x.Relation == "SpcZones").Anchor.Href);

		}

		public async System.Threading.Tasks.Task UpdateSpcPanelZoneAsync(SpcPanelZoneInfo SpcPanelZone)
		{
			await Put(SpcPanelZone, SpcPanelZone.Href);
		}

		public async System.Threading.Tasks.Task UpdateSpcPanelZoneStatusAsync(SpcPanelZoneInfo SpcPanelZone, SpcPanelZoneStatus status)
		{
			// Like the panel status update, the zone status goes to the zone's own "Status" link.
			await Put(status, SpcPanelZone.Href, SpcPanelZone.Links.Single(l => l.Relation == "Status").Anchor.Href);
		}

		public async System.Threading.Tasks.Task DeleteSpcPanelZoneAsync(SpcPanelZoneInfo SpcPanelZone)
		{
			await Delete(SpcPanelZone.Href);
		}
		#endregion
	}
}
