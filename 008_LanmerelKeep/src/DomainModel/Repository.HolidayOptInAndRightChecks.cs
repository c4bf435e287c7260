using MongoDB.Bson;
using MongoDB.Driver;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Linq.Expressions;

namespace Lanmerel.Keep.DomainModel {


    public partial class Repository : Lanmerel.Keep.DomainModel.IRepository {

        /// <summary>
        /// Moves an instance's holidays into eight typed holiday groups and HolidayDay records, and
        /// rewrites schedule exceptions to match. Fails before any write if the instance has
        /// already opted in, the lock is not free within 5 seconds, or the limits are exceeded.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Tuple<Lanmerel.Keep.DomainModel.Instance, Lanmerel.Keep.DomainModel.Instance>> SetHolidayOptInAsync(MongoDB.Bson.ObjectId instanceId) {
            global::Lanmerel.Keep.DomainModel.Instance instance = await this.SingleByIdAsync<global::Lanmerel.Keep.DomainModel.Instance>(instanceId, "Update");
            if (instance.Holiday2OptIn) {
                throw new KeepException(KeepExceptionMessages.AlreadyUsingHoliday2, "Instance has already Opted-in.  Holiday 2 Opt-in operation aborted.");
            }

            // The lock is taken after the opt-in flag is read. The flag and every write below
            // depend on holding it.
            var objlock = await AquireLockForTypeAsync(instanceId, "Instance", TimeSpan.FromSeconds(5));
            if (objlock == null) {
                throw new KeepException(KeepExceptionMessages.UnableToAquireLock, "Unable to aquire lock on the instance.  Holiday 2 Opt-in operation aborted");
            }

