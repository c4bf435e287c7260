/*
 * Runs EntryPoint as a Windows service through Topshelf, configured from command-line options.
 * When a scanner name is given, it first writes the API URL, instance, credentials and scanner
 * name as JSON to settings.conf in the working directory. Starting blocks until StartAsync
 * finishes, while stopping calls StopAsync without waiting for it. Topshelf's result becomes the
 * process exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Topshelf;
using Newtonsoft.Json;



namespace Lanmerel.Keep.Scanner.Service
{
    class Program
    {
        static void Main(string[] args)
        {
            var rc = HostFactory.Run(x =>
            {
                string license = string.Empty;
                string url = "https://api.hosting.example";
                string instance = "";
                string username = "";
                string password = "";
                string scannerName = "";

                x.AddCommandLineDefinition("license", l => license = l);
                x.AddCommandLineDefinition("l", l => license = l);
                x.AddCommandLineDefinition("url", ur => url = ur);
                x.AddCommandLineDefinition("iName", i => instance = i);
                x.AddCommandLineDefinition("n", u => username = u);
                x.AddCommandLineDefinition("p", p => password = p);
                x.AddCommandLineDefinition("scannerName", s => scannerName = s);

                // Parses the arguments now, so the callbacks above have set the locals before the
                // scannerName check reads them.
                x.ApplyCommandLine();
                // Without a scanner name, no settings file is written.
                if (!string.IsNullOrEmpty(scannerName))
                {
                    var settings = new Dictionary<string, object>
                        {
                            { "ApiUrl", url  },
                            { "InstanceName", instance },
                            { "Username", username },
                            { "Password", password },
                            { "ScannerName", scannerName }
                        };

                    File.WriteAllText("settings.conf", JsonConvert.SerializeObject(settings));
                }
                
                x.Service<EntryPoint>(s =>
                {
                    s.ConstructUsing(name => new EntryPoint());
                    // Wait blocks, so the service counts as started only once StartAsync finishes,
                    // and a failure surfaces as an AggregateException.
                    s.WhenStarted(tc => tc.StartAsync().Wait());
                    s.WhenStopped(tc => tc.StopAsync());
                });

                x.RunAsLocalSystem();
                x.SetDescription("Lanmerel Keep Scanner Service to Provide interface between Scanners and Keep");
                x.SetDisplayName("Lanmerel Keep Scanner");
                x.SetServiceName("LanmerelScanner");
            });

            // Converts the TopshelfExitCode enum to its underlying numeric value for the process
            // exit code.
            var exitCode = (int)Convert.ChangeType(rc, rc.GetTypeCode());
            Environment.ExitCode = exitCode;
        }
    }
}
