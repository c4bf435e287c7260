using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;
using Xunit;
using static Lanmerel.Keep.ActiveDirectory.Tests.FieldsHelperTests;
using static Lanmerel.Keep.Tests.Shared.KeepServerFixture;
using Context = Lanmerel.Keep.ActiveDirectory.GlobalContext.GlobalContext;

namespace Lanmerel.Keep.ActiveDirectory.Tests
{
    /// <summary>
    /// The agent against the running server: its start (Program, run as the README runs it) and a SyncRunner's
    /// sorting of directory records. There is no directory here: the query's DirSync read fails under Mono
    /// (no DirectorySynchronization), which the runner reports and retries on its next pass.
    /// </summary>
    [Collection(KeepServerFixture.Collection)]
    public class AgentServerTests
    {
        const string AppKey = "LdapService";
        readonly KeepServerFixture server;

        public AgentServerTests(KeepServerFixture server)
        {
            this.server = server;
        }

        // What an administrator sets up for the agent: its app with the command and status event types, an agent
        // linked to the agent's user (the service account) and a query of that agent.
        static async Task<(LdapAgentInfo, LdapQueryInfo, List<EventTypeInfo>)> AddAgentAsync(Client client, InstanceInfo root)
        {
            var types = await AddServiceAppAsync(client, root, AppKey,
                new MonikerItem { Namespace = "LdapServiceEvents", Nickname = "ldap:queryFinished" },
                new MonikerItem { Namespace = "LdapServiceEvents", Nickname = "ldap:queryError" });
            // The command types: named as the runner knows them, with the monikers the desktop client publishes.
            var app = await client.GetAppByApiKeyAsync(root, AppKey);
            foreach (var (name, nickname) in new[] { ("Ldap Initialize Deletion of Records", "ldap:queryDeleteRecords"), ("Ldap Initialize Re-Synchronization", "ldap:queryReSyncRecords") })
                if (types.All(x => x.CommonName != name))
                    types.Add(await client.AddEventTypeToAppAsync(app, new EventTypeInfo { CommonName = name, Monikers = new[] { new MonikerItem { Namespace = "LdapServiceEvents", Nickname = nickname } } }));
            var me = await client.GetCurrentUserAsync();

            var agent = (await client.GetConnectedObjectsAsync(me, "LdapAgent")).OfType<LdapAgentInfo>().FirstOrDefault();
            if (agent == null)
            {
                agent = await client.AddLdapAgentAsync(root, new LdapAgentInfo { CommonName = "agent" });
                await client.AssignConnectedObjectAsync(me, agent, "LdapAgent");
            }
            var query = await client.AddLdapQueryAsync(root, new LdapQueryInfo
            {
                CommonName = "q" + Guid.NewGuid().ToString("N").Substring(0, 6), HostName = "127.0.0.1", Port = 1, BindPath = "dc=corp,dc=example",
                Query = "(objectClass=user)", DirSync = true, Frequency = 500,
                PersonFieldsMapping = new Dictionary<string, string> { { "GivenName", "givenName" }, { "Surname", "sn" } }
            });
            await client.AddLdapQueryToAgent(agent, query);
            return (agent, query, types);
        }

        [Fact]
        public async Task The_start_runs_the_agents_queries_pings_it_and_hands_a_deletion_command_to_the_runner()
        {
            var (client, root) = await server.LoginAsync();
            var (agent, query, types) = await AddAgentAsync(client, root);
            var folder = Path.Combine(Path.GetTempPath(), "ldap" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "settings.json"), JsonConvert.SerializeObject(new Models.Configuration
            {
                InstanceUrl = server.BaseAddress.TrimEnd('/'), InstanceName = server.RootInstance, Username = server.ServiceAccount, Password = server.Password
            }));

            var exe = new Uri(typeof(SyncRunner).Assembly.CodeBase).LocalPath;
            var output = new StringBuilder();
            var agentProcess = Start("mono", $"\"{exe}\" settings.json", folder, line => { lock (output) output.AppendLine(line); });
            Func<string, Task<bool>> logged = text => Task.FromResult(output.ToString().Contains(text));
            try
            {
                Assert.True(await Eventually(() => logged("Ldap Service: started " + query.CommonName)), output.ToString());
                Assert.True(await Eventually(async () => (await client.GetLdapAgentsAsync(root)).Single(x => x.Key == agent.Key).LastPing != null), "no ping\n" + output);
                // A pass of the runner: the DirSync read fails and the pass still stamps the query's last sync time.
                Assert.True(await Eventually(async () => (await client.GetLdapQueriesAsync(root)).Single(x => x.Key == query.Key).LastSyncTime != null), "no pass\n" + output);
                Assert.True(await Eventually(() => logged($"{query.CommonName}  | DirSync Issue")), output.ToString());

                var deletion = types.Single(x => x.CommonName == "Ldap Initialize Deletion of Records");
                await Task.Delay(1000); // the hub subscription is made after the runners start
                await client.PublishEventAsync(root, AppKey, deletion.Monikers.Single(), DateTime.UtcNow, new { }, query.AsObjectLink("LdapQuery"));

                // The runner takes the command from its queue on its next pass and runs that pass under its name.
                Assert.True(await Eventually(() => logged($"{query.CommonName} Ldap Initialize Deletion of Records | DirSync Issue")), "command not taken\n" + output);
            }
            finally
            {
                Stop(agentProcess); // end of input stops the agent
            }
            Assert.Equal(0, agentProcess.ExitCode);
        }

