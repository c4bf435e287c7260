using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// What several screens share: custom form data, report kinds, new users, visitor check-in notices, start-up windows.
    /// </summary>
    public static partial class GlobalContext
    {
        /// <summary>The JobRunner job kinds (their assemblies) the client has a report for.</summary>
        private static readonly string[] SupportedReportAssemblies =
        {
            "AccessRequest.dll", "ActiveCardsLastUsed.dll", "AllCardsByAccessLevel.dll", "AllCardsExpiring.dll", "AllUsersByGroup.dll",
            "AuditLogs.dll", "BadgeType.dll", "CardDeactivation.dll", "CardholderAttendance.dll", "DisableUnusedCards.dll",
            "EntryAndExit.dll", "EventHistory.dll", "People.dll", "TimeAndAttendance.dll", "WorkWeek.dll", "WorkWeekSummary.dll"
        };

        public static bool SupportedReportType(JobDefinitionInfo jobDefinition) =>
            jobDefinition?.AssemblyFileName != null && SupportedReportAssemblies.Contains(jobDefinition.AssemblyFileName);

        /// <summary>
        /// Fills each custom form's data from the item's metadata kept under the form's application name (empty when there is none).
        /// </summary>
        public static void SetCustomFormData(BaseInfo item, IEnumerable<CustomFormItemViewModel> customForms)
        {
            foreach (var customForm in customForms ?? Enumerable.Empty<CustomFormItemViewModel>())
            {
                var values = item?.Metadata?.FirstOrDefault(x => x.Application == customForm.ApplicationName)?.Values;
                customForm.CustomData = values != null ? BsonSerializer.Deserialize<ExpandoObject>(values) : new ExpandoObject();
            }
        }

        /// <summary>
        /// The form's fields (its layout's elements other than headers) as its Properties.
        /// </summary>
        public static void SetCustomFormItemProperties(CustomFormItemViewModel customForm)
        {
            customForm.Properties.Clear();
            if (string.IsNullOrWhiteSpace(customForm.XmlLayout))
                return;
            foreach (var element in XDocument.Parse(RemoveByteOrderMark(customForm.XmlLayout)).Descendants("Element")
                         .Where(x => x.Attribute("ID")?.Value.StartsWith("HeaderItem") != true))
            {
                customForm.Properties.Add(new CustomFormPropertyModel
                {
                    Property = element.Attribute("Label")?.Value,
                    Id = element.Attribute("ID")?.Value,
                    Items = element.Descendants("Item").Select(y => y.Value).ToArray(),
                    IsDateTime = element.Attribute("ID")?.Value.StartsWith("DateTime") ?? false
                });
            }
        }

        /// <summary>
        /// Opens a new person on the user tab, so a user is made with the person.
        /// </summary>
        public static Task AddUser(FolderInfo folder, PersonInfo director = null)
        {
            Messenger.Default.Send(new ShowDocumentRequest
            {
                Key = null,
                ViewModelFactory = async () => await PersonViewModel.Create(folder, director, true)
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Tells the visit's host by e-mail that the attendee has checked in.
        /// </summary>
        public static async Task NotifyHostOfAttendeeCheckIn(FolderInfo folder, AttendeeInfo attendee, VisitInfo visit, VisitorManagementSettingsInfo settings)
        {
            if (visit?.Host?.Key == null || attendee == null)
                return;
            await Client.PushNotificationAsync(folder, new PushNotificationRequest
            {
                PushNotificationType = PushNotificationTypes.Email,
                Subject = $"{attendee.CommonName} {Properties.Resources.Checked_In}",
                Message = $"{attendee.CommonName} {Properties.Resources.Checked_In_At} {(attendee.CheckedInOn ?? DateTime.UtcNow).ToLocalTime()} ({visit.CommonName}, {visit.Location})",
                RecipientKeys = new[] { visit.Host.Key },
                ObjectLinks = new[] { attendee.AsObjectLink("Attendee"), visit.AsObjectLink("Visit") }
            });
        }

        /// <summary>
        /// Opens the windows the user chose to start with: each is the MainViewModel command of that name.
        /// </summary>
        public static async Task LoadStartupWindows(string documentWindow, IEnumerable<object> panelWindows)
        {
            var mainViewModel = MainView?.DataContext;
            if (mainViewModel == null)
                return;
            foreach (var name in new object[] { documentWindow }.Concat(panelWindows ?? Enumerable.Empty<object>()).OfType<string>().Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                var method = mainViewModel.GetType().GetMethod(name.Replace(" ", string.Empty), BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (method?.Invoke(mainViewModel, null) is Task task)
                    await task;
            }
        }

        /// <summary>The countries' names, for address forms.</summary>
        public static IEnumerable<string> Countries { get; } = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(x => { try { return new RegionInfo(x.Name).EnglishName; } catch (ArgumentException) { return null; } })
            .Where(x => x != null).Distinct().OrderBy(x => x).ToArray();

        /// <summary>
        /// Lanmerel One (the cardholders' mobile app): licensed when the current instance's licence holds it (product FOMA).
        /// </summary>
        public class LanmerelOneLicense
        {
            public bool IsLicenced { get; set; }

            public FolderInfo Folder { get; set; }
        }

        public static LanmerelOneLicense LanmerelOne
        {
            get
            {
                var folder = CurrentFolder as InstanceInfo ?? RootInstance;
                return new LanmerelOneLicense { Folder = folder, IsLicenced = folder != null && GetFeatureValue(folder, "FOMA") > 0 };
            }
        }

        /// <summary>The cardholders who use Lanmerel One in the instance.</summary>
        public static async Task<int> GetLanmerelOneCount(FolderInfo folder)
        {
            return await AggregateObjectCount(folder, new List<Tuple<Operations, BsonDocument>>
            {
                new Tuple<Operations, BsonDocument>(Operations.Match, new BsonDocument { { "_t", "Person" }, { "Monikers.Namespace", "com.lanmerel.Keep-Cardholders" } }),
                new Tuple<Operations, BsonDocument>(Operations.Count, Count)
            });
        }

        /// <summary>
        /// The link rights a permission holds ("AddLink:Relation" / "RemoveLink:Relation"), one row per relation, for the
        /// linking dialog to switch on and off.
        /// </summary>
        public static ObservableCollection<LinkingItemViewModel> GetLinksForPermission(PermissionItemViewModel permission)
        {
            var linking = permission?.Linking ?? new string[0];
            var relations = linking.Where(x => x.StartsWith("AddLink:") || x.StartsWith("RemoveLink:"))
                .Select(x => x.Substring(x.IndexOf(':') + 1)).Where(x => x != "*").Distinct();
            return new ObservableCollection<LinkingItemViewModel>(relations.Select(x => new LinkingItemViewModel
            {
                CommonName = x.AddSpacesToSentence(allowEndNumbers: true),
                Add = linking.Contains("AddLink:" + x),
                Remove = linking.Contains("RemoveLink:" + x)
            }));
        }

        /// <summary>
        /// The text messages sent from the instance: the server records each sent notification as an event whose data names
        /// its type.
        /// </summary>
        public static async Task<int> GetSMSCount(FolderInfo folder)
        {
            return await AggregateObjectCount(folder, new List<Tuple<Operations, BsonDocument>>
            {
                new Tuple<Operations, BsonDocument>(Operations.Match, new BsonDocument("EventData.NotificationType", PushNotificationTypes.Sms.ToString())),
                new Tuple<Operations, BsonDocument>(Operations.Count, Count)
            }, "Events");
        }

        /// <summary>
        /// Asks the Zenitel service to read the exchange's stations into the folder.
        /// </summary>
        public static async Task ImportStationsAsync(FolderInfo folder, BaseInfo exchange)
        {
            await Client.PublishEventAsync(folder, "ZenitelCommands", new MonikerItem { Namespace = "ZenitelServiceCommands", Nickname = "zenitel:import-stations" },
                DateTime.UtcNow, new { exchangeKey = exchange.Key, exchangeCommonName = exchange.CommonName }, exchange.AsObjectLink("ZenitelExchange"));
        }
    }
}
