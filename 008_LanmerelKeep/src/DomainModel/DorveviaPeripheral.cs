using Lanmerel.Keep.WebApi.Helpers;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// A Dorvevia Peripheral e.g. an Reader, Output, Input
    /// </summary>
    public class DorveviaPeripheral : Peripheral, IVerifyInstance
    {
        /// <summary>
        /// The index of the SIO on the Dorvevia Downstream
        /// </summary>
        [NoUpdate]
        public int ControllerIndex { get; set; }

        /// <summary>
        /// The SIO number of the SIO on the Mecury controller
        /// </summary>
        [NoUpdate]
        public int SioNumber { get; set; }

        /// <summary>
        /// The index of the io connector on the SIO
        /// 
        /// e.g. for an Input this is Position: A-H
        /// for a Reader it is J1 or J4
        /// for an output this is K1-K8
        /// </summary>
        public int SioIndex { get; set; }

        /// <summary>
        /// The status of the this Dorvevia peripheral
        /// </summary>
        [NoUpdate]
        public PeripheralStatus Status { get; set; }

        /// <summary>
        /// Whether the Bacnet object of this peripheral is read only
        /// </summary>
        public bool? BacnetReadOnly { get; set; }

        /// <summary>
        /// Returns the name of the Bacnet Object the Peripheral data is stored in
        /// </summary>
        /// <returns></returns>
        public virtual System.Type GetPeripheralType()
        {
            return null;
        }

        /// <summary>
        /// Returns the Root Bacnet Object the Peripheral data is stored in
        /// </summary>
        /// <returns></returns>
        public virtual System.Type GetBasePeripherialType()
        {
            return this.GetPeripheralType();
        }

        /// <summary>
        /// Makes sure you can add
        /// based on the maximum number of peripheral of that type can exist on a downstream
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        public virtual async Task BeforeAdd(Repository repository)
        {
            // Single throws unless exactly one "Downstream" link exists, so a peripheral with no
            // downstream link or with two of them cannot be added.
            var downstreamId = this.ObjectLinks.Single(x => x.Relation == "Downstream").LinkedObjectId;
            var downstream = await Repository.QueryFor<Downstream>().SingleAsync(x => x.Id == downstreamId);
            var controllerId = downstream.ControllerId;
            var controller = await Repository.QueryFor<Controller>().SingleAsync(x => x.Id == controllerId);
            var downstreamMax = downstream.GetMaxPeripheral(this.GetPeripheralType());
            var controllerMax = controller.GetMaxPeripheral(this.GetPeripheralType());

            var downstreamPeripherals = await Repository.QueryFor<DorveviaPeripheral>()
                .Where(
                    x => x.ObjectLinks.Any(
                        link => link.Relation == "Downstream"
                                && link.LinkedObjectId == downstream.Id
                    )
                ).ToListAsync();

            // The downstream limit counts by GetPeripheralType, while the controller limit below
            // counts by GetBasePeripherialType, so subtypes sharing a base share one
            // controller-wide pool.
            var selectedDownstreamPeripherals = downstreamPeripherals.Where(x => x.GetPeripheralType() == this.GetPeripheralType()).Count();
            // With this peripheral not yet stored, a count equal to the max means the downstream
            // is already full, e.g. 4 existing against a max of 4 rejects the add.
            if (selectedDownstreamPeripherals >= downstreamMax)
            {
                throw new KeepException(KeepExceptionMessages.MaxDownstreamPeripheralsExceeded, $"Existing Peripherals on the Downstream {downstream.Id} is {selectedDownstreamPeripherals} and the max is {downstreamMax}");
            }

            var controllerPeripherals = await Repository.QueryFor<DorveviaPeripheral>()
                .Where(
                    x => x.ObjectLinks.Any(
                        link => link.Relation == "Controller"
                                && link.LinkedObjectId == controller.Id
                    )
                ).ToListAsync();

            // Only the ControllerIndex values are kept, because they are needed both for the limit
            // check and for picking the next free index.
            var selectedControllerPeripherals = controllerPeripherals.Where(x => x.GetBasePeripherialType() == this.GetBasePeripherialType()).Select(x => x.ControllerIndex).ToArray();

            if (selectedControllerPeripherals.Length >= controllerMax)
            {
                throw new KeepException(KeepExceptionMessages.MaxDownstreamPeripheralsExceeded, $"The number of existing Peripherals on the controllers is {selectedControllerPeripherals.Length} and the max is {controllerMax}");
            }

            // Runs only after the limit check, so when existing indexes are e.g. 0, 1 and 3 with a
            // max of 8, a free slot is known to exist within the range.
            this.ControllerIndex = selectedControllerPeripherals.NextAvailable(0, controllerMax);
        }

        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        public virtual Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Deletes the peripherals linked to a deleted reader
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        public virtual async Task AfterDelete(Repository repository)
        {
            try
            {
                // Only readers own other peripherals through a "Reader" link; other peripheral
                // types delete nothing here.
                if (this is DorveviaReader)
                {
                    // The query runs with the "Delete" permission, so only linked peripherals that
                    // the caller may delete are returned and removed.
                    var readers = await repository.SecureQueryFor<DorveviaPeripheral>(x => x.ObjectLinks.Any(l => l.Relation == "Reader" && l.LinkedObjectId == this.Id), "Delete");
                    foreach (var r in readers)
                    {
                        await repository.DeleteAsync<DorveviaPeripheral>(r.InFolderId.ToString(), r.Id.ToString(), false);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Errors are logged and swallowed, so the reader's own delete stands even when
                // some linked peripherals could not be deleted.
                Serilog.Log.Error(e, "Unexpected error in After Delete for {@peripheral}", this);
            }
        }
    }
}
