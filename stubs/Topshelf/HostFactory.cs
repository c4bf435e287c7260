// Stand-in for the Topshelf package (service host): the members 007's Program calls. There is no Windows
// service control manager here, so the host always runs the service from the console: it starts it, waits
// for Ctrl+C or the end of standard input, stops it and returns an exit code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        StartServiceFailed = 5,
        StopServiceFailed = 6,
        NotRunningOnWindows = 11
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configureCallback)
        {
            var host = new HostConfigurator(Environment.GetCommandLineArgs().Skip(1).ToArray());
            try
            {
                configureCallback(host);
                return host.Run();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return TopshelfExitCode.AbnormalExit;
            }
        }
    }

    public class HostConfigurator
    {
        private readonly string[] _args;
        private readonly Dictionary<string, Action<string>> _definitions = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);
        private Func<string, object> _construct;
        private Action<object> _start;
        private Action<object> _stop;

        public string ServiceName { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public bool LocalSystem { get; private set; }

        internal HostConfigurator(string[] args)
        {
            _args = args;
        }

        public void AddCommandLineDefinition(string name, Action<string> callback)
        {
            _definitions[name] = callback;
        }

        /// <summary>Hands each "-name:value" (or "-name value") option to the definition added under that name.</summary>
        public void ApplyCommandLine()
        {
            foreach (var option in Options())
            {
                if (_definitions.TryGetValue(option.Key, out var callback))
                {
                    callback(option.Value);
                }
            }
        }

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            _construct = name => service.Factory(name);
            _start = s => service.Start((T)s);
            _stop = s => service.Stop?.Invoke((T)s);
        }

        public void RunAsLocalSystem() { LocalSystem = true; }
        public void SetDescription(string description) { Description = description; }
        public void SetDisplayName(string name) { DisplayName = name; }
        public void SetServiceName(string name) { ServiceName = name; }

        /// <summary>Splits the arguments into options ("-name:value" or "-name value") and verbs.</summary>
        private List<KeyValuePair<string, string>> Options() => Parse(out _);

        private List<KeyValuePair<string, string>> Parse(out List<string> verbs)
        {
            var options = new List<KeyValuePair<string, string>>();
            verbs = new List<string>();
            for (var i = 0; i < _args.Length; i++)
            {
                var arg = _args[i];
                if (!arg.StartsWith("-"))
                {
                    verbs.Add(arg);
                    continue;
                }
                var name = arg.TrimStart('-');
                string value = null;
                var colon = name.IndexOf(':');
                if (colon >= 0)
                {
                    value = name.Substring(colon + 1);
                    name = name.Substring(0, colon);
                }
                else if (i + 1 < _args.Length && !_args[i + 1].StartsWith("-"))
                {
                    value = _args[++i];
                }
                options.Add(new KeyValuePair<string, string>(name, value ?? ""));
            }
            return options;
        }

        internal TopshelfExitCode Run()
        {
            var options = Parse(out var verbs);
            var verb = verbs.FirstOrDefault() ?? "run";
            if (!verb.Equals("run", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine($"'{verb}' needs the Windows service control manager; run the service from the console instead.");
                return TopshelfExitCode.NotRunningOnWindows;
            }
            var unknown = options.Select(o => o.Key).Where(k => !_definitions.ContainsKey(k)).ToList();
            if (unknown.Any())
            {
                Console.Error.WriteLine("Unknown command-line option(s): " + string.Join(", ", unknown));
                return TopshelfExitCode.AbnormalExit;
            }
            if (_construct == null)
            {
                Console.Error.WriteLine("No service was configured.");
                return TopshelfExitCode.AbnormalExit;
            }

            object service;
            Console.WriteLine($"Starting {DisplayName ?? ServiceName} ({ServiceName}) from the console. Press Ctrl+C or close the input to stop.");
            try
            {
                service = _construct(ServiceName);
                _start(service);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The service failed to start: " + e);
                return TopshelfExitCode.StartServiceFailed;
            }
            Console.WriteLine($"{ServiceName} started.");

            var stopRequested = new ManualResetEventSlim();
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; stopRequested.Set(); };
            new Thread(() =>
            {
                try { while (Console.In.ReadLine() != null) { } } catch (Exception) { }
                stopRequested.Set();
            }) { IsBackground = true }.Start();
            stopRequested.Wait();

            Console.WriteLine($"Stopping {ServiceName}.");
            try
            {
                _stop(service);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The service failed to stop: " + e);
                return TopshelfExitCode.StopServiceFailed;
            }
            Console.WriteLine($"{ServiceName} stopped.");
            return TopshelfExitCode.Ok;
        }
    }

    public class ServiceConfigurator<T> where T : class
    {
        internal Func<string, T> Factory { get; private set; }
        internal Action<T> Start { get; private set; }
        internal Action<T> Stop { get; private set; }

        public void ConstructUsing(Func<string, T> factory) { Factory = factory; }
        public void WhenStarted(Action<T> start) { Start = start; }
        public void WhenStopped(Action<T> stop) { Stop = stop; }
    }
}
