/*
 * Wraps the Web API's calls for security panels and the objects under them in async methods on the
 * partial Client class. Each Get and Add method finds the one link with a fixed relation name on
 * the parent object, a folder or a panel, and passes the parent's Href and that link to the shared
 * Get, Post or PostWithParams helper. Every Delete and most Update methods pass only the item to
 * Delete or Put. Panels, area authorities and area assignments sit under a folder, while the other
 * collections sit under a panel. A caller must first load the parent with its Links filled in
 * before reading or adding its children.
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        #region BoschPanel
        /// <summary>
        /// The folder must expose exactly one link with relation BoschPanels; Single throws
        /// InvalidOperationException when there is none or more than one, so no request is made.
        /// </summary>
        public async Task<BoschPanelInfo> AddBoschPanelAsync(FolderInfo folder, BoschServiceInfo service, BoschPanelInfo item)
        {
            // Unlike the other Add methods, this one passes the service key as the serviceId query
            // parameter, so the panel is created under the service that was passed in, inside the
            // given folder.
            return await PostWithParams<BoschPanelInfo>
                (
                item,
                new { serviceId = service.Key },
                folder.Href,
                folder.Links.Single(x => x.Relation == "BoschPanels")
                );
        }
        /// <summary>
        /// The service key comes from the item's own object links rather than from a parameter, so
        /// the item must carry its BoschService object link.
        /// </summary>
        public async Task UpdateBoschPanelAsync(BoschPanelInfo item)
        {
            // SingleOrDefault yields null when there is no BoschService link, and ?. then leaves
            // key null; two such links make it throw instead.
            string key = item.ObjectLinks.SingleOrDefault(x => x.Relation == "BoschService")?.LinkedObjectKey;

            // With no service key the method returns without sending anything and reports no
            // error. Otherwise it targets item.Href directly, unlike the plain Put updates.
            if (key != null)
                await PutWithParams<BoschPanelInfo>
                    (
                    item,
                    new { serviceId = key },
                    item.Href
                    );
        }
        /// <summary>
        /// Like every Delete in this class, it is given only the item, with no parent object or
        /// link.
        /// </summary>
        public async Task DeleteBoschPanelAsync(BoschPanelInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion BoschPanel
        #region BoschArea
        /// <summary>
        /// Each panel collection is read the same way: the panel's Href plus its single link for
        /// one relation, here BoschAreas. A panel lacking that link, or having two, makes Single
        /// throw before any request.
        /// </summary>
        public async Task<IEnumerable<BoschAreaInfo>> GetBoschAreasAsync(BoschPanelInfo panel)
        {
            return await Get<IEnumerable<BoschAreaInfo>>(panel.Href, panel.Links.Single(x => x.Relation == "BoschAreas"));

        }
        /// <summary>
        /// Uses the same BoschAreas relation as GetBoschAreasAsync, so reading and creating a
        /// panel's areas go through one link.
        /// </summary>
        public async Task<BoschAreaInfo> AddBoschAreaAsync(BoschPanelInfo panel, BoschAreaInfo item)
        {
            return await Post<BoschAreaInfo>
                (
                item,
                panel.Href,
                panel.Links.Single(x => x.Relation == "BoschAreas")
                );
        }
        /// <summary>
        /// Put receives only the item, so no panel or link is looked up here.
        /// </summary>
        public async Task UpdateBoschAreaAsync(BoschAreaInfo item)
        {
            await Put<BoschAreaInfo>
                (
                item
                );
        }
        public async Task DeleteBoschAreaAsync(BoschAreaInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion BoschArea
        #region BoschAuthorityLevel
        /// <summary>
        /// Same pattern as areas, with relation BoschAuthorityLevels.
        /// </summary>
        public async Task<IEnumerable<BoschAuthorityLevelInfo>> GetBoschAuthorityLevelsAsync(BoschPanelInfo panel)
        {
            return await Get<IEnumerable<BoschAuthorityLevelInfo>>(panel.Href, panel.Links.Single(x => x.Relation == "BoschAuthorityLevels"));

        }
        /// <summary>
        /// Authority levels created here can later be paired with an area in AddAreaAuthorityAsync.
        /// </summary>
        public async Task<BoschAuthorityLevelInfo> AddBoschAuthorityLevelAsync(BoschPanelInfo panel, BoschAuthorityLevelInfo item)
        {
            return await Post<BoschAuthorityLevelInfo>
                (
                item,
                panel.Href,
                panel.Links.Single(x => x.Relation == "BoschAuthorityLevels")
                );
        }
        public async Task UpdateBoschAuthorityLevelAsync(BoschAuthorityLevelInfo item)
        {
            await Put<BoschAuthorityLevelInfo>
                (
                item
                );
        }
        public async Task DeleteBoschAuthorityLevelAsync(BoschAuthorityLevelInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion BoschAuthorityLevel
        #region BoschDoor
        /// <summary>
        /// Reads the panel's BoschDoors link; Single throws when it is missing or repeated.
        /// </summary>
        public async Task<IEnumerable<BoschDoorInfo>> GetBoschDoorsAsync(BoschPanelInfo panel)
        {
            return await Get<IEnumerable<BoschDoorInfo>>(panel.Href, panel.Links.Single(x => x.Relation == "BoschDoors"));

        }
        public async Task<BoschDoorInfo> AddBoschDoorAsync(BoschPanelInfo panel, BoschDoorInfo item)
        {
            return await Post<BoschDoorInfo>
                (
                item,
                panel.Href,
                panel.Links.Single(x => x.Relation == "BoschDoors")
                );
        }
        /// <summary>
        /// Only the item is passed, so the door must already exist on the server.
        /// </summary>
        public async Task UpdateBoschDoorAsync(BoschDoorInfo item)
        {
            await Put<BoschDoorInfo>
                (
                item
                );
        }
        public async Task DeleteBoschDoorAsync(BoschDoorInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion BoschDoor
        #region BoschOutput
        /// <summary>
        /// Reads the panel's BoschOutputs link in the same way.
        /// </summary>
        public async Task<IEnumerable<BoschOutputInfo>> GetBoschOutputsAsync(BoschPanelInfo panel)
        {
            return await Get<IEnumerable<BoschOutputInfo>>(panel.Href, panel.Links.Single(x => x.Relation == "BoschOutputs"));

        }
        /// <summary>
        /// Creates an output under the same BoschOutputs link used for reading.
        /// </summary>
        public async Task<BoschOutputInfo> AddBoschOutputAsync(BoschPanelInfo panel, BoschOutputInfo item)
        {
            return await Post<BoschOutputInfo>
                (
                item,
                panel.Href,
                panel.Links.Single(x => x.Relation == "BoschOutputs")
                );
        }
        public async Task UpdateBoschOutputAsync(BoschOutputInfo item)
        {
            await Put<BoschOutputInfo>
                (
                item
                );
        }
        public async Task DeleteBoschOutputAsync(BoschOutputInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion BoschOutput
        #region BoschPoint
        /// <summary>
        /// Reads the panel's BoschPoints link in the same way.
        /// </summary>
        public async Task<IEnumerable<BoschPointInfo>> GetBoschPointsAsync(BoschPanelInfo panel)
        {
            return await Get<IEnumerable<BoschPointInfo>>(panel.Href, panel.Links.Single(x => x.Relation == "BoschPoints"));

        }
        public async Task<BoschPointInfo> AddBoschPointAsync(BoschPanelInfo panel, BoschPointInfo item)
        {
            return await Post<BoschPointInfo>
                (
                item,
                panel.Href,
                panel.Links.Single(x => x.Relation == "BoschPoints")
                );
        }
        public async Task UpdateBoschPointAsync(BoschPointInfo item)
        {
            await Put<BoschPointInfo>
                (
                item
                );
        }
        public async Task DeleteBoschPointAsync(BoschPointInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion BoschPoint
        #region BoschSked
        /// <summary>
        /// Reads the panel's BoschSkeds link in the same way.
        /// </summary>
        public async Task<IEnumerable<BoschSkedInfo>> GetBoschSkedsAsync(BoschPanelInfo panel)
        {
            return await Get<IEnumerable<BoschSkedInfo>>(panel.Href, panel.Links.Single(x => x.Relation == "BoschSkeds"));

        }
        /// <summary>
        /// Creates a sked under the same BoschSkeds link used for reading.
        /// </summary>
        public async Task<BoschSkedInfo> AddBoschSkedAsync(BoschPanelInfo panel, BoschSkedInfo item)
        {
            return await Post<BoschSkedInfo>
                (
                item,
                panel.Href,
                panel.Links.Single(x => x.Relation == "BoschSkeds")
                );
        }
        public async Task UpdateBoschSkedAsync(BoschSkedInfo item)
        {
            await Put<BoschSkedInfo>
                (
                item
                );
        }
        public async Task DeleteBoschSkedAsync(BoschSkedInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion BoschSked
        #region BoschUser
        /// <summary>
        /// Returns the whole collection behind the panel's BoschUsers link.
        /// </summary>
        public async Task<IEnumerable<BoschUserInfo>> GetBoschUserAsync(BoschPanelInfo panel)
        {
            return await Get<IEnumerable<BoschUserInfo>>(panel.Href, panel.Links.Single(x => x.Relation == "BoschUsers"));

        }
        /// <summary>
        /// person is optional. A person whose Key is null or empty is treated the same as no
        /// person.
        /// </summary>
        public async Task<BoschUserInfo> AddBoschUserAsync(BoschPanelInfo panel, BoschUserInfo item, PersonInfo person = null)
        {
            if (person != null && !String.IsNullOrEmpty(person.Key))
            {

                // This is the only Add that passes Post a fourth argument, the person's key.
                // Because Key passes String.IsNullOrEmpty it is a string, and ToString returns the
                // same value.
                return await Post<BoschUserInfo>(item, panel.Href, panel.Links.Single(x => x.Relation == "BoschUsers"), person.Key.ToString());
            }
            else
            {
                // Without a usable person key, the call matches the other panel Add methods.
                return await Post<BoschUserInfo>(item, panel.Href, panel.Links.Single(x => x.Relation == "BoschUsers"));
            }
        }

        /// <summary>
        /// The type argument of Put is inferred from item; the other updates write it out.
        /// </summary>
        public async Task UpdateBoschUserAsync(BoschUserInfo item)
        {
            await Put(item);
        }
        public async Task DeleteBoschUserAsync(BoschUserInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion BoschUser
        #region Other
        #region AreaAuthority
        /// <summary>
        /// Area authorities and area assignments hang off a folder, not a panel, so these methods
        /// need the folder's AreaAuthorities or AreaAssignments link.
        /// </summary>
        public async Task<IEnumerable<AreaAuthorityInfo>> GetAreaAuthoritiesAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<AreaAuthorityInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "AreaAuthorities"));
        }
        /// <summary>
        /// Unlike the other Add methods, this one builds the item from a name and two existing
        /// objects instead of taking a ready item.
        /// </summary>
        public async Task<AreaAuthorityInfo> AddAreaAuthorityAsync(FolderInfo folder, string commonName, BoschAreaInfo area, BoschAuthorityLevelInfo authorityLevel)
        {
            // The new item holds exactly two object links, in this order: the area with relation
            // BoschArea, then the authority level with relation BoschAuthorityLevel.
            AreaAuthorityInfo item = new AreaAuthorityInfo()
            {
                CommonName = commonName,
                ObjectLinks = new[]
                {
                    area.AsObjectLink("BoschArea"),
                    authorityLevel.AsObjectLink("BoschAuthorityLevel")
                }
            };
            // The built item is posted under the folder's single AreaAuthorities link.
            return await Post<AreaAuthorityInfo>
                (
                item,
                folder.Href,
                folder.Links.Single(x => x.Relation == "AreaAuthorities")
                );
        }
        public async Task UpdateAreaAuthorityAsync(AreaAuthorityInfo item)
        {
            await Put<AreaAuthorityInfo>
                (
                item
                );
        }
        public async Task DeleteAreaAuthorityAsync(AreaAuthorityInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion AreaAuthority
        #region AreaAssignment
        /// <summary>
        /// Returns all area assignments behind the folder's AreaAssignments link.
        /// </summary>
        public async Task<IEnumerable<AreaAssignmentInfo>> GetAreaAssignmentInfoAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<AreaAssignmentInfo>>(folder.Href, folder.Links.Single(x => x.Relation == "AreaAssignments"));
        }
        /// <summary>
        /// Assignments are posted as given, and no object links are added here.
        /// </summary>
        public async Task<AreaAssignmentInfo> AddAreaAssignmentInfoAsync(FolderInfo folder, AreaAssignmentInfo item)
        {
            return await Post<AreaAssignmentInfo>
                (
                item,
                folder.Href,
                folder.Links.Single(x => x.Relation == "AreaAssignments")
                );
        }
        public async Task UpdateAreaAssignmentInfoAsync(AreaAssignmentInfo item)
        {
            await Put<AreaAssignmentInfo>
                (
                item
                );
        }
        public async Task DeleteAreaAssignmentInfoAsync(AreaAssignmentInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion AreaAssignment
        #endregion Other
        #region SignalR
        /// <summary>
        /// Each status update sends a status object as the body, not the item. The item supplies
        /// only its Href and its single Status link, and Single throws when that link is missing.
        /// </summary>
        public async Task UpdateBoschAreaStatusAsync(BoschAreaInfo boschArea, AreaStatusItem status)
        {
            await Put<AreaStatusItem>
                (
                status,
                boschArea.Href,
                boschArea.Links.Single(l => l.Relation == "Status")
                );
        }
        /// <summary>
        /// Same pattern for doors: a door status body sent to the door's Status link.
        /// </summary>
        public async Task UpdateBoschDoorStatusAsync(BoschDoorInfo boschDoor, BoschDoorStatusItem status)
        {
            await Put<BoschDoorStatusItem>
                (
                status,
                boschDoor.Href,
                boschDoor.Links.Single(l => l.Relation == "Status")
                );
        }
        /// <summary>
        /// Same pattern for outputs.
        /// </summary>
        public async Task UpdateBoschOutputStatusAsync(BoschOutputInfo boschOutput, BoschOutputStatusItem status)
        {
            await Put<BoschOutputStatusItem>
                (
                status,
                boschOutput.Href,
                boschOutput.Links.Single(l => l.Relation == "Status")
                );
        }
        /// <summary>
        /// Unlike UpdateBoschPanelAsync, no service key is needed; the status goes straight to the
        /// panel's Status link.
        /// </summary>
        public async Task UpdateBoschPanelStatusAsync(BoschPanelInfo boschPanel, PanelStatusItem status)
        {
            await Put<PanelStatusItem>
                (
                status,
                boschPanel.Href,
                boschPanel.Links.Single(l => l.Relation == "Status")
                );
        }
        /// <summary>
        /// Same pattern for points.
        /// </summary>
        public async Task UpdateBoschPointStatusAsync(BoschPointInfo boschPoint, PointStatusItem status)
        {
            await Put<PointStatusItem>
                (
                status,
                boschPoint.Href,
                boschPoint.Links.Single(l => l.Relation == "Status")
                );
        }
        /// <summary>
        /// Devices follow the panel collection pattern with relation BoschDevices.
        /// </summary>
        public async Task<IEnumerable<BoschDeviceInfo>> GetBoschDevicesAsync(BoschPanelInfo panel)
        {
            return await Get<IEnumerable<BoschDeviceInfo>>(panel.Href, panel.Links.Single(x => x.Relation == "BoschDevices"));
        }
        /// <summary>
        /// Creates a device under the same BoschDevices link used for reading.
        /// </summary>
        public async Task<BoschDeviceInfo> AddBoschDeviceAsync(BoschPanelInfo panel, BoschDeviceInfo item)
        {
            return await Post<BoschDeviceInfo>
                (
                item,
                panel.Href,
                panel.Links.Single(x => x.Relation == "BoschDevices")
                );
        }
        /// <summary>
        /// Only the item is passed, as in the other plain updates.
        /// </summary>
        public async Task UpdateBoschDeviceAsync(BoschDeviceInfo item)
        {
            await Put<BoschDeviceInfo>
                (
                item
                );
        }
        /// <summary>
        /// Deletes with the item alone, like every other Delete here.
        /// </summary>
        public async Task DeleteBoschDeviceAsync(BoschDeviceInfo item)
        {
            await Delete
                (
                item
                );
        }
        #endregion SignalR
    }
}
