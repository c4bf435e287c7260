/*
 * Models a downstream board attached to a controller and runs its lifecycle hooks. Before the
 * board is added, BeforeAdd reads its single "Controller" link, checks the driver's device limit
 * and gives the board the lowest SioNumber still free on that controller. After it is deleted,
 * AfterDelete removes each peripheral linked to it through a "Downstream" relation and publishes a
 * DELETE event for each one. Subclasses override GetMaxPeripheral, which caps how many peripherals
 * of a given type a board can hold.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Downstream board behind a Dorvevia controller; SioNumber is assigned on add and is excluded
    /// from updates, like Status.
    /// </summary>
    public class DorveviaDownstream : Downstream, IVerifyInstance
    {
        public int DriverNumber { get; set; }

        public int PanelAddress { get; set; }

        [NoUpdate]
        public int SioNumber { get; set; }

        public int TargetBaudRate { get; set; }

        public string Version { get; set; }

        [NoUpdate]
        public DownstreamStatus Status { get; set; }

        public virtual async Task BeforeAdd(Repository repository)
        {
            // Single throws unless there is exactly one "Controller" link, so a board cannot be
            // added without one.
            var controllerId = ObjectLinks.Single(x => x.Relation == "Controller").LinkedObjectId;
            //get the dorvevia controller
            var controller = await Repository.QueryFor<DorveviaController>().SingleOrDefaultAsync(x => x.Id == controllerId);
            if (controller == null)
            {
                throw new KeepException(KeepExceptionMessages.ObjectNotFound, "Unable to find Controller for this interface");
            }

            //get the com port definition index by driver transition index of the dorvevia controller
            var comDefinition = controller.GetCommunicationPortDefinitions().Single(x => x.DriverNumber == this.DriverNumber);

            //check how many dorveviaDownstreams are already tied to this controller's sio ports
            var currentInterfaces = await Repository.QueryFor<DorveviaDownstream>()
                                           .Where(x => x.ObjectLinks.Any(link => link.Relation == "Controller" && link.LinkedObjectId == controllerId))
                                           .Select(x => x.SioNumber)
                                           .OrderBy(x => x)
                                           .ToListAsync();

            //check how many dorveviaDownstreams are already tied to this driver of the controller
            var currentDriverInterfaces = await Repository.QueryFor<DorveviaDownstream>()
                                           .Where(x => x.ObjectLinks.Any(link => link.Relation == "Controller" && link.LinkedObjectId == controllerId) && x.DriverNumber == comDefinition.DriverNumber)
                                           .Select(x => x.SioNumber)
                                           .OrderBy(x => x)
                                           .ToListAsync();

            // Candidates run from 0 up to one less than the controller's GetMaxPeripheral for this
            // board's runtime type. Numbers used by any board on the same controller, whatever its
            // driver, are removed. For example, a limit of 4 with boards already on 0 and 2 leaves
            // 1 and 3.
            var sioNumbers = Enumerable.Range(0, controller.GetMaxPeripheral(GetType())).Where(x => !currentInterfaces.Contains(x)).ToList();


            // Both limits must hold: this driver must have fewer boards than its port definition
            // allows, and a free number must remain. A driver that allows 2 devices and already
            // has 2 fails even when numbers are free.
            if (currentDriverInterfaces.Count < comDefinition.NumberOfDownstreamDevices && sioNumbers.Any())
            {
                // Takes the lowest free number, so gaps left by deleted boards are filled first;
                // in the example above the board gets 1.
                this.SioNumber = sioNumbers.Min();
            }
            else
            {
                // The logged count covers boards on the whole controller, not just this driver.
                Log.Error("Max Downstream Exceeded adding to controller: {controllerId} CurrentInterfaceCount {currentInterfaceCount}, NumberOfDownstreamDevies {numberOfDownstreamDevices} existingSioNUmbers: {@sioNumbers}", controllerId, currentInterfaces.Count, comDefinition.NumberOfDownstreamDevices, sioNumbers);
                throw new KeepException(KeepExceptionMessages.MaxDownstreamExceeded);
            }
        }

        /// <summary>
        /// No checks are made on update.
        /// </summary>
        public virtual Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }

        public virtual async Task AfterDelete(Repository repository)
        {
            // Peripherals are found by a "Downstream" link to this board's Id, through a secured
            // query given the "Delete" permission name.
            IEnumerable<DorveviaPeripheral> peripherals = await repository.SecureQueryFor<DorveviaPeripheral>(x => x.ObjectLinks.Any(l => l.Relation == "Downstream" && l.LinkedObjectId == this.Id), "Delete");
            foreach (var peripheral in peripherals)
            {
                // The event payload uses the repository's mapped form when a mapper is set,
                // otherwise the peripheral as loaded.
                var toDelete = repository.MapTo == null ? peripheral : repository.MapTo(peripheral);
                try
                {
                    // Each peripheral is deleted by its own folder and Id, while the event below
                    // is published in this board's folder.
                    await repository.DeleteAsync<DorveviaPeripheral>(peripheral.InFolderId.ToString(), peripheral.Id.ToString());

                    await repository.PublishEventAsync(InFolderId.ToString(), "KeepApi", new Moniker { Namespace = "KeepApiEvents", Nickname = "ObjectMod" },
                        DateTime.UtcNow, clientDeviceId: null, eventData: new
                        {
                            AlertMessage = string.Empty,
                            SourceDeviceName = peripheral.CommonName,
                            EventClass = "DELETE",
                            EventContent = string.Empty,
                            PrimaryObjectId = peripheral.Id.ToString(),
                            RelatedKeepResourceTypes = new[] { peripheral.GetType().Name },
                            User = new { Name = repository.CurrentUser.CommonName, Id = repository.CurrentUser.Id.ToString(), ObjectType = "User" },
                            NewObject = toDelete,
                        }.ToBsonDocument(),
                        bypassPermissions: false, bypassPush: false,
                        objectLinks: new[] { peripheral.AsObjectLink(peripheral.GetType().Name), repository.CurrentUser.AsObjectLink("User") });
                }
                catch (KeepException ex) when(ex.Error == KeepExceptionMessages.ObjectNotFound)
                {
                    //skip - it was already deleted
                }
                catch (KeepException ex)
                {
                    // Any other error is logged and rethrown, which ends the loop and leaves later
                    // peripherals undeleted.
                    Log.Error(ex, "Unexpected Keep Exception in AfterDelete for {@peripheral}", peripheral);
                    throw;
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "Unexpected error in deleting DorveviaPeripheral {@peripheral}", peripheral);
                    throw;
                }
            }
        }
        
        public virtual string CompatibleType()
        {
            // Returns the runtime class name, such as "Mr50" for an Mr50 board rather than
            // "DorveviaDownstream".
            return GetType().Name;
        }
    }
}
