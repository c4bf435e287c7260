using System.Linq;
using Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    /// <summary>
    /// The API addresses of objects that live under a parent object's route.
    /// </summary>
    public static class LinkExtensions
    {
        /// <summary>
        /// f/{folderId}/controllers/{controllerId}/localareas/{id}
        /// </summary>
        public static string GetLocalAreaLink(this LocalArea localArea) =>
            $"/api/f/{localArea.InFolderId}/controllers/{ParentId(localArea, "Controller")}/localareas/{localArea.Id}";

        /// <summary>
        /// f/{folderId}/badgetypes/{badgeTypeId}/fields/{id}
        /// </summary>
        public static string GetBadgeTypeFieldLink(this BadgeTypeField field) =>
            $"/api/f/{field.InFolderId}/badgetypes/{ParentId(field, "BadgeType")}/fields/{field.Id}";

        /// <summary>
        /// f/{folderId}/floorplans/{floorplanId}/items/{id}
        /// </summary>
        public static string GetFloorplanItemLink(this FloorplanItem item) =>
            $"/api/f/{item.InFolderId}/floorplans/{ParentId(item, "Floorplan")}/items/{item.Id}";

        private static string ParentId(KeepObject keepObject, string relation) =>
            keepObject.ObjectLinks?.FirstOrDefault(x => x.Relation == relation)?.LinkedObjectId.ToString();
    }
}
