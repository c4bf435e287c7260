/*
 * Manages the floorplans in a folder and reads each floorplan's items; folder-level calls resolve
 * the folder's single "Floorplans" link, while items come from the floorplan's own "Items" link.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        public async Task<IEnumerable<FloorplanInfo>> GetFloorplansAsync(FolderInfo folder)
        {
            return await
                Get<IEnumerable<FloorplanInfo>>(folder.Href,
                    folder.Links.Single(l => l.Relation == "Floorplans"));
        }

        public async Task<FloorplanInfo> AddFloorplanAsync(FolderInfo folder, FloorplanInfo floorplan)
        {
            return await
                Post(floorplan, folder.Href, folder.Links.Single(l => l.Relation == "Floorplans"));
        }

        public async Task UpdateFloorplanAsync(FloorplanInfo floorplan)
        {
            // Unlike the other updates in these files, this one passes the floorplan's Href to Put
            // explicitly along with the object.
            await Put(floorplan, floorplan.Href);
        }

        public async Task DeleteFloorplanAsync(FloorplanInfo floorplan)
        {
            await Delete(floorplan);
        }

        /// <summary>
        /// Items are reached from the floorplan rather than the folder; Single throws if the
        /// floorplan has no "Items" link or has more than one.
        /// </summary>
        public async Task<IEnumerable<FloorplanItemInfo>> GetFloorplanItemsAsync(FloorplanInfo floorplan)
        {
            return await
                Get<IEnumerable<FloorplanItemInfo>>(floorplan.Href,
                    floorplan.Links.Single(l => l.Relation == "Items"));
        }
    }
}
