// The server's start outside IIS: reads the settings (settings.conf beside the program, or the file named
// as the first argument laid over it), seeds an empty database with its root instance, runs the server's
// static data setup (SetupStaticData.StartAsync), and hosts Startup
// on the OWIN self-host at BaseAddress until the process is stopped.
using System;
using System.IO;
using System.Threading;
using JsonConfig;
using Lanmerel.Keep.DomainModel;
using Microsoft.Owin.Hosting;

namespace Lanmerel.Keep.WebApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0)
                Config.SetUserConfig(Config.ParseJson(File.ReadAllText(args[0])));

            SeedData.EnsureRootInstanceAsync(Config.Global.RootInstance, Config.Global.ServiceAccount, Config.Global.Password).Wait();
            SetupStaticData.StartAsync().Wait();

            string url = Config.Global.BaseAddress;
            using (WebApp.Start<Startup>(url))
            {
                Console.WriteLine($"Listening on {url}");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
                HostingEnvironment.Stopping.Cancel();
            }
        }
    }
}
