// Shared by the test projects that talk to a running server (link this file; reference 008 Lanmerel.Keep).
// Starts the server (Lanmerel.Keep.exe, under mono where the tests run on Mono) on a free 127.0.0.1 port
// with its own settings file and database, on the MongoDB at 127.0.0.1:27017 or, when nothing answers
// there, on a MongoDB stand-in (stubs/mongod) of its own on a free port. The stand-ins of the outside services
// (stubs/aws-sns, aws-sqs, aws-s3, engage-api, sso-provider) run on free ports, each keeping its data in
// Folder/<name>; the server reaches AWS through them (the SDK's AWS_ENDPOINT_URL_<service>, a profile of dummy
// keys), Engage by the configuration in the S3 stand-in, SSO by SsoHost. Dispose stops what it started.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Xunit;

namespace Lanmerel.Keep.Tests.Shared
{
    [CollectionDefinition(KeepServerFixture.Collection)]
    public class KeepServerCollection : ICollectionFixture<KeepServerFixture> { }

    public sealed class KeepServerFixture : IDisposable
    {
        public const string Collection = "Keep server";
        static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(120);

        public string BaseAddress { get; }
        public string RootInstance { get; } = "root.keep.local";
        public string ServiceAccount { get; } = "service";
        public string Password { get; } = "ServicePassword1!";
        public string DatabaseName { get; } = "keeptest" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public string ServerLog { get; }
        public string ConnectionString { get; }
        public string Folder { get; }
        public Dictionary<string, string> StandIns { get; } = new Dictionary<string, string>();
        public string EngageAccount { get; } = "engage:EngagePassword1";

        readonly Process _server;
        readonly Process _mongod;
        readonly List<Process> _standIns = new List<Process>();

