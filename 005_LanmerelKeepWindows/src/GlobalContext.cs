using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Lanmerel.Keep.WebApi.EventSubscriberWrapper;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Lanmerel.Keep.Windows.Contracts.VideoPlayer;
using Lanmerel.Keep.Windows.Properties;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The client's shared state: the Web API client and its session (login, token refresh, the
    /// event subscriber), the current folder and user, the folders, rights, licences and favourites
    /// loaded at login, the user's settings, and helpers the views and view models share.
    /// </summary>
    public static partial class GlobalContext
    {
        public const string USER_AGENT = "Lanmerel.Keep.Windows";

        /// <summary>
        /// The URL scheme an identity provider's sign-in page hands its token back through.
        /// </summary>
        private const string URL_SCHEME = "lanmerelkeep";

        /// <summary>
        /// How often (ms) hardware is expected to ping; a later last ping counts as offline.
        /// </summary>
        public const int CHECK_LAST_PING_INTERVAL = 300000;

        public static string ServerAddress { get; set; }

        public static Client Client { get; private set; }

        public static MainView MainView { get; set; }

        public static string[] StartUpArguments { get; set; } = new string[0];

        public static FolderInfo CurrentFolder { get; set; }

        public static UserInfo CurrentUser { get; set; }

        public static InstanceInfo RootInstance { get; private set; }

        public static string FullUsername => CurrentUser?.CommonName;

        public static bool HasUpdate { get; set; }

        public static bool IsSSO { get; private set; }

        /// <summary>
        /// The event publisher runs over MQTT instead of SignalR (a server flag).
        /// </summary>
        public static bool IsUsingMqtt { get; private set; }

        /// <summary>
        /// Set when the MEF video plug-ins could not be loaded; the login dialog then asks to shut down.
        /// </summary>
        public static bool IsMefNotLoaded { get; set; }

        public static string ThemeName { get; set; } = Windows.UserSettings.Default.Theme;

        public static VideoPlayerViewModel VideoPlayer { get; set; }

        public static IEnumerable<IVideoPlayerPlugin> VideoPlayerPlugins { get; set; } = new IVideoPlayerPlugin[0];

        public static ObservableCollection<ErrorLog> ErrorLogs { get; } = new ObservableCollection<ErrorLog>();

        public static IEnumerable<FolderInfo> Folders { get; private set; } = new FolderInfo[0];

        public static List<BaseInfo> Favorites { get; private set; } = new List<BaseInfo>();

        public static ObservableCollection<VerifytRightsResponse> OperationRights { get; private set; } = new ObservableCollection<VerifytRightsResponse>();

        public static ObservableCollection<string> AvailableTags { get; } = new ObservableCollection<string>();

        public static UserSettingsModel UserSettings { get; private set; } = new UserSettingsModel();

        private static Dictionary<string, LicenseRequestModel> Licenses { get; set; } = new Dictionary<string, LicenseRequestModel>();

        private static CancellationTokenSource TokenLoop { get; set; }

        private static Subscriber EventSubscriber { get; set; }

        #region Login and session

        /// <summary>
        /// Signs in with a password (and a one-time password when asked). Item1 tells whether a
        /// token was issued; Item2 and Item3 carry the server's error and its description.
        /// </summary>
        public static async Task<Tuple<bool, string, string>> LoginAsync(string instance, string username, string password,
            string newPassword = null, string oneTimePassword = null, bool sendOneTimePassword = false)
        {
            Client = new Client(ServerAddress, null, USER_AGENT);
            var result = await Client.LoginAsync(instance, username, password, newPassword, oneTimePassword, sendOneTimePassword);
            if (result.Item1)
            {
                IsSSO = false;
                await StartSessionAsync();
            }
            return result;
        }

        /// <summary>
        /// Signs in with the token an identity provider handed back through the URL scheme.
        /// </summary>
        public static async Task<bool> LoginIdpAsync(IdpToken idpToken)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(idpToken.ApiAddress))
                    ServerAddress = idpToken.ApiAddress;
                Client = new Client(ServerAddress, idpToken, null, USER_AGENT);
                IsSSO = true;
                await StartSessionAsync();
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(GlobalContext), nameof(LoginIdpAsync));
                return false;
            }
        }

        /// <summary>
        /// Signs in with the token a QR code login delivered for the given server.
        /// </summary>
        public static async Task<bool> LogQRAsync(string address, WebApi.Wrapper.OAuthModel.TokenResponse tokenResponse)
        {
            if (tokenResponse == null)
                return false;
            try
            {
                ServerAddress = address ?? ServerAddress;
                Client = new Client(ServerAddress, tokenResponse, null, USER_AGENT);
                IsSSO = false;
                await StartSessionAsync();
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(GlobalContext), nameof(LogQRAsync));
                return false;
            }
        }

        /// <summary>
        /// After a token is issued: reads the current user, the root instance, the server's flags,
        /// the user's settings and rights, starts the token refresh loop and connects to the event publisher.
        /// </summary>
        private static async Task StartSessionAsync()
        {
            CurrentUser = await Client.GetCurrentUserAsync();
            RootInstance = await Client.GetCurrentInstanceAsync();
            CurrentFolder = RootInstance;
            var sysInfo = await Client.GetSysInfo();
            IsUsingMqtt = sysInfo.EventPublisherUrl?.StartsWith("mqtt", StringComparison.OrdinalIgnoreCase) == true;
            UserSettings = await LoadUserSettings() ?? new UserSettingsModel();
            await LoadOperationRights();
            await LoadEventTypes();
            StartTokenLoop();
            await ConnectToEventPublisher();
        }

        /// <summary>
        /// Keeps the session alive: each refresh is made two minutes before the token expires.
        /// </summary>
        private static void StartTokenLoop()
        {
            StopTokenLoop();
            var loop = TokenLoop = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (!loop.IsCancellationRequested)
                {
                    try
                    {
                        var refreshTime = Client.TokenResponse.ExpiresUtc.Subtract(DateTime.UtcNow) - TimeSpan.FromMinutes(2);
                        if (refreshTime < TimeSpan.Zero)
                        {
                            await Client.RefreshAsync();
                            continue;
                        }
                        if (refreshTime.TotalMilliseconds > int.MaxValue)
                            refreshTime = TimeSpan.FromMilliseconds(int.MaxValue);
                        if (!loop.Token.WaitHandle.WaitOne(refreshTime))
                            await Client.RefreshAsync();
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex, nameof(GlobalContext), nameof(StartTokenLoop));
                        loop.Token.WaitHandle.WaitOne(TimeSpan.FromMinutes(2));
                    }
                }
            });
        }

        public static void StopTokenLoop()
        {
            TokenLoop?.Cancel();
            TokenLoop = null;
        }

        /// <summary>
        /// Connects to the server's EventsHub; every event is passed on as an EventMessageReceived message.
        /// </summary>
        private static async Task ConnectToEventPublisher()
        {
            DisconnectFromEventPublisher();
            EventSubscriber = new Subscriber(Client);
            EventSubscriber.ReceiveEventData += (sender, e) =>
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                    Messenger.Default.Send(new EventMessageReceived { Data = e.Data })));
                return Task.CompletedTask;
            };
            await EventSubscriber.ConnectForSignalAsync("EventsHub", RootInstance?.Key, null);
        }

        public static void DisconnectFromEventPublisher()
        {
            try
            {
                EventSubscriber?.DisconnectFromSignal(TimeSpan.FromSeconds(5));
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(GlobalContext), nameof(DisconnectFromEventPublisher));
            }
            EventSubscriber = null;
        }

        /// <summary>
        /// Registers the URL scheme for the current user, so an identity provider's page can hand
        /// its token back to this program.
        /// </summary>
        public static void RegisterScheme()
        {
            try
            {
                var exe = Process.GetCurrentProcess().MainModule.FileName;
                using (var key = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{URL_SCHEME}"))
                {
                    key.SetValue(string.Empty, $"URL:{URL_SCHEME}");
                    key.SetValue("URL Protocol", string.Empty);
                    using (var command = key.CreateSubKey(@"shell\open\command"))
                        command.SetValue(string.Empty, $"\"{exe}\" \"%1\"");
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(GlobalContext), nameof(RegisterScheme));
            }
        }

        /// <summary>
        /// Reads the IdP token from a start argument of the form lanmerelkeep://login?token=JSON;
        /// null when there is none.
        /// </summary>
        public static IdpToken ParseIdpToken(string[] arguments)
        {
            var argument = arguments?.FirstOrDefault(x => x.StartsWith(URL_SCHEME + "://", StringComparison.OrdinalIgnoreCase));
            if (argument == null)
                return null;
            try
            {
                var token = HttpUtility.ParseQueryString(new Uri(argument).Query)["token"];
                return token == null ? null : JsonConvert.DeserializeObject<IdpToken>(token);
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(GlobalContext), nameof(ParseIdpToken));
                return null;
            }
        }

        #endregion

        #region Folders, rights, favourites, settings

        public static async Task LoadFolders()
        {
            var folders = new List<FolderInfo> { RootInstance };
            var pending = new Queue<FolderInfo>(folders);
            while (pending.Count > 0)
            {
                foreach (var child in await Client.GetChildFoldersAsync(pending.Dequeue()))
                {
                    folders.Add(child);
                    pending.Enqueue(child);
                }
            }
            Folders = folders;
        }

        /// <summary>
        /// The instance a folder belongs to: the folder itself, or the nearest instance above it.
        /// </summary>
        public static Task<InstanceInfo> GetInstanceForFolder(FolderInfo folder)
        {
            var current = folder;
            while (current != null && !(current is InstanceInfo))
            {
                current = Folders.SingleOrDefault(x => x.Key == current.InFolderKey);
            }
            return Task.FromResult(current as InstanceInfo ?? RootInstance);
        }

        /// <summary>
        /// The rights the screens ask about (Has*Permission): Read, Create and Update on each system they name and on
        /// each editor's item type with its base types (as GetTypeNames names them); and the instance's custom admin rights.
        /// </summary>
        private static readonly Tuple<string, string>[] AskedRights = new[]
            {
                "AccessLevel", "AlarmAction", "AlarmDefinition", "AreaAssignment", "Attendee", "AwsAlarmAction",
                "AwsKinesisAlarmAction", "AwsKinesisEventDestination", "AwsSnsAlarmAction", "AwsSnsEventDestination",
                "AwsSqsAlarmAction", "AwsSqsEventDestination", "BadgeType", "BadgeTypeField", "BoschArea",
                "BoschAuthorityLevel", "BoschDevice", "BoschDoor", "BoschOutput", "BoschPanel", "BoschPoint", "BoschService",
                "BoschSked", "BoschUser", "Building", "Camera", "CardFormat", "Controller", "CronJob",
                "CustomAwsEventDestination", "CustomEventDestination", "Door", "DorveviaController", "DorveviaDownstream",
                "DorveviaInput", "DorveviaOutput", "DorveviaPeripheral", "DorveviaReader", "Downstream", "ElevatorAccessLevel",
                "EngageDevice", "EngageIpGateway", "EngageReader", "EngageSite", "EventType", "ExecuteProcedureAction",
                "Floor", "Floorplan", "FloorplanItem", "Folder", "Generic", "Group", "HgProcedure", "HgTrigger", "Holiday",
                "HolidayDay", "ImagePointer", "Input", "InputScanner", "Instance", "InstanceSettings", "IsonasRC",
                "iStarController", "iStarDoor", "iStarInput", "iStarOutput", "iStarReader", "KioskController",
                "KoneCabinAccess", "LdapAgent", "LdapQuery", "License", "LocalArea", "LocalOrigo", "MessageTemplate",
                "NotificationAction", "Output", "Peripheral", "Person", "Reader", "SafrController", "SamlCredential",
                "Schedule", "ServiceContainer", "User", "Visit", "VisitorManagementSettings", "WebHook"
            }
            .SelectMany(system => new[] { "Read", "Create", "Update" }.Select(action => Tuple.Create(system, action)))
            .Concat(new[] { Tuple.Create("Instance", "OrigoAdmin"), Tuple.Create("Instance", "SamlAdmin") })
            .ToArray();

        /// <summary>
        /// Verifies the rights the screens ask about in app KeepApi, for the current folder (a right set in a child folder
        /// holds there only).
        /// </summary>
        public static async Task LoadOperationRights()
        {
            var folder = CurrentFolder ?? RootInstance;
            var request = AskedRights
                .Select(x => new VerifyRightsRequest { AppKey = "KeepApi", System = x.Item1, Action = x.Item2, AppliesToKey = folder.Key })
                .ToArray();
            OperationRights = new ObservableCollection<VerifytRightsResponse>(await Client.VerifyOperationRightsAsync(folder, request));
        }

        private static bool HasPermission(string type, string action)
        {
            return OperationRights.Any(x => x.Granted == true && x.Request.System == type && x.Request.Action == action);
        }

        public static bool HasReadPermission(string type) => HasPermission(type, "Read");

        public static bool HasCreatePermission(string type) => HasPermission(type, "Create");

        public static bool HasUpdatePermission(string type) => HasPermission(type, "Update");

        /// <summary>Read rights on every one of the types.</summary>
        public static bool HasReadPermission(params string[] types) => types.All(HasReadPermission);

        public static bool HasCreatePermission(params string[] types) => types.All(HasCreatePermission);

        public static bool HasUpdatePermission(params string[] types) => types.All(HasUpdatePermission);

        public static bool HasCustomPermission(string action, string type) => HasPermission(type, action);

        /// <summary>
        /// The user's favourites are kept as the "Favorites" metadata of the user: each one's link.
        /// </summary>
        public static async Task LoadFavorites()
        {
            var favorites = await GetUserMetadata<FavoriteModel[]>("Favorites") ?? new FavoriteModel[0];
            var items = new List<BaseInfo>();
            foreach (var favorite in favorites)
            {
                try
                {
                    items.Add(await Client.GetByHrefAsync<BaseInfo>(favorite.Href));
                }
                catch (Exception ex)
                {
                    HandleException(ex, nameof(GlobalContext), nameof(LoadFavorites));
                }
            }
            Favorites = items;
        }

        public static async Task<UserSettingsModel> LoadUserSettings()
        {
            return await GetUserMetadata<UserSettingsModel>("UserSettings");
        }

        /// <summary>
        /// The current user's metadata of an application; null while the user has none (the server answers 404).
        /// </summary>
        private static async Task<T> GetUserMetadata<T>(string application) where T : class
        {
            try
            {
                return await Client.GetMetadataAsync<T>(CurrentUser, application);
            }
            catch (FailedOutcomeException ex) when (ex.HttpStatus == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        public static async Task SaveUserSettings()
        {
            await Client.SetMetadataAsync(CurrentUser, "UserSettings", UserSettings);
        }

        public static async Task LoadAvailableTags()
        {
            var tags = await Client.GetDistinctTagsAsync(CurrentFolder ?? RootInstance);
            AvailableTags.Clear();
            foreach (var tag in tags.Counts.Select(x => x.Tag).OrderBy(x => x))
                AvailableTags.Add(tag);
        }

        /// <summary>
        /// Applies a DevExpress theme by name and remembers it.
        /// </summary>
        public static void ChangedTheme(string themeName)
        {
            if (string.IsNullOrWhiteSpace(themeName))
                return;
            ThemeName = themeName;
            ApplicationThemeHelper.ApplicationThemeName = themeName;
        }

        #endregion

        #region Errors

        /// <summary>
        /// Logs an exception (ErrorLogs) and returns the text to show for it: the server's
        /// description when the answer is JSON, otherwise the exception's message.
        /// </summary>
        public static string HandleException(this Exception exception, string className = null, string methodName = null)
        {
            var ex = exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1 ? aggregate.InnerException : exception;
            var message = ex.Message;
            if (ex is FailedOutcomeException failed && IsValidJson(failed.ResponseString))
            {
                var error = JsonConvert.DeserializeAnonymousType(failed.ResponseString, new { Message = string.Empty, error_description = string.Empty });
                message = error?.error_description ?? error?.Message ?? message;
            }
            Trace.TraceError($"{className}.{methodName}: {ex}");
            void Log() => ErrorLogs.Insert(0, new ErrorLog { CreatedOn = DateTime.Now, ExceptionType = ex.GetType().Name, Message = message, StackTrace = ex.StackTrace, DocumentName = className, Action = methodName });
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                Log();
            else
                dispatcher.BeginInvoke(new Action(Log));
            return message;
        }

        public static void DisplayError(string className, string methodName, Exception exception)
        {
            DXMessageBox.Show(HandleException(exception, className, methodName), Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static bool IsValidJson(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;
            text = text.Trim();
            if (!(text.StartsWith("{") && text.EndsWith("}")) && !(text.StartsWith("[") && text.EndsWith("]")))
                return false;
            try
            {
                Newtonsoft.Json.Linq.JToken.Parse(text);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        #endregion

        #region Video plug-ins

        /// <summary>
        /// The credentials a plug-in keeps for the user, stored as the user's metadata under the plug-in's name.
        /// </summary>
        public static async Task<string> GetPluginMetadata(string pluginId)
        {
            var user = await Client.GetCurrentUserAsync();
            return user.Metadata?.SingleOrDefault(x => x.Application == pluginId)?.Values;
        }

        public static async void OnSaveUserCredentials(object sender, SaveUserCredentialsEventArgs e)
        {
            try
            {
                await Client.SetMetadataAsync(CurrentUser, ((IVideoPlayerPlugin)sender).PluginName, e.UserCredentials);
                CurrentUser = await Client.GetCurrentUserAsync();
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(GlobalContext), nameof(OnSaveUserCredentials));
            }
        }

        #endregion
    }
}
