/*
 * Handles folder and licence operations over the repository's MongoDB collections. Folder counting
 * and deletion match the folder document and every object whose ParentFolderIds holds the folder's
 * Id, which covers its whole subtree. Licence lookups go from a folder to its InstanceScopeId
 * instance, then to each licence linked to that instance by an AppliesToInstance relation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        public async Task<long> CountDocumentsSecurelyInFolderAsync(string folderId, string collectionName)
        {
            var collection = Database.GetCollection<KeepObject>(collectionName);
            // The folder must come back from the secure query with Read privilege. SingleOrDefault
            // throws on more than one match, and no match reaches the not-found exception below.
            var folder = (await SecureQueryFor<Folder>(x => x.Id == folderId.AsObjectId(), "Read")).SingleOrDefault();

            if (folder == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find folder by Id {folderId} with Read Privilege");
            }

            var inSubFolderFilter = Builders<KeepObject>.Filter.AnyEq(x => x.ParentFolderIds, folder.Id);
            var inFolderFilter = Builders<KeepObject>.Filter.Eq(x => x.Id, folder.Id);

            // Counts in the caller's collectionName, so the folder itself is counted only if it is
            // stored in that collection.
            return await collection.CountDocumentsAsync(Builders<KeepObject>.Filter.Or(inFolderFilter, inSubFolderFilter));
        }

        public async Task DeleteFolderAndMembersAsync(string folderId)
        {
            Folder instance = await SingleByIdAsync<Folder>(folderId, "Delete");
            // A folder with no InFolderId is treated as a root and refused.
            if (instance.InFolderId == null)
            {
                throw new KeepException(KeepExceptionMessages.CannotObliterateRootInstance);
            }
            await KeepObjects.DeleteManyAsync(x =>
                x.ParentFolderIds.Contains(instance.Id) || x.Id == instance.Id);
            // Events are matched on InFolderId rather than Id, which removes events placed
            // directly in the folder.
            await Events.DeleteManyAsync(x =>
                x.ParentFolderIds.Contains(instance.Id) || x.InFolderId == (ObjectId?)instance.Id);
        }

        public async Task<Tuple<Instance, System.Collections.Generic.IEnumerable<License>>> GetLicensesForInstance(
            string folderId)
        {
            // If no folder matches, folder is null and the next line throws a
            // NullReferenceException.
            var folder = await QueryFor<Folder>().SingleOrDefaultAsync(x => x.Id == folderId.AsObjectId());
            Serilog.Log.Verbose("found folder {folder}", folder.CommonName);
            // SingleAsync requires exactly one Instance with the folder's InstanceScopeId.
            var instance = await QueryFor<Instance>().SingleAsync(x => x.Id == folder.InstanceScopeId);
            var licenses =
                await
                    QueryFor<License>()
                        .Where(
                            x =>
                                x.ObjectLinks.Any(
                                    l => l.LinkedObjectId == instance.Id && l.Relation == "AppliesToInstance"))
                        .ToListAsync();
            return Tuple.Create(instance, licenses.AsEnumerable());
        }

        public async Task<string> GetInstanceTypeAsString(string instanceId)
        {
            var tuple = await GetLicensesForInstance(instanceId);
            Serilog.Log.Verbose("License count {count}", tuple.Item2.Count());
            // Only the newest licence by ObjectId creation time is read; with no licences the
            // instance type is empty.
            var newest = tuple.Item2.OrderByDescending(x => x.Id.CreationTime).FirstOrDefault();
            if (newest == null)
                return string.Empty;
            // A certificate with no root or no LicenseAttributes element short-circuits the ?.
            // chain and returns null. Otherwise, Single requires exactly one Attribute named
            // InstanceType.
            var xml = System.Xml.Linq.XDocument.Parse(newest.Certificate)
                .Root
                ?.Element("LicenseAttributes")
                ?.Elements("Attribute")
                .Single(x => x.Attribute("name")?.Value == "InstanceType")
                .Value;
            return xml;
        }

        public async Task<bool> LicenseFeatureIsTrueAsync(string feature, string instanceId, Func<long, bool> test)
        {
            var tuple = await GetLicensesForInstance(instanceId);
            Serilog.Log.Verbose("license count {count}", tuple.Item2.Count());
            var features = tuple.Item2.Select(x => System.Xml.Linq.XDocument.Parse(x.Certificate).DeserializeFromXml<LicenseData>())
                .Where(x => x.Features.Any(y => y.Feature == feature))
                .Select(x => x.Features.Single(y => y.Feature == feature));
            // With feature values 5 and 20 and test v => v > 10, the result is true. Because
            // features is lazy, the certificates are parsed again for the log string.
            var result = features.Any(x => test(x.Value));
            var fstring = string.Join(",", features.Select(y => y.Value.ToString()));
            Serilog.Log.Verbose("Value: {value} in ({features})", result, fstring);
            return result;
        }
    }
}
