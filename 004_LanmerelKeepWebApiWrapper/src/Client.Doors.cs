/*
 * Wraps a REST API over HTTP with Flurl, all requests going through one FlurlClient that the
 * constructor sets up with identifying headers and a Newtonsoft serializer that writes and reads
 * type names, with ModelTypeBinder deciding which names may be read back. Most resource methods
 * find the single link with a given relation on a model object and pass the object's Href plus
 * that link as path segments to the class's shared Get, Post, Put and Delete helpers. A few
 * methods build the URL from BaseAddress themselves and rewrap any FlurlHttpException as a
 * FailedOutcomeException carrying the method's name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using System;
using Lanmerel.Keep.WebApi.Model;
using Flurl.Http.Configuration;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    public partial class Client
    {
        /// <summary>
        /// Each instance gets a fresh GUID as DeviceId, so two Client objects present themselves as
        /// different devices. The headers are set from the values held at construction, so
        /// assigning DeviceId or ClientAppId later does not change what is sent.
        /// </summary>
        public Client(string baseAddress, string clientAppId = null, string userAgent = null)
        {
            BaseAddress = baseAddress;
            DeviceId = Guid.NewGuid().ToString();
            ClientAppId = clientAppId;
            // A null, empty or whitespace-only userAgent counts as absent in both branches, and a
            // default built from this assembly's version is used instead; if reading the version
            // throws, the DEFAULT_USER_AGENT constant is used.
            try
            {
                UserAgent =
                    string.IsNullOrWhiteSpace(userAgent) ? $"ContosoAccessControlWrapper/{Assembly.GetExecutingAssembly().GetName().Version}" : userAgent;
            }
            catch (Exception)
            {
                // GetExecutingAssembly maybe not supported
                UserAgent =
                    string.IsNullOrWhiteSpace(userAgent) ? DEFAULT_USER_AGENT : userAgent;
            }

            // TypeNameHandling.Objects makes the serializer emit and honour type names on objects,
            // so incoming JSON can pick the concrete type; the binder set below is what limits
            // that choice.
            var serializerSettings = new Newtonsoft.Json.JsonSerializerSettings() { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects };
            Newtonsoft.Json.Serialization.ISerializationBinder binder = new Newtonsoft.Json.Serialization.DefaultSerializationBinder();
            // The core library is named "mscorlib" on .NET Framework, and in that case
            // NetCoreSerializationBinder replaces the default binder; either binder is then
            // wrapped in ModelTypeBinder.
            if (typeof(object).Assembly.GetName().Name == "mscorlib")
            {
                binder = new NetCoreSerializationBinder();
            }
            serializerSettings.SerializationBinder = new ModelTypeBinder(binder);
            FlurlClient = new FlurlClient();
            // Configuring the serializer on the client, rather than per request, applies these
            // settings to every call made through FlurlClient.
            FlurlClient.Configure((x) => { x.JsonSerializer = new NewtonsoftJsonSerializer(serializerSettings); });

            FlurlClient.WithHeader("User-Agent", UserAgent);
            FlurlClient.WithHeader("Keep-DeviceId", DeviceId);
            // Only IsNullOrEmpty is checked here, so a whitespace-only app id is still sent as a
            // header.
            if (!string.IsNullOrEmpty(clientAppId))
                FlurlClient.WithHeader("Keep-AppId", clientAppId);
        }

        /// <summary>
        /// CallCount, CallElapsed and BytesTransferred only read their backing fields; nothing in
        /// this class writes them.
        /// </summary>
        public long CallCount => _callCount;

        public long CallElapsed => _callElapsed;

        public long BytesTransferred => _bytesTransferred;

        public string ClientAppId { get; set; }
        
        /// <summary>
        /// Chaining to the main constructor first means headers and the serializer are configured
        /// before the cached token is stored.
        /// </summary>
        public Client(string baseAddress, OAuthModel.TokenResponse cachedToken, string clientAppId = null, string userAgent = null) : this(baseAddress, clientAppId, userAgent)
        {
            TokenResponse = cachedToken;
        }

        public string DeviceId { get; set; }

        public string BaseAddress { get; }

        public FlurlClient FlurlClient { get; }

        public string UserAgent { get; }

        #region SysInfo

        /// <summary>
        /// The path is given as separate segments, so the request goes to the base address followed
        /// by api/sysinfo.
        /// </summary>
        public async Task<SysInfo> GetSysInfo()
        {
            return await Get<SysInfo>("api", "sysinfo");
        }

        public async Task<DateTime> GetSysDateTime()
        {
            return await Get<DateTime>("api", "sysinfo", "datetime");
        }

        public async Task<IEnumerable<HgEventTriggerItem>> GetHgEventTriggersAsync()
        {
            return await Get<IEnumerable<HgEventTriggerItem>>("api", "sysinfo", "hgeventtriggers");
        }
        #endregion

        #region SMTP Settings

        public async Task<SmtpSettings> GetSmtpSettingsAsync()
        {
            return await Get<SmtpSettings>("api", "smtpsettings");
        }

        public async Task SetSmtpSettingsAsync(SmtpSettings settings)
        {
            await Put(settings, "api", "smtpsettings");
        }
        /// <summary>
        /// The body is an empty string; the final segment, not the body, selects the SMTP mode, as
        /// in SetSmtpToLocalAsync.
        /// </summary>
        public async Task SetSmtpToAwsAsync()
        {
            await Put(string.Empty, "api", "smtpsettings", "useaws");
        }

        public async Task SetSmtpToLocalAsync()
        {
            await Put(string.Empty, "api", "smtpsettings", "uselocal");
        }
        #endregion

        #region CustomEvent Destinations
        public async Task<IEnumerable<CustomEventDestinationInfo>> GetCustomEventDestinationsAsync(FolderInfo folder)
        {
            // Single throws InvalidOperationException when the folder has no link with this
            // relation, or more than one, so a folder lacking the link fails before any request is
            // sent; the link is cast to string to form the path segment.
            return await Get<IEnumerable<CustomEventDestinationInfo>>(folder.Href, (string)folder.Links.Single(x => x.Relation == "CustomEventDestinations"));
        }

        public async Task<CustomEventDestinationInfo> AddCustomEventDestinationAsync(FolderInfo folder, CustomEventDestinationInfo CustomEventDestination)
        {
            return await Post(CustomEventDestination, folder.Href, (string)folder.Links.Single(x => x.Relation == "CustomEventDestinations"));
        }

        public async Task UpdateCustomEventDestinationAsync(CustomEventDestinationInfo CustomEventDestination)
        {
            // Unlike the door and door group updates, the target Href is passed explicitly here.
            await Put(CustomEventDestination, CustomEventDestination.Href);
        }

        public async Task DeleteCustomEventDestinationAsync(CustomEventDestinationInfo CustomEventDestination)
        {
            await Delete(CustomEventDestination);
        }

        #endregion


        #region DoorGroups

        public async Task<IEnumerable<DoorGroupInfo>> GetDoorGroupsAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<DoorGroupInfo>>(folder.Href, (string)folder.Links.Single(x => x.Relation == "DoorGroups"));
        }

        public async Task<DoorGroupInfo> AddDoorGroupAsync(FolderInfo folder, DoorGroupInfo item)
        {
            return await Post(item, folder.Href, (string)folder.Links.Single(x => x.Relation == "DoorGroups"));
        }

        public async Task UpdateDoorGroupAsync(DoorGroupInfo item)
        {
            await Put(item);
        }

        public async Task DeleteDoorGroupAsync(DoorGroupInfo item)
        {
            await Delete(item);
        }

        #endregion

        #region Doors

        public async Task<IEnumerable<DoorInfo>> GetDoorsAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<DoorInfo>>(folder.Href, (string)folder.Links.Single(x => x.Relation == "Doors"));
        }

        public async Task<DoorInfo> AddDoorAsync(FolderInfo folder, DoorInfo item)
        {
            return await Post(item, folder.Href, (string)folder.Links.Single(x => x.Relation == "Doors"));
        }

        public async Task UpdateDoorAsync(DoorInfo item)
        {
            await Put(item);
        }

        public async Task DeleteDoorAsync(DoorInfo item)
        {
            await Delete(item);
        }

        #endregion

        #region Downstream

        public async Task<IEnumerable<DownstreamInfo>> GetDownstreamForControllerAsync(ControllerInfo controller)
        {
            return await Get<IEnumerable<DownstreamInfo>>(controller.Href, (string)controller.Links.Single(x => x.Relation == "Downstream"));
        }
        
     
        /// <summary>
        /// The generic parameter lets a caller pass a subtype of DownstreamInfo and get the same
        /// subtype back from Post.
        /// </summary>
        public async Task<T> AddDownstreamToController<T>(ControllerInfo controller, T downstreamInfo) where T : DownstreamInfo
        {
            return await Post(downstreamInfo, controller.Href, (string)controller.Links.Single(x => x.Relation == "Downstream"));
        }

        public async Task UpdateDownstreamAsync(DownstreamInfo downstream)
        {
            await Put(downstream);
        }

        public async Task DeleteDownstreamAsync(DownstreamInfo downstream)
        {
            await Delete(downstream);
        }

        public async Task SetVersionForDownstreamAsync(DownstreamInfo downstream, string version)
        {
            // The version string itself is the request body, sent to the downstream's Version
            // link.
            await Put(version, downstream.Href, (string)downstream.Links.Single(x => x.Relation == "Version"));
        }

        public async Task UpdateDownstreamStatusAsync(DorveviaDownstreamInfo downstream, DownstreamStatusItem status)
        {
            // Status items are written to the downstream's Status link rather than to the
            // downstream itself.
            await Put(status, downstream.Href, (string)downstream.Links.Single(l => l.Relation == "Status"));
        }

        #endregion

        #region Elevator Access Levels
        public async Task<IEnumerable<ElevatorAccessLevelInfo>> GetElevatorAccessLevelsAsync(FolderInfo folder)
        {
            return await Get<IEnumerable<ElevatorAccessLevelInfo>>(folder.Href, (string)folder.Links.Single(x => x.Relation == "ElevatorAccessLevels"));
        }

        public async Task<ElevatorAccessLevelInfo> AddElevatorAccessLevelAsync(FolderInfo folder, ElevatorAccessLevelInfo item)
        {
            return await Post(item, folder.Href, (string)folder.Links.Single(x => x.Relation == "ElevatorAccessLevels"));
        }

        public async Task UpdateElevatorAccessLevelAsync(ElevatorAccessLevelInfo item)
        {
            await Put(item);
        }

        public async Task DeleteElevatorAccessLevelAsync(ElevatorAccessLevelInfo item)
        {
            await Delete(item);
        }
        #endregion

        #region Local Areas

        public async Task<LocalAreaInfo> AddLocalAreaToControllerAsync(ControllerInfo controller, LocalAreaInfo localArea)
        {
            return await Post(localArea, controller.Href, (string)controller.Links.Single(l => l.Relation == "LocalAreas"));
        }

        public async Task ClearPeopleFromLocalAreaAsync(LocalAreaInfo localArea)
        {
            // The explicit object type argument is needed because a bare null gives the compiler
            // no type to infer; the request carries a null body to the area's Clear link.
            await Put<object>(null, localArea.Href, (string)localArea.Links.Single(l => l.Relation == "Clear"));
        }

        public async Task<IEnumerable<PersonInfo>> GetPeopleInLocalAreaAsync(LocalAreaInfo localArea)
        {
            return await Get<IEnumerable<PersonInfo>>(localArea.Href, (string)localArea.Links.Single(l => l.Relation == "People"));
        }

        public async Task DeleteLocalAreaAsync(LocalAreaInfo localArea)
        {
            await Delete(localArea);
        }

        public async Task UpdateLocalAreaAsync(LocalAreaInfo localArea)
        {
            await Put(localArea);
        }

        /// <summary>
        /// Flurl is used directly here so the direction can be added as a query parameter.
        /// </summary>
        public async Task AddReaderToLocalAreaAsync(LocalAreaInfo localArea, DorveviaReaderInfo reader, LocalAreaReaderDirections direction)
        {
            try
            {
                // For an area whose Href is a and whose Readers link is r, this sends PUT
                // {BaseAddress}/a/r?direction={enum name} with the reader's Href as a JSON string
                // body.
                await BaseAddress
                    .AppendPathSegment(localArea.Href)
                    .AppendPathSegment(localArea.Links.Single(l => l.Relation == "Readers"))
                    .SetQueryParam("direction", direction.ToString())
                    .WithClient(FlurlClient)
                    .PutJsonAsync(reader.Href);
            }
            catch (FlurlHttpException ex)
            {
                // The original Flurl exception is kept as the inner cause; the second argument is
                // passed as null.
                throw new FailedOutcomeException(ex, null, nameof(AddReaderToLocalAreaAsync));
            }
        }

        public async Task RemoveReaderFromLocalAreaAsync(LocalAreaInfo localArea, ObjectLinkItem readerLink)
        {
            try
            {
                // The reader is addressed by its LinkedObjectKey as a further path segment under
                // the area's Readers link, giving DELETE {BaseAddress}/{area Href}/{Readers
                // link}/{key}.
                await BaseAddress
                    .AppendPathSegment(localArea.Href)
                    .AppendPathSegment(localArea.Links.Single(l => l.Relation == "Readers"))
                    .AppendPathSegment(readerLink.LinkedObjectKey)
                    .WithClient(FlurlClient)
                    .DeleteAsync();
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(RemoveReaderFromLocalAreaAsync));
            }
        }

        #endregion

        #region Controllers

        public async Task SetControllerPackage(DorveviaControllerInfo controller, ControllerPackage package)
        {
            // Only Ep4502Info and Lp4502Info instances pass; any other controller type throws
            // ArgumentException before any request is made.
            if (controller is Ep4502Info || controller is Lp4502Info)
            {
                try
                {
                    // The package goes as the JSON body of a PUT to the controller's
                    // controllerpackages path, which is built from a fixed segment rather than
                    // from a link.
                    await BaseAddress
                        .AppendPathSegment(controller.Href)
                        .AppendPathSegment("controllerpackages")
                        .WithClient(FlurlClient)
                        .PutJsonAsync(package);
                }
                catch (FlurlHttpException ex)
                {
                    throw new FailedOutcomeException(ex, null, nameof(SetControllerPackage));
                }
            }
            else
            {
                throw new ArgumentException("Only Ep4502 or Lp4502 controllers support installing a controller package", nameof(controller));
            }
        }

        public async Task RemoveControllerPackage(DorveviaControllerInfo controller, string packageName)
        {
            if (controller is Ep4502Info || controller is Lp4502Info)
            {
                try
                {
                    // The package is addressed by name under controllerpackages, so packageName
                    // becomes a raw path segment.
                    await BaseAddress
                        .AppendPathSegment(controller.Href)
                        .AppendPathSegment("controllerpackages")
                        .AppendPathSegment(packageName)
                        .WithClient(FlurlClient)
                        .DeleteAsync();
                }
                catch (FlurlHttpException ex)
                {
                    throw new FailedOutcomeException(ex, null, nameof(RemoveControllerPackage));
                }
            }
            else
            {
                throw new ArgumentException("Only Ep4502 or Lp4502 controllers support installing a controller package", nameof(controller));
            }
        }

        public async Task ChangeControllerTypeAsync(DorveviaControllerInfo controller, string newPrefix)
        {
            try
            {
                // The new prefix is sent as a JSON string to the controller's type path; unlike
                // the package methods there is no check on the controller's type.
                await BaseAddress
                    .AppendPathSegment(controller.Href)
                    .AppendPathSegment("type")
                    .WithClient(FlurlClient)
                    .PutJsonAsync(newPrefix);
            }
            catch (FlurlHttpException ex)
            {
                throw new FailedOutcomeException(ex, null, nameof(ChangeControllerTypeAsync));
            }
        }

        public async Task UpdateControllerLastPingAsync(ControllerInfo item)
        {
            // An EmptyBody object is sent because the PUT to lastping carries no data of its own.
            await Put(new EmptyBody(), item.Href, "lastping");
        }

        #endregion

        #region CronJobs

        public async Task<IEnumerable<CronJobInfo>> GetCronJobsAsync(InstanceInfo instance)
        {
            return await Get<IEnumerable<CronJobInfo>>(instance.Href, (string)instance.Links.Single(x => x.Relation == "CronJobs"));
        }

        public async Task<CronJobInfo> AddCronJobAsync(InstanceInfo instance, CronJobInfo cronJob)
        {
            return await Post(cronJob, instance.Href, (string)instance.Links.Single(x => x.Relation == "CronJobs"));
        }

        public async Task UpdateCronJobAsync(CronJobInfo cronJob)
        {
            await Put(cronJob);
        }

        public async Task DeleteCronJobAsync(CronJobInfo cronJob)
        {
            await Delete(cronJob);
        }

        public async Task<IEnumerable<CronJobInfo>> GetCurrentCronJobsAsync(InstanceInfo instance, bool isPrivate = false)
        {
            // Same CronJobs link as GetCronJobsAsync with a trailing current segment, and
            // isPrivate is sent as request parameters through IsPrivateParams.
            return await GetWithParams<IEnumerable<CronJobInfo>>(new IsPrivateParams<bool>(isPrivate), instance.Href, (string)instance.Links.Single(x => x.Relation == "CronJobs"), "current");
        }

        public async Task SetNextCronJobRunAsync(CronJobInfo cronJob)
        {
            // Like UpdateControllerLastPingAsync, this PUTs an EmptyBody to a fixed segment under
            // the item's Href.
            await Put(new EmptyBody(), cronJob.Href, "setnextrun");
        }

        #endregion

        /// <summary>
        /// Gatekeeper for type names read from JSON: the inner binder resolves the name and this
        /// class rejects types outside an allowed set, while names are written exactly as the inner
        /// binder produces them.
        /// </summary>
        internal class ModelTypeBinder : Newtonsoft.Json.Serialization.ISerializationBinder
        {
            private readonly Newtonsoft.Json.Serialization.ISerializationBinder _inner;

            public ModelTypeBinder(Newtonsoft.Json.Serialization.ISerializationBinder inner)
            {
                _inner = inner;
            }

            public Type BindToType(string assemblyName, string typeName)
            {
                var type = _inner.BindToType(assemblyName, typeName);
                // A name that resolves to nothing is rejected the same way as a disallowed type,
                // with a JsonSerializationException naming it.
                if (type == null || !IsAllowed(type))
                    throw new Newtonsoft.Json.JsonSerializationException($"Type '{typeName}' is not allowed.");
                return type;
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                _inner.BindToName(serializedType, out assemblyName, out typeName);
            }

            /// <summary>
            /// Arrays are judged by their element type, and generic types need the
            /// System.Collections.Generic namespace plus allowed arguments at every level. For
            /// example, int[] passes via int, Dictionary&lt;string, int&gt; passes via string and
            /// int, but List&lt;object&gt;, DateTime and Nullable&lt;int&gt; fail unless the type
            /// comes from the model assembly that holds SysInfo.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.Assembly == typeof(SysInfo).Assembly || type.IsPrimitive || type == typeof(string))
                    return true;
                return type.IsGenericType && type.Namespace == "System.Collections.Generic"
                    && type.GetGenericArguments().All(IsAllowed);
            }
        }
    }
}