        public KeepServerFixture()
        {
            var folder = Folder = Path.Combine(Path.GetTempPath(), DatabaseName);
            Directory.CreateDirectory(folder);
            ServerLog = Path.Combine(folder, "server.log");

            var mongoPort = 27017;
            if (!Answers(mongoPort))
            {
                mongoPort = FreePort();
                var stub = Path.Combine(RepositoryRoot(), "stubs", "mongod");
                if (!Directory.Exists(Path.Combine(stub, "node_modules")))
                    Run(Start("npm", "ci --no-audit --no-fund", stub, LogTo(null)), TimeSpan.FromMinutes(3));
                _mongod = Start("node", $"server.js {mongoPort} 127.0.0.1", stub, LogTo(Path.Combine(folder, "mongod.log")));
                Wait(() => Answers(mongoPort), _mongod, "the MongoDB stand-in", TimeSpan.FromSeconds(30));
            }

            foreach (var standIn in new[] { ("aws-sns", "{1}"), ("aws-sqs", "{1}"), ("aws-s3", "{1}"), ("engage-api", EngageAccount), ("sso-provider", "") })
            {
                var port = FreePort();
                var data = Directory.CreateDirectory(Path.Combine(folder, standIn.Item1)).FullName;
                _standIns.Add(Start("node", $"server.js {port} \"{string.Format(standIn.Item2, port, data)}\"", Path.Combine(RepositoryRoot(), "stubs", standIn.Item1), LogTo(data + ".log")));
                Wait(() => Answers(port), _standIns.Last(), "the stand-in " + standIn.Item1, TimeSpan.FromSeconds(30));
                StandIns[standIn.Item1] = $"http://127.0.0.1:{port}";
            }
            var account = EngageAccount.Split(':');
            Directory.CreateDirectory(Path.Combine(folder, "aws-s3", "lanmerelconfig"));
            File.WriteAllText(Path.Combine(folder, "aws-s3", "lanmerelconfig", "allegionconfig.json"),
                $@"{{ ""AllegionEngageUrl"": ""{StandIns["engage-api"]}"", ""Username"": ""{account[0]}"", ""Password"": ""{account[1]}"" }}");
            File.WriteAllText(Path.Combine(folder, "aws-credentials"), "[keep-tests]\naws_access_key_id = tests\naws_secret_access_key = tests\n");
            foreach (var variable in new Dictionary<string, string> {
                ["AWS_SHARED_CREDENTIALS_FILE"] = Path.Combine(folder, "aws-credentials"), ["AWS_PROFILE"] = "keep-tests", ["AWS_REGION"] = "us-east-1",
                ["AWS_ENDPOINT_URL_SNS"] = StandIns["aws-sns"], ["AWS_ENDPOINT_URL_SQS"] = StandIns["aws-sqs"], ["AWS_ENDPOINT_URL_S3"] = StandIns["aws-s3"] })
                Environment.SetEnvironmentVariable(variable.Key, variable.Value); // the server started below inherits them

            ConnectionString = $"mongodb://127.0.0.1:{mongoPort}";
            BaseAddress = $"http://127.0.0.1:{FreePort()}/";
            var settings = Path.Combine(folder, "settings.conf");
            File.WriteAllText(settings, $@"{{
  ""BaseAddress"": ""{BaseAddress}"",
  ""ConnectionString"": ""{ConnectionString}"",
  ""DatabaseName"": ""{DatabaseName}"",
  ""RootInstance"": ""{RootInstance}"",
  ""ServiceAccount"": ""{ServiceAccount}"",
  ""Password"": ""{Password}"",
  ""SeqAddress"": ""{Environment.GetEnvironmentVariable("KEEP_TEST_SEQ") ?? "http://127.0.0.1:5341"}"",
  ""TempLogProp"": ""tests"",
  ""InstanceMetadataAddress"": ""{BaseAddress.TrimEnd('/')}"",
  ""OrigoIdPUri"": ""{BaseAddress}origo/idp"",
  ""OrigoMaUri"": ""{BaseAddress}origo/ma"",
  ""OrigoAppId"": ""tests"",
  ""RedisServer"": """",
  ""AwsProfile"": ""keep-tests"",
  ""SsoHost"": ""{StandIns["sso-provider"]}""
}}");
            var exe = new Uri(typeof(Lanmerel.Keep.WebApi.Program).Assembly.CodeBase).LocalPath; // not the shadow copy
            _server = Type.GetType("Mono.Runtime") != null
                ? Start("mono", $"--debug \"{exe}\" \"{settings}\"", Path.GetDirectoryName(exe), LogTo(ServerLog))
                : Start(exe, $"\"{settings}\"", Path.GetDirectoryName(exe), LogTo(ServerLog));
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                Wait(() => http.GetAsync(BaseAddress + "api/sysinfo").Result.IsSuccessStatusCode, _server, "the server", StartTimeout);
        }

        /// <summary>
        /// Starts a program with its input, output and error redirected; each line it prints goes to output.
        /// </summary>
        public static Process Start(string file, string arguments, string directory, Action<string> output)
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                WorkingDirectory = directory, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            info.EnvironmentVariables.Remove("AWS_SSM_PARAMETERS_FILE");
            info.EnvironmentVariables["AWS_EC2_METADATA_DISABLED"] = "true";
            var process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) output(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) output(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        static Action<string> LogTo(string log) =>
            log == null ? TextWriter.Null.WriteLine : TextWriter.Synchronized(new StreamWriter(log) { AutoFlush = true }).WriteLine;

        /// <summary>
        /// Stops a service started by Start as it stops from the console, by the end of its input (killed after 20 s).
        /// </summary>
        public static void Stop(Process service)
        {
            service.StandardInput.Close();
            if (!service.WaitForExit(20000)) service.Kill();
        }

        /// <summary>
        /// A client logged in as the service account, and the root instance.
        /// </summary>
        public async Task<(Client Client, InstanceInfo Root)> LoginAsync()
        {
            var client = new Client(BaseAddress);
            var login = await client.LoginAsync(RootInstance, ServiceAccount, Password);
            Assert.True(login.Item1, login.Item2 + " " + login.Item3);
            return (client, await client.GetCurrentInstanceAsync());
        }

        /// <summary>
        /// What an administrator sets up for a service: its app (found by its API key, or added), the event types of
        /// the monikers it lacks, and the right for the service account to publish them. Returns the app's event types.
        /// </summary>
        public static async Task<List<EventTypeInfo>> AddServiceAppAsync(Client client, InstanceInfo root, string appKey, params MonikerItem[] monikers)
        {
            AppInfo app;
            try { app = await client.GetAppByApiKeyAsync(root, appKey); }
            catch (FailedOutcomeException) { app = await client.AddAppAsync(root, new AppInfo { CommonName = appKey, ApiKey = appKey }); }
            var types = (await client.GetEventTypesAsync(app)).ToList();
            foreach (var moniker in monikers)
                if (types.All(x => x.CommonName != moniker.Nickname))
                    types.Add(await client.AddEventTypeToAppAsync(app, new EventTypeInfo { CommonName = moniker.Nickname, Monikers = new[] { moniker } }));
            var me = await client.GetCurrentUserAsync();
            await client.AddOperationRightsAsync(root, appKey, me.Key,
                new OperationRightInfo { CommonName = appKey, System = "*", Actions = new[] { "*" }, GrantType = GrantTypes.Grant, Enabled = true });
            return types;
        }

        /// <summary>
        /// Reads until done holds or the time is up (a read that throws counts as not yet); returns the last value read.
        /// </summary>
        public static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done, int seconds = 90)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            T value = default(T);
            while (DateTime.UtcNow < until)
            {
                try { value = await read(); if (done(value)) return value; } catch (Exception) { /* not yet */ }
                await Task.Delay(250);
            }
            return value;
        }

        public static Task<bool> Eventually(Func<Task<bool>> condition, int seconds = 60) => Eventually(condition, x => x, seconds);

        static void Run(Process process, TimeSpan timeout)
        {
            if (!process.WaitForExit((int)timeout.TotalMilliseconds) || process.ExitCode != 0)
                throw new InvalidOperationException($"{process.StartInfo.FileName} {process.StartInfo.Arguments} failed");
        }

        void Wait(Func<bool> ready, Process process, string what, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < until && !process.HasExited)
            {
                try { if (ready()) return; } catch (Exception) { /* not yet */ }
                Thread.Sleep(250);
            }
            Dispose();
            throw new InvalidOperationException($"{what} {(process.HasExited ? "exited" : "did not answer")} within {timeout.TotalSeconds} s (log: {ServerLog})");
        }

        static bool Answers(int port)
        {
            using (var tcp = new TcpClient())
            {
                try { return tcp.ConnectAsync(IPAddress.Loopback, port).Wait(1000) && tcp.Connected; }
                catch (Exception) { return false; }
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string RepositoryRoot([CallerFilePath] string source = "")
        {
            var fromSource = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", ".."));
            if (File.Exists(Path.Combine(fromSource, "stubs", "mongod", "server.js")))
                return fromSource;
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "mongod", "server.js")))
                    return dir.FullName;
            throw new DirectoryNotFoundException("stubs/mongod not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        public void Dispose()
        {
            foreach (var process in new[] { _server, _mongod }.Concat(_standIns))
            {
                try { if (process != null && !process.HasExited) { process.Kill(); process.WaitForExit(5000); } }
                catch (InvalidOperationException) { /* already gone */ }
            }
        }
    }
}
