/*
 * A schedule whose BeforeAdd gives it an Index among the schedules of its resource instance while
 * holding a short-lived lock on the Schedule type. The other two hooks do nothing.
 * ScheduleDurations holds its time windows.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public class Schedule : KeepObject, IVerifyInstance
    {
        /// <summary>
        /// Set in BeforeAdd from the indexes already stored for the same resource instance.
        /// </summary>
        [NoUpdate]
        public int Index { get; set; }

        public bool IsReadOnly { get; set; }
        public bool IsAlways { get; set; }
        public DateTime? OneOffDate { get; set; }

        public async Task BeforeAdd(Repository repository)
        {
            ObjectLock mutex = null;
            try
            {
                // ResourceInstanceId must be set first: both the lock and the query key on it. The
                // lock lives two seconds and is requested with three retries and a one-second
                // delay. A null result means it was not obtained.
                mutex = await repository.AquireLockForTypeAsync(ResourceInstanceId, nameof(Schedule), timeToLive: TimeSpan.FromSeconds(2), retryCount: 3, delay: TimeSpan.FromMilliseconds(1000));

                if (mutex == null)
                    throw new KeepException(KeepExceptionMessages.UnableToAquireLock, $"Unable to aquire lock on Schedule Type when adding schedule {CommonName}");

                //get ordered list of indexes - race condition has been mitigated by use of mutex
                var orderedAvailable = await Repository.QueryFor<Schedule>()
                    .Where(x => x.ResourceInstanceId == ResourceInstanceId)
                    .Select(x => x.Index)
                    .ToListAsync();

                // The result depends on indexes read just above, so the lock must cover both the
                // query and this assignment.
                Index = orderedAvailable.NextAvailable(1, 254);

            }
            finally
            {
                // Released only when obtained; the finally also runs when the query fails or the
                // throw above fires.
                if (mutex != null)
                    await repository.ReleaseLockAsync(mutex);
            }
        }

        public Task AfterDelete(Repository repository)
        {
            return Task.CompletedTask;
        }
        public Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }
        public ScheduleDuration[] ScheduleDurations { get; set; } = new ScheduleDuration[] { };
    }
}