        [Fact]
        public async Task The_start_with_no_agent_linked_to_its_user_exits_at_once()
        {
            var (client, root) = await server.LoginAsync();
            var user = await client.AddUserAsync(root, new UserInfo { CommonName = "No agent", Username = "noagent" + Guid.NewGuid().ToString("N").Substring(0, 6) });
            await client.ChangePasswordAsync(user, server.Password);
            var folder = Path.Combine(Path.GetTempPath(), "ldap" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "settings.json"), JsonConvert.SerializeObject(new Models.Configuration
            {
                InstanceUrl = server.BaseAddress.TrimEnd('/'), InstanceName = server.RootInstance, Username = user.Username, Password = server.Password
            }));

            var output = new StringBuilder();
            var agentProcess = Start("mono", $"\"{new Uri(typeof(SyncRunner).Assembly.CodeBase).LocalPath}\" settings.json", folder, line => { lock (output) output.AppendLine(line); });
            var exited = agentProcess.WaitForExit(20000);
            if (!exited) agentProcess.Kill();
            Assert.True(exited, output.ToString());
            Assert.Equal(1, agentProcess.ExitCode);
            Assert.Contains("no LdapAgent is linked to " + user.Username, output.ToString());
        }

        [Fact]
        public async Task A_person_added_singly_keeps_its_card_numbers_under_LDAP_Cards()
        {
            var (client, root) = await server.LoginAsync();
            await Context.SetupWebClient(server.BaseAddress.TrimEnd('/'), server.RootInstance, server.ServiceAccount, server.Password);
            var now = DateTime.UtcNow;

            var added = await Context.AddNewPersonAsync(root, new PersonInfo
            {
                CommonName = "Card, Cy", GivenName = "Cy", Surname = "Card",
                CardAssignments = new[] { new CardAssignmentInfo { EncodedCardNumber = 8101, DisplayCardNumber = "8101", ActiveOn = now.AddDays(-1), ExpiresOn = now.AddYears(1) } }
            });

            var stored = await client.GetByHrefAsync<PersonInfo>(added.Href);
            Assert.Contains(stored.Metadata, m => m.Application == "LDAP.Cards" && m.Values.Contains("8101"));
        }

        // Adds and updates first load all access levels through the server's search (POST api/f/{id}/search), which
        // the server does not serve: only the delete branch of the sort is reachable here.
        [Fact]
        public async Task A_runner_deletes_the_people_of_deleted_records_and_adds_none_for_deleted_or_disabled_ones()
        {
            var (client, root) = await server.LoginAsync();
            var (agent, query, _) = await AddAgentAsync(client, root);
            await Context.SetupWebClient(server.BaseAddress.TrimEnd('/'), server.RootInstance, server.ServiceAccount, server.Password);
            string Nickname() => Guid.NewGuid().ToString("N").Substring(0, 12);
            var (gone, unknown, disabled) = (Nickname(), Nickname(), Nickname());
            var person = await client.AddPersonAsync(root, new PersonInfo
            {
                CommonName = "Gone, Ann", GivenName = "Ann", Surname = "Gone",
                Monikers = new[] { new MonikerItem { Namespace = Context.LdapNameSpace, Nickname = gone } }
            });

            using (var runner = new SyncRunner(query, CancellationToken.None, agent.AsObjectLink("LdapAgent")))
            {
                runner.RunAsync();
                // The runner's first pass has found its folder once it stamps the query's last sync time.
                Assert.True(await Eventually(async () => (await client.GetLdapQueriesAsync(root)).Single(x => x.Key == query.Key).LastSyncTime != null));

                await runner.ProcessMultiResults(new List<Dictionary<string, IEnumerable<object>>>
                {
                    Entry(("objectguid", new object[] { gone }), ("isdeleted", new object[] { true }), ("usnchanged", new object[] { 11L })),
                    Entry(("objectguid", new object[] { unknown }), ("isdeleted", new object[] { true }), ("sn", new object[] { "Unknown" })),
                    Entry(("objectguid", new object[] { disabled }), ("sn", new object[] { "Off" }), ("useraccountcontrol", new object[] { 514L })),
                }, new List<string>(), null, 0);
                runner.Close(TimeSpan.FromSeconds(5));
            }

            // The server flags a deleted person (it still lists it): read the flag from its database.
            var stored = new MongoClient(server.ConnectionString).GetDatabase(server.DatabaseName).GetCollection<BsonDocument>("KeepObjects");
            Assert.True((await stored.Find(new BsonDocument("_id", new ObjectId(person.Key))).SingleAsync())["IsDeleted"].AsBoolean);
            var people = (await client.GetPeopleAsync(root)).ToList();
            Assert.DoesNotContain(people, p => p.Monikers?.Any(m => m.Nickname == unknown || m.Nickname == disabled) == true);
            Assert.DoesNotContain(people, p => p.Surname == "Unknown" || p.Surname == "Off");
        }
    }
}
