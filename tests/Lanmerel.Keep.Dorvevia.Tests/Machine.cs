using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanmerel.Keep.Dorvevia;
using Lanmerel.Keep.Dorvevia.Commands;

namespace Lanmerel.Keep.Dorvevia.Tests
{
    /// <summary>
    /// A state machine whose commands go to the database-preparation queue (ControllerDatabaseUpdates),
    /// where a test reads what was built.
    /// </summary>
    static class Machine
    {
        static int next;

        public static StateMachine Create()
        {
            var n = Interlocked.Increment(ref next);
            return new StateMachine(n)
            {
                MacAddress = $"02:00:00:00:{n / 256:X2}:{n % 256:X2}",
                ControllerModel = new Lanmerel.Keep.WebApi.Model.Ep1502Info { Key = "controller" + n, CommonName = "Controller " + n },
                TimeZoneHelper = DataHelpers.GetTimeZoneHelper(""),
                LocalAreas = new List<Lanmerel.Keep.WebApi.Model.LocalAreaInfo>()
            };
        }

        public static List<CommandQueueEntry> Queued(StateMachine machine, int count)
        {
            var until = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < until)
            {
                if (StateMachine.ControllerDatabaseUpdates.TryGetValue(machine.MacAddress, out var queue) && queue.Count >= count)
                    return queue.ToList();
                Thread.Sleep(20);
            }
            StateMachine.ControllerDatabaseUpdates.TryGetValue(machine.MacAddress, out var last);
            return last?.ToList() ?? new List<CommandQueueEntry>();
        }
    }
}
