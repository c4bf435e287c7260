namespace Lanmerel.Keep.Dorvevia
{
    using System;
    using System.Threading.Tasks;

    using Lanmerel.Keep.Dorvevia.Events;
    using Lanmerel.Keep.WebApi.Model;

    using global::Dorvevia.ScpdNet.Wrapper;

    /// <summary>
    /// Defines the StateMachine.Output and related members.
    /// The code in this file specifically concerns managing Outputs on a DorveviaController.
    /// For example, outputs control hardware, such as door strikes or strobe lights.
    /// </summary>
    partial class StateMachine
    {
        /// <summary>
        /// Queues command 111 to set an output point's mode on this controller. Returns false
        /// without queueing when output is null; otherwise returns whatever EnqueueCommand reports.
        /// </summary>
        private async Task<bool> Outputs111(DorveviaOutputInfo output, DateTime? lastUpdatedOn = null, bool isForDb = false)
        {
            if (output == null)
            {
                return false;
            }

            // Narrowing casts to short truncate silently, so SIO numbers, indexes and modes must
            // fit in 16 bits.
            var operationData = new CC_OP
            {
                lastModified = 0,
                scp_number = (short)ScpId,
                sio_number = (short)output.SioNumber,
                output = (short)output.SioIndex,
                mode = (short)output.Mode
            };

            var queued = await EnqueueCommand(new CommandEntry
            {
                Command = 111,
                CommandData = operationData,
                EventModel = new OutputPointEvent { Output = output.CommonName },
                LinkedItems = new[] { output.AsObjectLink("Output") },
                LastUpdatedOn = lastUpdatedOn,
                IsForDatabasePreparation = isForDb
            });
            return queued;
        }
    }
}
