using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    public static class DataHelpers
    {
        /// <summary>
        /// Creates a task that will complete when the given cancelation token is in the canceled 
        /// state.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellation token to monitor.
        /// </param>
        /// <returns>
        /// The task when completed is in the RanToCompletion status.
        /// </returns>
        public static Task WhenCanceled(this CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            // An already cancelled token runs the callback at once, so the task is complete on
            // return. A token that can never be cancelled gives a task that never completes.
            cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).SetResult(true), tcs);
            return tcs.Task;
        }

        public static string EventMetaApplication = "LdapEventMeta";
    }
}
