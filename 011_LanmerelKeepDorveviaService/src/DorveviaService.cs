/*
 * Runs as a Windows service that configures Serilog to write to Seq and starts EntryPoint
 * listening with one shared cancellation token. On stop or shutdown it cancels that token, waits
 * for the state machines and then flushes the logs. Logging begins with a random GUID as MachineId
 * and is rebuilt with the text fetched from the metadata URL once that request completes.
 */
using System;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Flurl;
using Flurl.Http;
using Serilog;

namespace Lanmerel.Keep.Dorvevia.Service
{
    public class DorveviaService : ServiceBase
    {
        public DorveviaService()
        {
            ServicePointManager.DefaultConnectionLimit = 10;
            // Lets the service control manager call OnShutdown when the system shuts down.
            CanShutdown = true;
            InitializeComponent();
            TokenSource = new CancellationTokenSource();
        }

        private CancellationTokenSource TokenSource { get; set; }

        protected override void OnStart(string[] args)
        {
            var envIfEc2 = "PROD";
            // A random GUID serves as MachineId until the metadata response replaces the logger,
            // so early log lines carry it.
            var provisionalMachineId = Guid.NewGuid().ToString();


            Log.Logger = new LoggerConfiguration().Enrich.With(new Serilog.Enrichers.MachineNameEnricher())
                .Enrich.WithProperty("MachineId", provisionalMachineId)
                .Enrich.WithProperty("Environment", envIfEc2)
                .WriteTo.Seq(LocalConfig.LogsUrl, apiKey: LocalConfig.LogsApiKey)
                .CreateLogger();

            Log.Information("Starting Dorvevia Service with MQTT Support");

            try
            {
                var ec2MetadataEndpoint = LocalConfig.MetadataUrl ?? "http://169.254.169.254/latest/meta-data/instance-id";
                // The request is not awaited, so OnStart goes on at once and the logger is swapped
                // later.
                ec2MetadataEndpoint.GetStringAsync().ContinueWith(t =>
                {
                    if (t.IsCompleted)
                    {
                        Log.Logger = new LoggerConfiguration().Enrich.With(new Serilog.Enrichers.MachineNameEnricher())
                            .Enrich.WithProperty("MachineId", t.Result)
                            .Enrich.WithProperty("Environment", envIfEc2)
                            .WriteTo.Seq(LocalConfig.LogsUrl, apiKey: LocalConfig.LogsApiKey)
                            .CreateLogger();
                    }
                });
            }
            catch (Exception) { }
            

            // Reading Result blocks until StartListening reports, so OnStart does not return
            // before listening has started or failed.
            var task = EntryPoint.StartListening(TokenSource.Token);
            if (!task.Result)
            {
                // A failed start sets a nonzero exit code and cancels the token before stopping,
                // and the throw fails the start.
                ExitCode = 13816;
                TokenSource.Cancel();
                Stop();
                throw new Exception((typeof(EntryPoint).ToString()));
            }


            Log.Information("Host Communication Service Version {version} Started", Assembly.GetExecutingAssembly().GetName().Version);
        }

        protected override void OnStop()
        {
            TokenSource.Cancel();
            // Asks for two more minutes (120000 ms), because waiting on the state machines may
            // block.
            RequestAdditionalTime(120000);
            EntryPoint.WaitOnAllStateMachines();
            // Flushing after the wait lets the state machines' final log lines reach Seq.
            Log.CloseAndFlush();
            base.OnStop();
        }

        protected override void OnShutdown()
        {
            // Runs the same sequence as OnStop, for system shutdown.
            TokenSource.Cancel();
            RequestAdditionalTime(120000);
            EntryPoint.WaitOnAllStateMachines();
            Log.CloseAndFlush();
            base.OnShutdown();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "DorveviaService";
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
    }
}
