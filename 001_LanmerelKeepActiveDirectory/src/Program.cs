using Lanmerel.Keep.ActiveDirectory.Models;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.ActiveDirectory
{
    /// <summary>
    /// Starts the Ldap Service: reads the settings (a JSON <see cref="Configuration"/>, by default
    /// settings.json), logs in, runs a SyncRunner per LdapQuery of this user's LdapAgent, pings the
    /// agent every minute and hands the hub's LDAP commands to the runner of the query they name.
    /// Stops on Ctrl+C or at the end of the input.
    /// </summary>
    class Program
    {
        private static readonly string[] CommandEventTypes = { "Ldap Initialize Deletion of Records", "Ldap Initialize Re-Synchronization" };

        static int Main(string[] args)
        {
            Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
            var configuration = JsonConvert.DeserializeObject<Configuration>(File.ReadAllText(args.Length > 0 ? args[0] : "settings.json"));
            var cancellationTokenSource = new CancellationTokenSource();

            LdapAgentInfo agent;
            List<LdapQueryInfo> queries = null;
            try
            {
                GlobalContext.GlobalContext.SetupWebClient(configuration.InstanceUrl, configuration.InstanceName,
                    configuration.Username, configuration.Password, token: cancellationTokenSource.Token).Wait();
                agent = GlobalContext.GlobalContext.GetLdapAgentAsync().Result;
                if (agent != null) queries = GlobalContext.GlobalContext.GetLdapQueriesAsync(agent).Result;
            }
            catch (Exception e)
            {
                Log.Error(e, "Ldap Service: cannot reach the API at {url}", configuration.InstanceUrl);
                cancellationTokenSource.Cancel();
                Log.CloseAndFlush();
                return 1;
            }
            if (agent == null)
            {
                Log.Error("Ldap Service: no LdapAgent is linked to {user}", configuration.Username);
                cancellationTokenSource.Cancel();
                Log.CloseAndFlush();
                return 1;
            }
            Log.Information("Ldap Service: agent {agent}", agent.CommonName);

            var runners = new List<SyncRunner>();
            foreach (var query in queries)
            {
                var runner = new SyncRunner(query, cancellationTokenSource.Token, agent.AsObjectLink("LdapAgent"));
                try
                {
                    runner.RunAsync();
                    runners.Add(runner);
                    Log.Information("Ldap Service: started {query}", query.CommonName);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Ldap Service: {query} could not start", query.CommonName);
                }
            }

            var pingTimer = new Timer(_ => GlobalContext.GlobalContext.PingAgentAsync(agent).ContinueWith(t =>
            {
                if (t.IsFaulted) Log.Warning(t.Exception, "Ldap Service: ping failed");
            }), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));

            var subscriber = new Subscriber(GlobalContext.GlobalContext.GetClient());
            subscriber.ReceiveEventData += (o, e) =>
            {
                var eventType = e.Data.ObjectLinks?.FirstOrDefault(x => x.Relation == "PublishingEventType")?.CommonName;
                if (!CommandEventTypes.Contains(eventType)) return Task.CompletedTask;
                var queryKeys = e.Data.ObjectLinks.Where(x => x.Relation == "LdapQuery").Select(x => x.LinkedObjectKey).ToList();
                return Task.WhenAll(runners.Where(r => queryKeys.Contains(r.SyncOption.Key)).Select(r => r.AddToCommandQueue(e.Data)));
            };
            try
            {
                var app = GlobalContext.GlobalContext.GetAppById("LdapService").Result;
                subscriber.ConnectForSignalAsync("EventsHub", null, app?.Key).Wait();
            }
            catch (Exception e)
            {
                Log.Error(e, "Ldap Service: cannot listen to the EventsHub");
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();

            Log.Information("Ldap Service: stopping");
            pingTimer.Dispose();
            cancellationTokenSource.Cancel();
            if (subscriber.HubConnection != null) subscriber.DisconnectFromSignal();
            foreach (var runner in runners)
            {
                runner.Close(TimeSpan.FromSeconds(5));
            }
            Log.CloseAndFlush();
            return 0;
        }
    }
}
