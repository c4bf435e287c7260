/*
 * Starts the scanner service by setting up rolling file logging, logging into the web API, loading
 * the current instance, the scanner app and that app's event types into static properties, and
 * then starting the change listener. The shared cancellation source links the background token
 * refresh loop to StopAsync: cancelling it ends the loop and cuts its waits short. Because the
 * state is static, the whole process shares one client, root folder, app and event list.
 */
using Lanmerel.Keep.Scanner.Helpers;
using Serilog;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using JsonConfig;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmerel.Keep.Scanner
{
    public class EntryPoint
    {
        /// <summary>
        /// Static, so one source serves the whole process; StopAsync cancels it, which both exits
        /// RefreshTokenLoop and wakes any WaitOne it is blocked in.
        /// </summary>
        public static CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        public static Client WebClient { get; set; }

        public static FolderInfo Root { get; set; }

        public static IEnumerable<EventTypeInfo> Events { get; set; }

        public static AppInfo ScannerApp { get; set; }

        public EntryPoint()
        {
            // Writes one log file per date under CommonApplicationData\Lanmerel\logs, named like
            // scanner-{Date}.log, each up to 1,000,000 bytes, with two files retained.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .WriteTo.RollingFile(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        @"Lanmerel\logs\scanner") + "-{Date}.log",
                    outputTemplate:
                    "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1000000, retainedFileCountLimit:2)
                .CreateLogger();
        }

        public async Task StartAsync()
        {
            WebClient = new Client(LocalConfig.ApiUrl);

            // Five attempts with no delay between them. A refused login throws into the catch
            // below, so it counts as a failed attempt like any other error; on the fifth attempt
            // (i == 4) the exception reaches the caller.
            for (var i = 0; i < 5; i++)
            {
                try
                {
                    var loginResult = await WebClient.LoginAsync(LocalConfig.InstanceName,
                        LocalConfig.Username, LocalConfig.Password);

                    if (loginResult.Item1)
                    {
                        Serilog.Log.Information(
                            "Lanmerel Scanner Service Successfully Connected to Web Api");

                        // Order matters: the app lookup needs Root, and the event type query needs
                        // ScannerApp.
                        Root = await WebClient.GetCurrentInstanceAsync();
                        ScannerApp = await WebClient.GetAppByApiKeyAsync(Root, "LanmerelScanner");
                        Events = await WebClient.GetEventTypesAsync(ScannerApp);

                        // Not awaited, so the refresh loop runs in the background; it catches its
                        // own errors and stops only through cancellation.
                        Task.Run(() => RefreshTokenLoop());

                        // Awaited inside the try, so if the listener fails to start, the whole
                        // login and lookup sequence runs again on the next attempt.
                        await Scanner.StartChangesListener();
                        break;
                    }

                    Serilog.Log.Error("Cannot connect to Web Api, {error} {message}", loginResult.Item2,
                        loginResult.Item3);


                    throw new Exception(string.Format("Cannot connect to Web Api, {0} {1} ",
                        loginResult.Item2,
                        loginResult.Item3));
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Cannot connect to Web Api");

                    if (i == 4)
                    {
                        throw;
                    }
                }
            }
        }

        public void StopAsync()
        {
            // Cancelling first stops the refresh loop before the listener and scanning are shut
            // down; errors from StopScanning are ignored so stopping still completes.
            CancellationTokenSource.Cancel();
            Scanner.StopChangesSubscriberAsync();

            try
            {
                ScannerWrapper.StopScanning();
            }
            catch (Exception)
            {
                //ignore
            }
        }

        private async Task RefreshTokenLoop()
        {
            while (!CancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // Time to wait before refreshing, which is the token lifetime left minus one
                    // hour. A token expiring in 90 minutes gives a 30 minute wait; one expiring in
                    // 45 minutes gives −15 minutes, so it is refreshed at once.
                    var timer = WebClient.TokenResponse.ExpiresUtc
                        .Subtract(DateTime.UtcNow) - TimeSpan.FromMinutes(60);

                    if (timer < TimeSpan.Zero)
                    {
                        try
                        {
                            await WebClient.RefreshAsync();
                        }
                        catch (FailedOutcomeException ex)
                            when (ex.HttpStatus == HttpStatusCode.BadRequest)
                        {
                            // A BadRequest on refresh falls back to a full login, using
                            // Config.Global credentials rather than the LocalConfig ones used at
                            // startup.
                            await WebClient.LoginAsync(Config.Global.InstanceName,
                                Config.Global.Username, Config.Global.Password);
                        }

                        // Pause before the loop recalculates from the new expiry; returns early
                        // when the token source is cancelled.
                        CancellationTokenSource.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(15));
                    }
                    else
                    {

                        if (timer > TimeSpan.MaxValue)
                        {
                            timer = TimeSpan.MaxValue;
                        }

                        // WaitOne returns false when the wait runs out and true when cancelled, so
                        // the refresh runs only after a full wait.
                        if (!CancellationTokenSource.Token.WaitHandle.WaitOne(timer))
                        {
                            try
                            {
                                await WebClient.RefreshAsync();
                            }
                            catch (FailedOutcomeException ex)
                                when (ex.HttpStatus == HttpStatusCode.BadRequest)
                            {
                                await WebClient.LoginAsync(Config.Global.InstanceName,
                                    Config.Global.Username, Config.Global.Password);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a failed fallback login, is logged, and the loop
                    // works out the wait again after the pause.
                    Serilog.Log.Error(ex,
                        "Lanmerel Scanner Service Failed to Refresh Token Response");

                    // Pause before the next attempt; returns early when the token source is cancelled.
                    CancellationTokenSource.Token.WaitHandle.WaitOne(TimeSpan.FromMinutes(1));
                }
            }
        }
    }
}
