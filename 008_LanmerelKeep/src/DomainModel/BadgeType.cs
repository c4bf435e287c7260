/*
 * Defines a badge layout stored as a KeepObject: optional absolute and sliding expiry, front and
 * back colors, orientations, borders and overall size. Its fields are separate BadgeTypeField
 * records joined to it by a "BadgeType" object link, so deleting a badge type is followed by
 * deleting them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public class BadgeType : KeepObject, IVerifyInstance
    {
        public DateTime? AbsoluteExpiryDate { get; set; }
        public TimeSpan? SlidingExpirySpan { get; set; }
        public string BackgroundColor { get; set; }
        public string BackBackgroundColor { get; set; }
        public BadgeTypeOrientations FrontOrientation { get; set; }
        public BadgeTypeOrientations BackOrientation { get; set; }
        public double FrontBorderThickness { get; set; }
        public double BackBorderThickness { get; set; }
        public string FrontBorderBrush { get; set; }
        public string BackBorderBrush { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Task BeforeAdd(Repository repository)
        {
            return Task.CompletedTask;
        }
        public async Task AfterDelete(Repository repository)
        {
            // Finds fields whose ObjectLinks hold a link with Relation "BadgeType" pointing at
            // this Id; when there are none, the loop does nothing.
            var fields = await Repository.QueryFor<BadgeTypeField>().Where(x => x.ObjectLinks.Any(l => l.Relation == "BadgeType" && l.LinkedObjectId == this.Id)).ToListAsync();
            foreach(var field in fields)
            {
                // Each field's record is removed from KeepObjects first and its own links after.
                // Fields are handled one at a time, so an exception partway leaves the later
                // fields in place.
                await Repository.KeepObjects.DeleteOneAsync(Builders<KeepObject>.Filter.Eq(x => x.Id, field.Id));
                await repository.RemoveAllLinkedObjectAsync(field.Id);
            }
        }

        public Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }
    }
}