            try {
            instance = await this.SingleByIdAsync<global::Lanmerel.Keep.DomainModel.Instance>(instanceId, "Update");
            if (instance.Holiday2OptIn) {
                throw new KeepException(KeepExceptionMessages.AlreadyUsingHoliday2, "Instance has already Opted-in.  Holiday 2 Opt-in operation aborted.");
            }

            List<Lanmerel.Keep.DomainModel.Holiday> holidays = await (await this.GetInFolderAsync<global::Lanmerel.Keep.DomainModel.Holiday>(Lanmerel.Keep.DomainModel.Repository.Collections.KeepObjects, instance.Id.ToString(), true, false, true, true, false, action: "Read", bypassPermissions: true)).SortBy(x => x.CommonName).ToListAsync();

            // There are only eight holiday types, one bit each, so more than eight holidays cannot
            // be mapped.
            if (holidays.Count > 8) {
                throw new KeepException(KeepExceptionMessages.ExceedingMaximumHolidayTypesLimit, "More than 8 holidays exist in the instance. Holiday 2 Opt-in operation aborted");
            }

            if (holidays.SelectMany(x => x.HolidayDurations).Count() > 255) {
                throw new KeepException(KeepExceptionMessages.ExceedingMaximumHolidayDayLimit, "More than 255 holiday durations exist in the instance.  Holiday 2 Opt-in operation aborted");
            }

            // The invalid-range check runs before anything is written, so a bad duration leaves
            // the instance unchanged.
            if (holidays.SelectMany(x => x.HolidayDurations).Any(x => x.EndingOn.Date < x.StartingOn.Date)) {
                throw new KeepException(KeepExceptionMessages.ValidationError, "Found existing holiday with an invalid Holiday Duration. EndingOn < StartingOn. Holiday 2 Opt-in operation aborted");
            }

            // Holiday names fill the eight type slots in sort order, and placeholder names pad the
            // rest. With 3 holidays, slots 4 to 8 become "Unassigned Holiday Group 1" to
            // "Unassigned Holiday Group 5".
            var c = new Lanmerel.Keep.DomainModel.HolidayTypesConfiguration {
                TypeNames = (from x in holidays select x.CommonName).Concat(from x in Enumerable.Range(1, 8) select string.Format("Unassigned Holiday Group {0}", x)).Take(8).ToArray()
            };

            await SetHolidayTypesConfigurationAsync(instance.Id, c);

            DateTime now = DateTime.Now;
            DateTime thisNewYears = new DateTime(now.Year, 1, 1);
            var holidayDays = new List<Lanmerel.Keep.DomainModel.HolidayDay>();
            int holidayIndex = 0;
            foreach (var holiday in holidays) {
                // Only durations starting on or after 1 January of the current local year are
                // moved. Earlier ones are dropped and get no HolidayDay.
                foreach (var duration in holiday.HolidayDurations.Where(x => x.StartingOn.Date >= thisNewYears)) {
                    // Durations match an existing day on start date and whole-day length, so the
                    // same day listed under two holidays becomes one HolidayDay with two type
                    // bits.
                    var holidayDay = holidayDays.SingleOrDefault(x => x.DayOfHoliday == duration.StartingOn.Date && x.ForDays == duration.EndingOn.Subtract(duration.StartingOn).TotalDays);
                    if (holidayDay == null) {
                        // ForDays counts whole calendar days between the dates, so a duration that
                        // starts and ends on the same date gives 0.
                        holidayDay = new HolidayDay { CommonName = duration.CommonName, DayOfHoliday = duration.StartingOn.Date, ForDays = duration.EndingOn.Date.Subtract(duration.StartingOn.Date).Days };
                        holidayDays.Add(holidayDay);
                    }

                    // Each holiday sets its own bit by sort position: the first holiday sets 1,
                    // the second 2, the eighth 128. Days that share a start date and length
                    // collect the bits of every holiday that lists them.
                    holidayDay.HolidayExceptionType |= (HolidayExceptionTypes)Math.Pow(2, holidayIndex);
                }

                holidayIndex++;
            }
            await this.AddManyAsync<HolidayDay>(holidayDays.ToArray(), instanceId);

            var schedules = await (await this.GetInFolderAsync<Schedule>(Repository.Collections.KeepObjects, instance.Id.ToString(), true, false, true, true, false, action: "Read", bypassPermissions: true)).SortBy(x => x.CommonName).ToListAsync();
            foreach (var schedule in schedules) {
                foreach (var duration in schedule.ScheduleDurations) {
                    // A duration with no holiday applies on every holiday type, so all eight bits
                    // are set.
                    if (!duration.Holiday.HasValue) {
                        duration.HolidayExceptions = HolidayExceptionTypes.Type1 |
                                                      HolidayExceptionTypes.Type2 |
                                                      HolidayExceptionTypes.Type3 |
                                                      HolidayExceptionTypes.Type4 |
                                                      HolidayExceptionTypes.Type5 |
                                                      HolidayExceptionTypes.Type6 |
                                                      HolidayExceptionTypes.Type7 |
                                                      HolidayExceptionTypes.Type8;
                    }
                    else {
                        // The index comes from the same CommonName-sorted list used to name the
                        // types and set the day bits, so holiday N here means type N + 1.
                        int index = holidays.FindIndex(x => x.Id == duration.Holiday.Value);
                        if (index >= 0) {
                            // A duration tied to a known holiday gets every type except that
                            // holiday's own bit. For the third holiday (index 2) that is 255 - 4 =
                            // 251.
                            duration.HolidayExceptions = (HolidayExceptionTypes)(255 - Math.Pow(2, index));
                        }
                        else {
                            // A holiday id that is no longer in the list is treated like no
                            // holiday at all.
                            duration.HolidayExceptions = HolidayExceptionTypes.Type1 |
                                                         HolidayExceptionTypes.Type2 |
                                                         HolidayExceptionTypes.Type3 |
                                                         HolidayExceptionTypes.Type4 |
                                                         HolidayExceptionTypes.Type5 |
                                                         HolidayExceptionTypes.Type6 |
                                                         HolidayExceptionTypes.Type7 |
                                                         HolidayExceptionTypes.Type8;
                        }
                    }
                }

                var filter = Builders<Schedule>.Filter.Eq(x => x.Id, schedule.Id);
                var update = Builders<Schedule>.Update.Set(x => x.ScheduleDurations, schedule.ScheduleDurations);
                // Only ScheduleDurations is written back, so other schedule fields that change
                // meanwhile are kept.
                await KeepObjects.OfType<Schedule>().UpdateOneAsync(filter, update);
            }

            var instanceFilter = Builders<Lanmerel.Keep.DomainModel.Instance>.Filter.Eq(x => x.Id, instance.Id);
            // The opt-in flag is set last, after the types, days and schedules are written.
            var instanceUpdate = Builders<Lanmerel.Keep.DomainModel.Instance>.Update.Set(x => x.Holiday2OptIn, true);
            await global::Lanmerel.Keep.DomainModel.Repository.KeepObjects.OfType<global::Lanmerel.Keep.DomainModel.Instance>().UpdateOneAsync(instanceFilter, instanceUpdate);
            var updated = await global::Lanmerel.Keep.DomainModel.Repository.KeepObjects.OfType<global::Lanmerel.Keep.DomainModel.Instance>().Find(instanceFilter).SingleAsync();

            // Returns the instance as it was read before opting in, together with the reloaded
            // copy that has the flag set.
            return System.Tuple.Create(instance, updated);
            }
            finally {
                // The lock is released on every path once it is taken.
                await ReleaseLockAsync(objlock);
            }
        }



