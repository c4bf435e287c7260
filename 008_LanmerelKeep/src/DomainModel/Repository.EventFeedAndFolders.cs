using Lanmerel.Keep.DomainModel;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Repo for finding model objects
    /// </summary>
    public partial class Repository : IRepository
    {
        /// <summary>
        /// Gets the events newer than the given event, ordered by id.
        /// </summary>
        /// <param name="lastSeen">The last seen.</param>
        /// <param name="token">The token.</param>
        /// <returns>IEnumerable&lt;EventMessage&gt;.</returns>
        public async Task<IEnumerable<EventMessage>> GetEventsSince(ObjectId lastSeen, System.Threading.CancellationToken token)
        {
            try
            {
                // The results are sorted in memory after the whole matching set is loaded, so a
                // large backlog since lastSeen is held in full at once.
                return (await Events.Find(x => x.Id > lastSeen).ToListAsync(token)).OrderBy(x => x.Id);
            }
            catch (OperationCanceledException)
            {
                // A cancelled read returns an empty sequence instead of throwing, so callers see
                // it the same as having no new events.
                return Enumerable.Empty<EventMessage>();
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected error in GetEventsSince");
                return Enumerable.Empty<EventMessage>();
            }
        }

        /// <summary>
        /// Return the ID of the most recent event, or <see cref="ObjectId.Empty"/> if
        /// there are no events.
        /// This is primarily intended for initializing a collector object.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>Task&lt;ObjectId&gt;.</returns>
        public async Task<ObjectId> GetMostRecentEventId(System.Threading.CancellationToken token)
        {
            try
            {
                // A reverse $natural sort returns documents newest-inserted first, so Limit(1)
                // picks the latest event without relying on an index on Id.
                return await Events.Find(x => true)
                    .Sort(new BsonDocument { { "$natural", -1 } })
                    .Project(x => x.Id)
                    .Limit(1)
                    .SingleOrDefaultAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Error(e, "Unexpected error in GetMostRecentEventId");
            }

            // No ObjectId compares greater than all ones, so passing this value to GetEventsSince
            // returns no events.
            return new ObjectId("ffffffffffffffffffffffff");
        }

        /// <summary>
        /// Gets the root folder.
        /// </summary>
        /// <returns>Task&lt;Folder&gt;.</returns>
        public async Task<Folder> GetRootFolder()
        {
            try
            {
                // The single-result lookup requires exactly one folder without a parent. More than
                // one match raises InvalidOperationException, which is reported as possible
                // corruption.
                return await SingleByPredicateAsync<Folder>(x => x.InFolderId == null, "Read");
            }
            catch (System.InvalidOperationException e)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Possible data corruption, more than one root folder", e);
            }
        }

        /// <summary>
        /// Gets the next free pin code.
        /// </summary>
        /// <param name="folderId">The folder identifier.</param>
        /// <param name="lowValue">The low value.</param>
        /// <param name="highValue">The high value.</param>
        /// <returns>Task&lt;System.Int64&gt;.</returns>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="Lanmerel.Keep.DomainModel.KeepException"></exception>
        public async Task<long> GetNextFreePinCode(string folderId, long lowValue, long highValue)
        {
            // Equal bounds are rejected as well, so the range always holds at least one candidate.
            if (lowValue >= highValue)
            {
                throw new ArgumentException($"highValue ({highValue}) must be greater than lowValue ({lowValue})");
            }

            var random = new freakcode.Cryptography.CryptoRandom();

            try
            {
                // SingleAsync throws InvalidOperationException when no folder or several folders
                // match. The catch below reports that as not found. The catch covers every other
                // InvalidOperationException raised in this block too.
                var folder = await QueryFor<Folder>().SingleAsync(x => x.Id == folderId.AsObjectId());
                var instanceScopeId = folder.InstanceScopeId;

                var pattern = new System.Text.RegularExpressions.Regex("^[0-9]{1,}$");

                // Only PIN codes of people under the folder's instance scope count as taken.
                // Non-numeric codes are dropped by the regex before long.Parse, so they never
                // block a value.
                var takenPinCodes = (await QueryFor<Person>().Where(x => x.ParentFolderIds.Contains(instanceScopeId))
                    .SelectMany(x => x.CardAssignments).Where(x => x.PinCode != null).Select(x => x.PinCode).ToListAsync()).Where(x => pattern.IsMatch(x)).Select(long.Parse).ToList();
                // The second argument is a count, not an end. For example, low 1000 and high 1010
                // give a count of 10 starting at 1000.
                var availablePinCodes =
                    EnumerableHelpers.Range(lowValue, (highValue - lowValue))
                        .Except(takenPinCodes)
                        .ToArray();

                if (availablePinCodes.Length == 0)
                {
                    throw new KeepException(KeepExceptionMessages.CardIsAlreadyAssigned, $"Unable to find a PinCode between {lowValue} and {highValue}");
                }

                // The choice is random rather than the lowest free value, so issued PINs do not
                // follow a guessable sequence.
                var index = random.Next(0, availablePinCodes.Length);

                return availablePinCodes[index];
            }
            catch (InvalidOperationException)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find folder with key {folderId}");
            }
        }

        /// <summary>
        /// Gets the direct children folders.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>Task&lt;Folder[]&gt;.</returns>
        public async Task<Folder[]> GetDirectChildrenFolders(ObjectId id)
        {
            try
            {
                // The folder must exist and be readable before its children are queried. The
                // returned folder itself is discarded.
                await SingleByIdAsync<Folder>(id, "Read");

                return (await SecureQueryFor<Folder>(x => x.InFolderId == id, "Read")).ToArray();
            }
            catch (InvalidOperationException e)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Possible data corruption, more than one root folder", e);
            }
        }

        /// <summary>
        /// Sets the current instance that does not enforce a FilterDefinition on the user, so
        /// it can be done even if the user won't be able to now read instances. Since it can
        /// expand the user's access, it shouldn't be called unless a new instance is being
        /// created for the user, or an existing instance is being opened.
        /// 
        ///This is because a user should not be able to see Instances that are not under folders
        ///they have read access on.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public async Task SetCurrentInstance(string id)
        {
            // This path applies no read filter to the user, so it can widen what the user can
            // access.
            await SetCurrentInstanceByPredicate(x => x.Id == id.AsObjectId());
        }

        /// <summary>
        /// Gets the instance the target object belongs to.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>Task&lt;Instance&gt;.</returns>
        public async Task<Instance> GetTargetInstance(KeepObject target)
        {
            // Returns null when no instance matches the target's ResourceInstanceId.
            return await QueryFor<Instance>().SingleOrDefaultAsync(x => x.Id == target.ResourceInstanceId);
        }
    }
}
