using System;
using System.Runtime;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;
using Serilog.Events;

#pragma warning disable 1591

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Repository provides strongly-typed access to the database and collections.
    /// </summary>
    public partial class Repository : IRepository
    {
        #region EventMessage
        public async Task<EventMessage> GetEventMessageAsync(string folderId, string id)
        {
            EventMessage evnt = await (await GetInFolderAsync<EventMessage>(Collections.Events, folderId, false, false, true, true, false, (Expression<Func<EventMessage, bool>>)(x => x.Id == id.AsObjectId()), "Read", false)).SingleOrDefaultAsync();
            if (evnt == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to find event");
            }
            return evnt;
        }

        /// <summary>
        /// Sets HasImage on one acknowledgement of an event. Throws ObjectNotFound if the event or
        /// the key is missing, and PermissionsError without the update right.
        /// </summary>
        public async Task UpdateEventAsync(ObjectId eventId, ObjectId ackId, bool value)
        {
            EventMessage evnt = await Events.Find(x => x.Id == eventId).SingleOrDefaultAsync();

            if (evnt == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, string.Format("Unable to find event by ID {0}", eventId));
            }

            bool? verified = await VerifyOperationRight(evnt.InFolderId.ToString(), false,
                                                        "KeepApi", "EventMessage", "Update");
            // A null result from the rights check counts as denied, the same as false.
            if (verified ?? false)
            {
                AlarmAcknowlegement ackRecord = evnt.AlarmAcknowledgements.SingleOrDefault(x => x.Key == ackId);
                if (ackRecord == null)
                {
                    throw new KeepException(KeepExceptionMessages.ObjectNotFound,
                                            string.Format("Unable to find acknowledgement by key {0}", ackId));
                }
                // This changes the copy loaded above, and only the matching element is then set on the server.
                // Acknowledgements added by others between the read and the write are kept.
                ackRecord.HasImage = value;
                await Events.UpdateOneAsync(Builders<EventMessage>.Filter.And(
                                                Builders<EventMessage>.Filter.Eq(x => x.Id, eventId),
                                                Builders<EventMessage>.Filter.ElemMatch(x => x.AlarmAcknowledgements, a => a.Key == ackId)),
                                            Builders<EventMessage>.Update.Set(x => x.AlarmAcknowledgements.FirstMatchingElement().HasImage, value));
            }
            else
            {
                throw new KeepException(KeepExceptionMessages.PermissionsError,
                                        string.Format("Missing Update Operation Right for Events in Instance {0}"
                                        , evnt.InFolderId));
            }
        }

        /// <summary>
        /// Adds a new acknowledgement to an event and returns the key it is given. Finds the event
        /// first, so both a missing event and a missing right raise a KeepException before anything
        /// is written.
        /// </summary>
        public async Task<ObjectId> AddAlarmAcknowledgementAsync(string eventId, AlarmAcknowlegement acknowledgement)
        {
            var evnt = await Events.Find(x => x.Id == eventId.AsObjectId()).SingleOrDefaultAsync();
            if (evnt == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, string.Format("Unable to find event by ID {0}", eventId));
            }

            var verified = await VerifyOperationRight(evnt.InFolderId.ToString(), false,
                                                      "KeepApi", "EventMessage", "Update");
            if (verified ?? false)
            {
                var filter = Builders<EventMessage>.Filter.Eq(x => x.Id, eventId.AsObjectId());
                // The key is always generated here, so any key the caller set is overwritten, and
                // this value is the one returned.
                acknowledgement.Key = ObjectId.GenerateNewId();
                // Push appends to the array on the server, so acknowledgements written by others
                // since the read above are kept.
                var update = Builders<EventMessage>.Update.Push(x => x.AlarmAcknowledgements, acknowledgement);
                var result = await Events.UpdateOneAsync(filter, update);
                // If the event is deleted between the read and this update, nothing matches and
                // ModifiedCount is 0, which is reported as ObjectNotFound.
                if (result.ModifiedCount == 0)
                {
                    Log.Error("Failed to add alarm acknowledment. UpdaetOneAsync returned {@result}", result);
                    throw new KeepException(KeepExceptionMessages.ObjectNotFound, "UpdateOne returned 0 Modified Count");
                }
                return acknowledgement.Key;
            }
            else
            {
                throw new KeepException(KeepExceptionMessages.PermissionsError,
                                        string.Format("Missing Update Operation Right for Events in Instance {0}"
                                        , evnt.InFolderId));
            }
        }
        #endregion

        #region AppType
        public async Task<IEnumerable<App>> GetAppsForFolderAsync(string folderId)
        {
            var inInstance = await QueryFor<Folder>().SingleOrDefaultAsync(x => x.Id == folderId.AsObjectId());
            if (inInstance == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, string.Format("GetAppsForFolderAsync unable to find folder {0}", folderId));
            }
            // Matches apps in the folder itself or in any of its parent folders. The cast to
            // ObjectId? lets the list be compared with the nullable InFolderId.
            return await QueryFor<App>().Where(x => x.InFolderId == inInstance.Id ||
                                                    inInstance.ParentFolderIds.Cast<ObjectId?>().Contains(x.InFolderId)
                                 ).ToListAsync();

        }

        #endregion

        #region EventType

        /// <summary>
        /// Both ids must be non-blank, or ObjectNotFound is thrown before any query runs.
        /// </summary>
#if false // other version (App.EventTypes), nothing calls it
        public async Task<IEnumerable<EventType>> GetEventTypesForInstanceAppAsync(string folderId, string appId)
        {
            if (string.IsNullOrWhiteSpace(folderId))
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "GetEventTypesForInstanceAppAsync unable to file instance.");
            }

            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "GetEventTypesForInstanceAppAsync unable to find app.");
            }

            var inInstance = await QueryFor<Folder>().SingleOrDefaultAsync(x => x.Id == folderId.AsObjectId());
            if (inInstance == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, string.Format("GetEventTypesForInstanceAppAsync unable to find folder {0}"
                                                                            ,folderId));
            }

            App app = null;
            // The app has to be visible from this folder or its parents. An app id from an
            // unrelated folder is reported as not found.
            IEnumerable<App> apps = await GetAppsForFolderAsync(folderId);
            // SingleOrDefault throws if the same app id appears more than once in the list.
            app = apps.SingleOrDefault(x => x.Id == appId.AsObjectId());
            if (app == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, string.Format("GetEventTypesForInstanceAppAsync unable to find app"));
            }
            // Returns only the event types whose ids the app lists. If the list is empty, the
            // result is empty.
            return await QueryFor<EventType>().Where(x => app.EventTypes.Contains(x.Id)).ToListAsync();
        }
#endif

        #endregion
    }
}