        /// <summary>
        /// Resolves a repository from a MAC address read by a service container. Every outcome
        /// writes a ServiceContainerLog, and null is returned when nothing matches.
        /// </summary>
#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public static async Task<IRepository> GetRepositoryForServiceContainerAsync(string macAddress) {
            global::Lanmerel.Keep.DomainModel.ServiceContainerLog serviceContainerLog = null;
            // SingleOrDefault throws if two undeleted folders share this MAC address.
            global::Lanmerel.Keep.DomainModel.Folder service = await Repository.KeepObjects.OfType<Lanmerel.Keep.DomainModel.Folder>().Find(x => x.MacAddress == macAddress && x.Deleted == false).SingleOrDefaultAsync();
            global::Lanmerel.Keep.DomainModel.ServiceContainerLog log = new global::Lanmerel.Keep.DomainModel.ServiceContainerLog {
                MacRead = macAddress,
                ActualMacAddress = service == null ? null : service.MacAddress
            };
            if (service == null) {
                serviceContainerLog = log;
                serviceContainerLog.Messages.Add("No services or driver found");
                await Lanmerel.Keep.DomainModel.Repository.KeepObjects.OfType<Lanmerel.Keep.DomainModel.ServiceContainerLog>().InsertOneAsync(log);

                return null;
            }

            // Only the first folder in scope is used, because the loop returns on its first pass.
            foreach (Folder folder in service.InScope) {
                log.Messages.Add("Processing via Instance " + folder.CommonName);
                Instance instance = folder as Instance;
                if (instance == null) {
                    // A folder that is not itself an Instance must have exactly one Instance in
                    // its own scope, or Single throws.
                    instance = folder.InScope.OfType<Instance>().Single();
                }

                serviceContainerLog = log;
                serviceContainerLog.Messages.Add("Mac Address and repository ready");
                await Lanmerel.Keep.DomainModel.Repository.KeepObjects.OfType<Lanmerel.Keep.DomainModel.ServiceContainerLog>().InsertOneAsync(log);
                return new Lanmerel.Keep.DomainModel.Repository(instance.Id.ToString(), service.Id.ToString());
            }

