// Outside IIS there is no ASP.NET hosting environment to take background work: the workers Startup queues
// (HostingEnvironment.QueueBackgroundWorkItem; this class, being in Startup's namespace, is the one it calls)
// run on the thread pool until the Program stops them.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.WebApi
{
    public static class HostingEnvironment
    {
        public static readonly CancellationTokenSource Stopping = new CancellationTokenSource();

        public static void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem) =>
            Task.Run(() => workItem(Stopping.Token));
    }
}
