using System;
using System.Web.Http;
using System.Web.Http.Dependencies;
using JsonConfig;
using Lanmerel.Keep.AwsClient;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.Origo;
using Lanmerel.Keep.WebApi.AutomapperConfig;
using Lanmerel.Keep.WebApi.OAuthProviders;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Security.Infrastructure;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;
using Owin;
using TinyIoC;
using AutoMapper;
using System.Net.Http.Formatting;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using System.Web.Hosting;

namespace Lanmerel.Keep.WebApi
{
    /// <summary>
    /// OWIN startup class; the host calls Configuration once to build the whole pipeline.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Starts as "localserver" and is replaced by the EC2 instance id only if the metadata
        /// lookup below succeeds.
        /// </summary>
        public static string ServerId = "localserver";
        public const string Env = "PROD";

        public static Microsoft.Owin.Security.OAuth.OAuthAuthorizationServerOptions OAuthOptions { get; set; }


        public void Configuration(IAppBuilder appBuilder)
        {
            // Held until a logger exists, because the Seq address for logging is itself part of
            // these settings.
            Exception configurationException = null;

            //get secrets and configuration from parameter store
            try
            {
                const string region = "us-east-1";
                AwsParameterStoreWrapper paramStore = new AwsParameterStoreWrapper();
                // With Env "PROD" this gives "/us-east-1/prod/api/settings".
                string path = $"/{region}/{Env.ToLower()}/api/settings";
                // Blocks, because Configuration is synchronous and everything below reads the
                // loaded settings.
                var parameter = paramStore.GetParameterAsStringAsync(region, path).GetAwaiter().GetResult();
                var userConfig = Config.ParseJson(parameter);
                Config.SetUserConfig(userConfig);
            }
            catch (Exception e)
            {
                configurationException = e;
            }

            //have to specifically add TLS 1.2 support. Nice that Microsoft puts all these in an enumerated type...
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // bootstrap the serilog logger, without access to origo yet
            string seqAddress = Config.Global.SeqAddress;
            // Built after the settings load so SeqAddress and TempLogProp come from them; the text
            // fallback covers a missing TempLogProp.
            Log.Logger = new LoggerConfiguration()
                .Enrich.WithProperty("MachineId", ServerId)
                .Enrich.WithProperty("Environment", Env)
                .Enrich.WithProperty("TempLogProp", (string)Config.Global.TempLogProp ?? "missing Temp Log Prop")
                .MinimumLevel.Debug()
                .WriteTo.Seq(seqAddress, apiKey: "SEQ_API_KEY")
                .CreateLogger();

            // if there is a config exception we didn't start logging yet, so log now that we have started
            if (configurationException != null)
                Log.Error(configurationException, "Failed to load settings.conf from AWS");

            var origoIdpUri = (string) Config.Global.OrigoIdPUri;
            Log.Information("{module} Found Origo Configuration: {origoIdpUri}", GetType().Name, origoIdpUri);

            // Now create a new serilog with instance id (EC2 metadata, http://169.254.169.254 on AWS, from the setting InstanceMetadataAddress)
            try
            {
                $"{(string)Config.Global.InstanceMetadataAddress}/latest/meta-data/instance-id".GetStringAsync().ContinueWith(t =>
                {
                    // The lookup is not awaited, so startup keeps logging with "localserver" until
                    // this runs; on failure the first logger stays.
                    if (t.IsCompleted && !t.IsFaulted && !t.IsCanceled)
                    {
                        // Unlike the first logger, this one sets no minimum level, so Serilog's
                        // default of Information applies and TempLogProp is dropped.
                        ServerId = t.Result;
                        //override the serilog with new instance id
                        Log.Logger = new LoggerConfiguration()
                            .Enrich.WithProperty("MachineId", t.Result)
                            .Enrich.WithProperty("Environment", Env)
                            .WriteTo.Seq(seqAddress, apiKey: "SEQ_API_KEY")
                            .CreateLogger();
                        Log.Information("Updated MachineId");
                    }
                });
            }
            catch (Exception)
            {
                // ignored
            }

            Log.Information("Configuring WebApi.");

            try
            {
                // OAuth middleware goes in before Web API so tokens are resolved before any
                // controller runs.
                ConfigureOAuth(appBuilder);
                // get the automapper configured telling it about all the profiles in the assembly
                var mapper = ConfigAutoMapper.Configure();

                //get the smtp Provider
                var providerTask = Repository.GetSmtpProvider();
                // Blocks; a failure surfaces as an AggregateException and lands in the catch
                // below.
                var smtpProvider = providerTask.Result;

                // The shared container; the Web API resolver below reads these registrations.
                var container = TinyIoCContainer.Current;
                // Register repositorys
                container.Register<IRepositoryFactory, RepositoryFactory>();
                container.Register<IRootRepository, RootRepository>();
                container.Register<IOrigo, OrigoMethods>();

                //determine if we should use the local SendMessage or aws SendMessage for email and SMS based on verification settings
                if (smtpProvider == "LocalSendMessage")
                    container.Register<ISendMessage, LocalSendMessage>();
                else
                    container.Register<ISendMessage, AwsSendMessage>();

                // Registered as an instance, so every resolve returns this same mapper.
                container.Register(mapper);

                //populate CredentialTypes and AccessTypes
                SystemRepo.Initialize().Wait();

                var config = new HttpConfiguration
                {
                    DependencyResolver = new TinyIocWebApiDependencyResolver(container),
                    IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.LocalOnly //detailed errors only for local requests, remote clients get a generic server error
                };
                config.Formatters.JsonFormatter.SerializerSettings.TypeNameHandling = TypeNameHandling.Objects;
                config.Formatters.JsonFormatter.SerializerSettings.SerializationBinder = new KnownTypesBinder();
                config.MapHttpAttributeRoutes(new CustomDirectRouteProvider());

                // CORS is registered ahead of Web API so cross-origin headers and preflights are
                // handled before routing.
                appBuilder.UseCors(CorsOptions.AllowAll);
                appBuilder.UseWebApi(config);

                // redis scaleout for SignalR server to server communication to web clients
                if (!string.IsNullOrEmpty(Config.Global.RedisServer))
                {
                    // Only when RedisServer is set; otherwise SignalR keeps messages in this
                    // process. It must precede MapSignalR.
                    GlobalHost.DependencyResolver.UseRedis(new RedisScaleoutConfiguration(Config.Global.RedisServer, Config.Global.RedisPort, string.IsNullOrEmpty(Config.Global.RedisPassword)?string.Empty:Config.Global.RedisPassword, "SignalR"));
                }

                var hubConfiguration = new HubConfiguration {EnableDetailedErrors = true};
                appBuilder.MapSignalR(hubConfiguration);

                HostingEnvironment.QueueBackgroundWorkItem(LagLoggerService.Run);

                // start the background tasks for Signalr notifiy of system events (bg begins before it has finished here)
                HostingEnvironment.QueueBackgroundWorkItem((new PollEventsForSignalR(mapper)).Run);

                //start occupancy processing background task
                HostingEnvironment.QueueBackgroundWorkItem(PollForOccupancyProcessing.Run);

                // hook up event triggered web hook handlers
                PollForWebHookProcessing.Mapper = mapper;
                // Both mappers are set before their loops are queued, so Run never starts without
                // one.
                PollForEventDestinationProcessing.Mapper = mapper;
                HostingEnvironment.QueueBackgroundWorkItem(PollForWebHookProcessing.Run);
                HostingEnvironment.QueueBackgroundWorkItem(PollForEventDestinationProcessing.Run);

                // hook up handlers for AWS alarm actions
                HostingEnvironment.QueueBackgroundWorkItem(PollForAwsAlarmActionProcessing.Run);
                
                //start background process for card used credit count and expiration
                HostingEnvironment.QueueBackgroundWorkItem(CardUsedProcessing.Run);

                Log.Information("WebApi Configured.");
            }
            catch (Exception e)
            {
                // The error is logged but not rethrown, so the host starts with whatever was
                // registered before the failure.
                Log.Fatal(e, "Unexpected error in Web Startup");
            }
        }


        public void ConfigureOAuth(IAppBuilder app)
        {
            // Issues tokens at /token that expire one day after issue.
            OAuthOptions = new OAuthAuthorizationServerOptions
            {
                AllowInsecureHttp = true,
                TokenEndpointPath = new PathString("/token"),
                AccessTokenExpireTimeSpan = TimeSpan.FromDays(1),
                Provider = new SimpleAuthorizationServerProvider(),
                RefreshTokenProvider = new SimpleRefreshTokenProvider()
            };

            // The authorization server is added before bearer authentication, matching the
            // pipeline order Web API relies on.
            app.UseOAuthAuthorizationServer(OAuthOptions);
            app.UseOAuthBearerAuthentication(new OAuthBearerAuthenticationOptions
            {
                Provider = new ApplicationOAuthBearerAuthenticationProvider()
            });
        }
    }
}