            // Reached only when the service has no folders in scope.
            serviceContainerLog = log;
            serviceContainerLog.Messages.Add("No services managing Instance!");
            await Lanmerel.Keep.DomainModel.Repository.KeepObjects.OfType<Lanmerel.Keep.DomainModel.ServiceContainerLog>().InsertOneAsync(log);
            return null;
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<IEnumerable<ServiceContainerModule>> GetSeviceContainerModulesAsync(string folderId, string productName) {
            var assets = await KeepObjects.OfType<Asset>().Find(Builders<Asset>.Filter.AnyEq(x => x.Path, folderId) & Builders<Asset>.Filter.Eq(x => x.SystemName, productName)).ToListAsync();
            var modules = assets.Select(x => ServiceContainerModule.From(productName, x));

            // Distinct removes duplicate modules only if ServiceContainerModule defines equality.
            // Otherwise it compares references.
            return await Task.FromResult(modules.Distinct());
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateBoschAreaStatusAsync(string folderId, string id, AreaStatus status) {
            var filter = Builders<Asset>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Asset>.Filter.AnyEq(x => x.Path, folderId);
            // Single throws if the asset is not found under this folder path.
            var asset = await KeepObjects.OfType<Asset>().Find(filter).SingleAsync();

            var components = asset.Components.ToList();
            // MappedType 1 holds the live status entries. The old ones are removed before the new
            // counts are added.
            components.RemoveAll(c => c.MappedType == 1);

            // Only non-zero counts are recorded, so a clear area keeps no MappedType 1 component.
            if (status.BypassCount > 0)
                components.Add(new Component { ActionName = "Bypass Count", MappedType = 1, NumericValue = status.BypassCount });

            if (status.FaultCount > 0)
                components.Add(new Component { ActionName = "Fault Count", MappedType = 1, NumericValue = status.FaultCount });

            if (status.AlarmCount > 0)
                components.Add(new Component { ActionName = "Alarm Count", MappedType = 1, NumericValue = status.AlarmCount });

            // update component array
            var update = Builders<Asset>.Update.Set(x => x.Components, components.ToArray());

            // update
            await KeepObjects.OfType<Asset>().UpdateOneAsync(filter, update);

            return await Task.FromResult(true);
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateBoschDoorStatusAsync(string folderId, string id, BoschDoorStatus status) {
            var filter = Builders<Asset>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Asset>.Filter.AnyEq(x => x.Path, folderId);
            var asset = await KeepObjects.OfType<Asset>().Find(filter).SingleAsync();

            var components = asset.Components.ToList();

            // remove the current open/close hold open status before recording new status.
            components.RemoveAll(c => c.MappedType == 1);

            // the status are being used for the same object so need to clean up the old one
            var hold = components.Where(c => c.MappedType == 1).SingleOrDefault();
            if (hold != null)
                components.Remove(hold);

            if (status.Forced)
                components.Add(new Component { ActionName = "Forced & Alarm", MappedType = 1, BooleanValue = true });

            if (status.OpenTooLong)
                components.Add(new Component { ActionName = "OpenTooLong & Alarm", MappedType = 1, BooleanValue = true });

            // MappedType 6 is the device status. Its name gains " & Alarm" at most once, and the
            // suffix is never removed here.
            var devicestatus = components.Where(c => c.MappedType == 6).SingleOrDefault();
            if (devicestatus != null)
                if (
                    (status.Forced == true || status.OpenTooLong == true) &&
                    !(devicestatus.ActionName.EndsWith(" & Alarm"))
                )
                    devicestatus.ActionName += " & Alarm";

            // update component array
            var update = Builders<Asset>.Update.Set(x => x.Components, components.ToArray());

            // update
            await KeepObjects.OfType<Asset>().UpdateOneAsync(filter, update);

            return await Task.FromResult(true);
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateBoschOutputStatusAsync(string folderId, string id, BoschOutputStatus status) {
            var filter = Builders<Asset>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Asset>.Filter.AnyEq(x => x.Path, folderId);
            var asset = await KeepObjects.OfType<Asset>().Find(filter).SingleAsync();

            var components = asset.Components.ToList();

            // remove the current status before recording new status.
            var oc = components.Where(c => c.MappedType == 1).SingleOrDefault();
            if (oc != null)
                components.Remove(oc);

            // the status are being used for the same object so need to clean up the old one
            var on = components.Where(c => c.MappedType == 105).SingleOrDefault();
            if (on != null)
                components.Remove(on);

            if (status.Active) {
                components.Add(new Component { ActionName = "On", MappedType = 1, BooleanValue = true });
                on = new Component { ActionName = "On", MappedType = 105, NumericValue = 1 };
            } else {
                components.Add(new Component { ActionName = "Off", MappedType = 1, BooleanValue = false });
                on = new Component { ActionName = "Off", MappedType = 105, NumericValue = 0 };
            }

            // insert the new state
            components.Add(on);

            // update component array
            var update = Builders<Asset>.Update.Set(x => x.Components, components.ToArray());

            // update
            await KeepObjects.OfType<Asset>().UpdateOneAsync(filter, update);

            return await Task.FromResult(true);
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateBoschPanelStatusAsync(string folderId, string id, PanelStatus status) {
            var filter = Builders<Asset>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Asset>.Filter.AnyEq(x => x.Path, folderId);
            var asset = await KeepObjects.OfType<Asset>().Find(filter).SingleAsync();

            var components = asset.Components.ToList();

            // remove the current status before recording new status.
            var os = components.Where(c => c.MappedType == 6).SingleOrDefault();
            if (os != null)
                components.Remove(os);

            if (status.Active)
                os = new Component { ActionName = "Off Normal", MappedType = 6 };
            else
                os = new Component { ActionName = "Normal", MappedType = 6 };

            components.Add(os);

            // update component array
            var update = Builders<Asset>.Update.Set(x => x.Components, components.ToArray());

            // update
            await KeepObjects.OfType<Asset>().UpdateOneAsync(filter, update);

            return await Task.FromResult(true);
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateBoschPointStatusAsync(string folderId, string id, PointStatus status) {
            var filter = Builders<Asset>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Asset>.Filter.AnyEq(x => x.Path, folderId);
            var asset = await KeepObjects.OfType<Asset>().Find(filter).SingleAsync();

            var components = asset.Components.ToList();

            // remove the current status before recording new status.
            components.RemoveAll(c => c.MappedType == 1);

            // the status are being used for the same object so need to clean up the old one
            var pt = components.SingleOrDefault(c => c.MappedType == 109);
            if (pt != null) {
                components.Remove(pt);
            }

            if (status.Active) {
                components.Add(new Component { ActionName = "Active", MappedType = 1, BooleanValue = true });
                // When the asset has a physical type, a second MappedType 1 entry named after it
                // is added next to "Active".
                if (string.IsNullOrEmpty(asset.PointPhysicalType)) {
                    pt = new Component { ActionName = "Active", MappedType = 109, NumericValue = 1, StringValue = string.Empty };
                }
                else {
                    components.Add(new Component { ActionName = asset.PointPhysicalType, MappedType = 1, BooleanValue = true });
                    pt = new Component { ActionName = "Active", MappedType = 109, NumericValue = 1, StringValue = "PointPhysicalType" };
                }
            }
            else {
                // An inactive point takes its component name from the reported PointState.
                components.Add(new Component { ActionName = status.PointState, MappedType = 1, BooleanValue = false });
                pt = new Component { ActionName = status.PointState, MappedType = 109, NumericValue = 0, StringValue = string.Empty };
            }

            // insert the new state
            components.Add(pt);

            // update component array
            var update = Builders<Asset>.Update.Set(x => x.Components, components.ToArray());

            // update
            await KeepObjects.OfType<Asset>().UpdateOneAsync(filter, update);

            return await Task.FromResult(true);
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateBoschPanelLastPing(string folderId, string id) {
            // The status trigger factory is keyed by the current instance id, not the panel id.
            var daqId = CurrentInstance.Id;

            // get the panel asset
            var filter = Builders<Asset>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Asset>.Filter.AnyEq(x => x.Path, folderId);
            var panelAsset = await KeepObjects.OfType<Asset>().Find(filter).SingleAsync();

            // need to get the time stamp of the daq
            var factory = new StatusTriggerFactory(daqId.ToString());

            var asset = new PanelStatusTrigger(factory) { Value = panelAsset };

            var args = new StatusTriggerArgs() {
                BolosuScript = "cEvent.CancelPanelLastPing",
                EventDate = DateTime.UtcNow
            };

            // The ping is recorded by running the trigger script synchronously, and the panel
            // asset is not written here.
            asset.Execute(args);

            return await Task.FromResult(true);
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateBoschServiceLastPing(string folderId, string id) {
            // get the service daq
            var filter = Builders<Daq>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Daq>.Filter.AnyEq(x => x.Path, folderId);
            var daq = await KeepObjects.OfType<Daq>().Find(filter).SingleAsync();

            // need to get the time stamp of the daq
            var factory = new StatusTriggerFactory(id);

            var asset = new ServiceContainerStatusTrigger(factory) { Value = daq };

            var args = new StatusTriggerArgs() {
                BolosuScript = "cEvent.CancelServiceLastPing",
                EventDate = DateTime.UtcNow
            };

            asset.Execute(args);

            return await Task.FromResult(true);
        }
#endif


#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateLdapAgentPingAsync(string folderId, string id) {
            var daqId = CurrentInstance.Id;

            // get the agent asset
            var filter = Builders<Asset>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Asset>.Filter.AnyEq(x => x.Path, folderId);
            var ldapAgent = await KeepObjects.OfType<Asset>().Find(filter).SingleAsync();

            // need to get the time stamp of the daq
            var factory = new StatusTriggerFactory(daqId.ToString());

            var asset = new LdapAgentStatusTrigger(factory) { Value = ldapAgent };

            var args = new StatusTriggerArgs() {
                BolosuScript = "cEvent.CancelLdapAgentPing",
                EventDate = DateTime.UtcNow
            };

            asset.Execute(args);

            return await Task.FromResult(true);
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateLdapQueryLastSyncTimeAsync(string folderId, string id, DateTime dateTime) {
            // get the query
            var filter = Builders<Query>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Query>.Filter.AnyEq(x => x.Path, folderId);
            var ldapQuery = await KeepObjects.OfType<Query>().Find(filter).SingleAsync();

            var scodAds = new ScodAds();
            scodAds.TransferUnsaved();
            // Milliseconds since 1970-01-01. The DateTime Kind is not checked, so a local time is
            // counted as if it were UTC.
            var lastSyncTimeInMiliseconds = (long)(dateTime - new DateTime(1970, 1, 1)).TotalMilliseconds;

            // The search runs from the last attribute back, so the highest-index LAST_SYNC_DATE is
            // updated. No update is queued if none exists.
            for (var idx = ldapQuery.Attributes.Length - 1; idx >= 0; idx--) {
                if (ldapQuery.Attributes[idx].CommonName == "LAST_SYNC_DATE") {
                    scodAds.UpdateDefinition.Set("Attributes." + idx + ".StringValue", lastSyncTimeInMiliseconds.ToString());
                    break;
                }
            }
            scodAds.Update("{ _id: ObjectId( '" + ldapQuery.Id + "'), _t: '" + ldapQuery.Type + "' }");

            return await Task.FromResult(true);
        }
#endif

#if false // other version (Asset, Daq, Query, StatusTrigger model): Repository.Status.cs holds this member in the build
        public async Task<bool> UpdateLdapQueryLastUsnChangedAsync(string folderId, string id, int usnChanged) {
            // get the query
            var filter = Builders<Query>.Filter.Eq(x => x.Id, id.AsObjectId()) & Builders<Query>.Filter.AnyEq(x => x.Path, folderId);
            var ldapQuery = await KeepObjects.OfType<Query>().Find(filter).SingleAsync();

            var scodAds = new ScodAds();
            scodAds.TransferUnsaved();

            // The search runs from the last attribute back, so the highest-index LAST_CHANGED_USN
            // is updated.
            for (var idx = ldapQuery.Attributes.Length - 1; idx >= 0; idx--) {
                if (ldapQuery.Attributes[idx].CommonName == "LAST_CHANGED_USN") {
                    scodAds.UpdateDefinition.Set("Attributes." + idx + ".StringValue", usnChanged.ToString());
                    break;
                }
            }
            scodAds.Update("{ _id: ObjectId( '" + ldapQuery.Id + "'), _t: '" + ldapQuery.Type + "' }");

            return await Task.FromResult(true);
        }
#endif


        /// <summary>
        /// Returns an unexecuted Find over undeleted objects whose Path contains folderId (with
        /// includeParents, objects in the folders in the folder's scope), plus the optional
        /// predicate. Only includeParents and predicate change the filter.
        /// </summary>
#if false // other version (Path, Deleted): Repository.LiteralFind.cs LiteralFindAsync holds this find, Repository.Core.cs forwards GetInFolderAsync to it
        public async Task<IFindFluent<T, T>> GetInFolderAsync<T>(Collections collectionName, string folderId, bool includeChildFolders = false, bool includeParents = false, bool onlyInScope = true, bool onlyInInstance = true, bool includeRoot = false, FilterDefinition<T> predicate = null, string action = "Read", bool bypassPermissions = false) where T : Lanmerel.Keep.DomainModel.KeepObject {

            // Single throws if the folder does not exist.
            var folder = await this.SingleByIdAsync<Folder>(folderId, action);
            var foldersInScope = GetFolderIdsInScope(folder);

            FilterDefinitionBuilder<T> builder = Builders<T>.Filter;
            FilterDefinition<T> filter = builder.Empty;
            // With includeParents the path filter takes the folders in the folder's scope.
            if (includeParents) {
                filter = IsInFolder<T>(foldersInScope);
            }
            else {
                filter = builder.AnyEq(o => o.Path, folderId);
            }

            FilterDefinition<T> and = builder.Eq(o => o.Deleted, false);
            IEnumerable<FilterDefinition<T>> filters = predicate != null
                ? new[] { filter, @and, predicate }
                : new[] { filter, @and };
            and = builder.And(filters);

            return KeepObjects.OfType<T>().Find(and);
        }
#endif


        public async Task<T> OpenGetByIdAsync<T>(ObjectId id, ObjectId? folderId = null, bool throwIfMissing = true) where T : Lanmerel.Keep.DomainModel.KeepObject {
            try {
                // The filter matches the _t discriminator to T's name exactly, so objects of
                // derived types are not found through a base type.
                var result = await KeepObjects.OfType<T>().Find(FilterByTypeAndId<T>(id, folderId)).SingleOrDefaultAsync();
                if (result == null && throwIfMissing) {
                    throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find {typeof(T).Name} by id {id}");
                }

                return result;
            }
            catch (Exception e) {
                // Every failure, including the not-found case above, comes out wrapped as
                // UnexpectedGeneralException.
                throw new KeepException(KeepExceptionMessages.UnexpectedGeneralException, null, e);
            }
        }

        public async Task<T> OpenGetByPredicateAsync<T>(Expression<System.Func<T, bool>> predicate, bool throwIfMissing = true) where T : Lanmerel.Keep.DomainModel.KeepObject {

            var o = await KeepObjects.OfType<T>().Find(predicate, null).SingleOrDefaultAsync();
            if (o == null && throwIfMissing) {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find {typeof(T).Name}");
            }

            return o;
        }

#if false // other version (Right, UserRelativeObject): Repository.SecureQueriesAndRights.cs holds the GetRights in the build
        public async Task<List<OperationRight>> GetRights(Folder folder, bool includeChildren, string appKey, string action) {
            List<OperationRight> rightList = new List<OperationRight>();

            MongoDB.Driver.FilterDefinitionBuilder<Right>
                    filterBuilder = MongoDB.Driver.Builders<Right>.Filter;

            MongoDB.Driver.FilterDefinition<Right> filter = filterBuilder.Empty;

            // With children, any Right whose Path contains the folder counts. Without children,
            // the Right must sit directly in the folder.
            if (includeChildren) {
                filter = filterBuilder.AnyEq(o => o.Path, folder.Id);
            }
            else {
                filter = filterBuilder.AnyEq(o => o.Path, folder.Id) &
                    filterBuilder.Eq(o => o.InFolderId, folder.Id);
            }

            var x = await KeepObjects.OfType<Right>().Find(filter).ToListAsync();
            x.ForEach(t => {
                // Only operations that match both the action and the provider app key produce an
                // OperationRight.
                foreach (UserRelativeObject rel in t.Operations) {
                    if (rel.Relation == action && rel.Provider == appKey)
                        rightList.Add(new OperationRight() { AppliesTo = rel.AppliesTo, Id = t.Id, GrantType = rel.Type, System = rel.System, ObjectLinks = rel.ObjectLinks, Tags = rel.Tags });
                }
            });

            return rightList;
        }
#endif

        #region Adapted from original - conext free

        private FilterDefinition<T> FilterByTypeAndId<T>(ObjectId id, ObjectId? folderId) where T : Lanmerel.Keep.DomainModel.KeepObject {
            var filters = new List<MongoDB.Driver.FilterDefinition<T>>();
            filters.Add(Builders<T>.Filter.Eq(x => x.Id, id));
            filters.Add(Builders<T>.Filter.Eq("_t", typeof(T).Name));

            if (folderId.HasValue) {
                filters.Add(Builders<T>.Filter.Eq(x => x.InFolderId, folderId.Value));
            }

            return Builders<T>.Filter.And(filters);
        }
        #endregion

        #region Adapted from original - context free
#if false // other version: Repository.SecureQueriesAndRights.cs holds the SingleByIdAsync(ObjectId) in the build
        public async Task<T> SingleByIdAsync<T>(ObjectId id, string action) where T : Lanmerel.Keep.DomainModel.KeepObject {
            return await KeepObjects.OfType<T>().Find(Builders<T>.Filter.Eq(x => x.Id, id)).SingleAsync();
        }
#endif

        public async Task<T> SingleByPredicateAsync<T>(Expression<Func<T, bool>> predicate, string action) where T : Lanmerel.Keep.DomainModel.KeepObject {
            // Passes includeChildFolders, includeParents and includeRoot as true, so the predicate
            // selects the object among the instance, what is in it or below it and what is in its
            // parent folders. More than one match throws.
            var o = await (
                await GetInFolderAsync<T>(Collections.KeepObjects, CurrentInstance.Id.ToString(),
                    true, true, // includeChildFolders, includeParents
                    false, false, true, // onlyInScope, onlyInInstance, includeRoot
                    predicate,
                    action.ToString(), false))
                .SingleOrDefaultAsync();
            if (o == null) {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, $"Unable to find {typeof(T).Name}");
            }

            return o;
        }

        public async Task<IEnumerable<T>> SecureQueryFor<T>(Expression<Func<T, bool>> predicate, string action) where T : Lanmerel.Keep.DomainModel.KeepObject {
            return await KeepObjects.OfType<T>().Find(predicate, null).ToListAsync();
        }


        #endregion
        #region Tests - context free
        public async Task<T> SingleByIdAsync<T>(string id, string action = CrudOperation.Read) where T : Lanmerel.Keep.DomainModel.KeepObject {
            return await this.SingleByIdAsync<T>(id.AsObjectId(), action);
        }

        /// <param name="tags">Right object tags to validate against</param>
        public async Task<bool?> VerifyOperationRight(string folderId, bool includeChildren, string appKey, string system, string action, string appliesTo = null, string[] tags = null) {
            string[] forTags = tags ?? new string[0];
            if (string.IsNullOrEmpty(system)) {
                throw new ArgumentNullException(nameof(system), "Missing system value in VerifyOperationRight");
            }

            var folder = await OpenGetByIdAsync<Folder>(folderId.AsObjectId());
            // A wildcard system from KeepApi is checked as the KeepObject base type.
            if (system == "*" && appKey == "KeepApi")
                system = "KeepObject";

            // The system name must be exactly one KeepObject class name in this assembly.
            // Otherwise access is refused.
            var targetType = typeof(KeepObject).Assembly.GetTypes().SingleOrDefault(x => x.IsClass && x.Name == system && typeof(KeepObject).IsAssignableFrom(x));
            if (targetType == null) {
                return false;
            }

            // Includes the target type and all of its base classes, so a right granted on a base
            // type applies to its subtypes.
            var types = (from x in typeof(KeepObject).Assembly.GetTypes() where x.IsClass && x.IsAssignableFrom(targetType) select x.Name);

            var rights = (await GetRights(folder, action, appKey, includeChildren)).Where(x => x.System == "*" || types.Contains(x.System)).ToList();
            if (rights.Count == 0) {
                return false;
            }

            //check for explicit deny
            foreach (var r in rights.Where(r => r.GrantType == GrantTypes.Deny)) {
                //if restricted to AppliesTo, check the "Right" object  
                if (r.ObjectLinks.Any(l => l.Relation == "AppliesTo")) {
                    // A deny tied to specific objects is skipped when no appliesTo is given.
                    if (string.IsNullOrEmpty(appliesTo)) {
                        continue;
                    }

                    if (r.ObjectLinks.Any(l => l.Relation == "AppliesTo" && l.LinkedObjectId == appliesTo.AsObjectId())) {
                        return false;
                    }
                }

                //Check for explicit tags on the "Right" object
                if (r.Tags != null && r.Tags.Length > 0) {
                    //Any strings within the ForTags parm
                    if ((forTags ?? new string[0]).Intersect(r.Tags).Count() <= 0)
                        continue;

                    return false;
                }

                return false;
            }

            //check for explicit grant
            foreach (var r in rights.Where(r => r.GrantType == GrantTypes.Grant)) {
                //if restricted to AppliesTo, check the "Right" object  
                if (r.ObjectLinks.Any(l => l.Relation == "AppliesTo")) {
                    if (string.IsNullOrEmpty(appliesTo)) {
                        continue;
                    }

                    if (r.ObjectLinks.Any(l => l.Relation == "AppliesTo" && l.LinkedObjectId == appliesTo.AsObjectId())) {
                        return true;
                    }
                }

                //Check for explicit tags on the "Right" object
                if (r.Tags != null && r.Tags.Length > 0) {
                    int ff = (forTags ?? new string[0]).Intersect(r.Tags).Count();
                    if (ff <= 0)
                        continue;

                    return true;
                }

                return true;
            }

            return false;
        }

        public async Task<Configuration> GetOrigoConfigurationAsync(ObjectId instanceId) {
            // Called only to make the instance exist, since Single throws when it is missing.
            await this.SingleByIdAsync<Instance>(instanceId, ORIGOADMINACTION);
            return await GetConfigurationAsync(ORIGOSYSTEM, instanceId);
        }

        public async Task<Configuration> SetOrigoConfigurationAsync(ObjectId instanceId, OrigoCustomerConfiguration settings) {
            // A customer id may belong to only one instance. Saving again for the same instance is
            // allowed.
            var existing = await Configurations.Find(Builders<Configuration>.Filter.Eq("Setting.CustomerId", settings.CustomerId)).FirstOrDefaultAsync();
            if (existing != null && existing.InstanceId != instanceId)
                throw new KeepException(KeepExceptionMessages.DuplicateOrigoConfiguration, "The ORIGO customer ID is already configured in a different instance");

            var instance = await this.SingleByIdAsync<Instance>(instanceId, ORIGOADMINACTION);
            return await SetConfigurationAsync(new Configuration() { Setting = settings, InstanceId = instance.Id, System = ORIGOSYSTEM });
        }
        #endregion
    }
}
