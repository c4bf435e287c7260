// Stand-in for Squirrel.Windows (Squirrel.dll): the client's self-update. It never finds an update
// and contacts no server; RestartApp starts the running program again and exits this one.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public string Version { get; set; }
    }

    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; } = new List<ReleaseEntry>();
    }

    public class UpdateManager : IDisposable
    {
        public UpdateManager(string urlOrPath)
        {
            UrlOrPath = urlOrPath;
        }

        public string UrlOrPath { get; }

        public Task<UpdateInfo> CheckForUpdate()
        {
            return Task.FromResult(new UpdateInfo());
        }

        public Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
        {
            progress?.Invoke(100);
            return Task.FromResult<ReleaseEntry>(null);
        }

        public static void RestartApp()
        {
            var self = Process.GetCurrentProcess().MainModule.FileName;
            Process.Start(self, string.Join(" ", Environment.GetCommandLineArgs(), 1, Environment.GetCommandLineArgs().Length - 1));
            Environment.Exit(0);
        }

        public void Dispose()
        {
        }
    }
}
