using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Mono.Cecil;
using Xunit;

namespace Lanmerel.Keep.Windows.Tests
{
    /// <summary>
    /// The views bind, and bind only members their view models have: a property, or a command that ViewModelSource
    /// makes from a public method (Ok -> OkCommand); grid columns name members of the rows of the list the grid shows.
    /// WPF types don't load under Mono, so the client is read as metadata (or a view model made by its constructor alone).
    /// </summary>
    public class HardwareViewBindingTests
    {
        // A view's view model is XViewModel for XView (X for X, e.g. CustomForm), unless named after it: "View=ViewModel".
        static readonly string[] Views = ("AddElevatorFloorsView AddFlagView AssignReaderView BoschServiceView BoschServicesListView CreateZenitelExchangeView " +
            "CustomResistorTableView DoorView DownstreamView ExecuteProcedureView GatewayView InputView IntrusionImportView " +
            "IsonosReaderView IstarControllerView IstarInputView IstarOutputView IstarReaderView KioskControllerView " +
            "KoneCabinAccessView KoneControllerFlagsView LockDownView ModifyElevatorFloorView OSDPPassthroughView OutputView " +
            "PortView PulseElevatorReaderView RepeatedPulseView SafrControllerView ScanCardView SelectAdFirmwareView ServerView " +
            "ServiceContainerView SetKeypadDisplayTextView SetLateToCloseView SetSkedTimeView SimulateCardReadView " +
            "UpdateAllPasscodesView UpdateControllerFirmwareView UpdateFirmwareView " +
            "AddLDAPAgentView AlarmPriorityDefaultsView CustomForm CustomFormView EventDestinationsListView EventSourcesView EventTypesListView " +
            "ExpressionEditorView FolderExplorerView HolidayGeneratorView HolidayGroupPickerView HolidayTemplateBuilderView HolidayTemplateView " +
            "HolidaysListView InstanceView LanmerelOneManagementView LdapAgentsListView LdapQueryListView ManageLicenseView " +
            "keep4admin-MFK-MFK-AddHoliday-NewHolidayView=NewHolidayViewModel SamlConfigView SoundEffectsView TextMessageTemplateView " +
            "ActivityLogView AddElevatorSettingView CreateFloorView ElevatorAccessLevelsListView ElevatorStatusView EngageSiteView GatewaysListView " +
            "ImportCamerasView TemporaryReaderModeView VideoPlayerView ViewFloorplanView FloorplanSettingsView BuildingView BuildingListView " +
            "ZenitelExchangeListView ZenitelExchangeView ZenitelStationListView ZenitelStationView VisualVerificationView ConfigureLockdownView " +
            "AccessRequestFilterView=AccessRequestReportFilterViewModel AccessRequestReportView AccessRightsPeopleReportFilterView " +
            "AccessRightsPeopleReportView AccessRightsReadersReportFilterView AccessRightsReadersReportView ActiveCardsLastUsedReportFilterView " +
            "ActiveCardsLastUsedReportView AddReportView AllCardsExpiringReportFilterView AllPeopleAccessLevelFilterView AllPeopleAccessLevelView " +
            "AllUsersGroupFilterView AllUsersGroupView=AllUsersByGroupViewModel AreaReportFilterView CardDeactivationReportFilterView " +
            "cardholderattendancereportfilterview=CardholderAttendanceReportFilterViewModel CardholderTardinessReportFilterView " +
            "CardholderTardinessReportView EventHistoryReportFilterView ExportOrPrintView ExportReportView InputReportFilterView InputReportView " +
            "OutputReportFilterView OutputReportView PeopleReportFilterView ReaderModesReportView ReportView ScheduledReportView " +
            "TimeAttendenceReportFilterView WorkWeekReportFilterView WorkWeekSummaryReportFilterView GridLayoutsView SaveAsTreeView SaveAsView " +
            "AddNoteView AssignedObjectsView AttendeeListView BadgeTypeView BadgeUpdaterView BatchPeopleView CardFormatView CardPinView " +
            "ChangeUsernameView CopyCardPinView CreateVisitorView CustomAppointmentFormView ErrorDetailsView=ErrorDetailsViewModel EulaView " +
            "ExtendCardsExpiryView GlobalSearchView GroupView PasswordView Permissions=PermissionsViewModel PersonView RestrictVisitorView " +
            "TwoFactorAuthenticationView WelcomePageView " +
            "controllerview=ControllerViewModel ReaderView IPBridgeControllerView EngageReaderView IntrusionPanelView TriggerAndProcedureView " +
            "AreaOccupantsListView ContactTracingReportFilterView ControllersListView UserSettingsView ViewExpiringCardsView " +
            "LiveMonitoringView EventHistoryView AuditLogsView HardwareView EventDetailsView " +
            "AccessLevelView AlarmDefinitionView ElevatorAccessLevelView VisitorManagmentSettingsView=VisitorManagementSettingsViewModel EditFloorplanView " +
            "CameraView ConfigurationTemplateView DorveviaControllerDataView InputDialogView=InputDialogViewModel`1").Split(' ');

        [Fact]
        public void EveryBindingNamesAMemberOfTheViewModel()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(bin);
            var client = AssemblyDefinition.ReadAssembly(Path.Combine(bin, "Lanmerel.Keep.Windows.exe"), new ReaderParameters { AssemblyResolver = resolver });
            var src = Path.GetFullPath(Path.Combine(bin, "../../../../../005_LanmerelKeepWindows/src"));
            var faults = new List<string>();
            foreach (var entry in Views)
            {
                var view = entry.Split('=')[0];
                var model = entry.Contains("=") ? entry.Split('=')[1] : (view.EndsWith("View") ? view + "Model" : view + "ViewModel");
                var xaml = XDocument.Load(Path.Combine(src, view + ".xaml"));
                if (!xaml.ToString().Contains("{Binding")) faults.Add(view + ": binds nothing");
                var type = client.MainModule.GetType("Lanmerel.Keep.Windows." + model);
                if (type == null) faults.Add(view + ": no view model " + model);
                else Walk(xaml.Root, type, view, faults);
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }

        // The lists of AssociationViewModel that a screen shows as the object's assigned or chosen items ("View:List,List").
        static readonly string[] AssociationLists = (
            "AccessLevelView:AssignedPeople AccessRequestFilterView:AssignedPeople,AssignedReaders,EventTypes,BadgeTypes,AccessLevels " +
            "AccessRightsPeopleReportFilterView:AssignedPeople AccessRightsReadersReportFilterView:AssignedReaders " +
            "ActiveCardsLastUsedReportFilterView:AssignedPeople,BadgeTypes,AccessLevels " +
            "AlarmDefinitionView:AssignedAlarmActions,AssignedEventSources,AssignedEventTypes AreaAssignmentView:AssignedPeople " +
            "BadgeTypeView:AssignedAccessLevels CameraView:AssignedHardware " +
            "CardDeactivationReportFilterView:AssignedPeople,BadgeTypes,AccessLevels " +
            "cardholderattendancereportfilterview:AssignedPeople,BadgeTypes,AccessLevels " +
            "CardholderTardinessReportFilterView:AssignedPeople,BadgeTypes,AccessLevels CompanyView:AssignedEmployees,AssignedProjects " +
            "controllerview:AssignedCardFormats EngageReaderView:AssignedCameras,AssignedViews " +
            "EntryExitReportFilterView:AssignedPeople,BadgeTypes,AccessLevels,InReaders,OutReaders " +
            "EventHistoryReportFilterView:AssignedPeople,BadgeTypes,AccessLevels EventSourcesView:AssignedEventSources " +
            "ExecuteProcedureView:AssignedProcedures InputView:AssignedCameras,AssignedViews IstarControllerView:AssignedCardFormats LdapQueryView:AssignedCustomForms " +
            "NotificationView:AssignedRecipients OutputView:AssignedCameras,AssignedViews " +
            "PersonView:AssignedAccessLevels,AssignedAreaAssignments,AssignedScheduledAccessLevels,AssignedGroups " +
            "ReaderView:AssignedCameras,AssignedViews " +
            "ReportFilterView:AssignedAccessLevels,AssignedBadgeTypes,AssignedEventTypes,AssignedInReaders,AssignedOtherReaders,AssignedOutReaders,AssignedPeople,AssignedReaders " +
            "SamlConfigView:AssignedGroups " +
            "TimeAttendenceReportFilterView:AssignedPeople,BadgeTypes,AccessLevels,InReaders,OutReaders ViewView:AssignedHardware " +
            "WorkWeekReportFilterView:AssignedPeople,BadgeTypes,AccessLevels,InReaders,OutReaders " +
            "WorkWeekSummaryReportFilterView:AssignedPeople,BadgeTypes,AccessLevels,InReaders,OutReaders " +
            "ZenitelStationView:AssignedCameras,AssignedViews").Split(' ');

        /// <summary>
        /// Each of those grids adds rows (its new item row, whose row the SearchBox's Candidates or SearchType makes), picks a
        /// row's object and removes a row (App.xaml's AssociationTemplate: a SearchBox on the row and SearchBox.RemoveCommand).
        /// </summary>
        [Fact]
        public void EveryAssociationListAddsPicksAndRemovesRows()
        {
            var src = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../005_LanmerelKeepWindows/src"));
            var faults = new List<string>();
            var template = XDocument.Load(Path.Combine(src, "App.xaml")).Descendants().SingleOrDefault(e => e.Attributes().Any(a => a.Name.LocalName == "Key" && a.Value == "AssociationTemplate"));
            if (template == null || !template.Descendants().Any(e => e.Name.LocalName == "SearchBox" && (string)e.Attribute("Row") == "{Binding RowData.Row}")
                || !template.Descendants().Any(e => (string)e.Attribute("Command") == "{x:Static local:SearchBox.RemoveCommand}"))
                faults.Add("App.xaml: AssociationTemplate picks no row's object or removes no row");
            foreach (var entry in AssociationLists)
            {
                var view = entry.Split(':')[0];
                var xaml = XDocument.Load(Path.Combine(src, view + ".xaml"));
                foreach (var list in entry.Split(':')[1].Split(','))
                {
                    var grid = xaml.Descendants().SingleOrDefault(e => e.Name.LocalName == "GridControl" && (string)e.Attribute("ItemsSource") == "{Binding " + list + "}");
                    var table = grid?.Descendants().SingleOrDefault(e => e.Name.LocalName == "TableView");
                    if (table == null || (string)table.Attribute("AllowEditing") == "False" || !new[] { "Top", "Bottom" }.Contains((string)table.Attribute("NewItemRowPosition"))
                        || !table.Attributes().Any(a => a.Name.LocalName == "SearchBox.Candidates" || a.Name.LocalName == "SearchBox.SearchType"))
                        faults.Add($"{view}: {list} can't add a row");
                    if (grid == null || !grid.Descendants().Any(e => e.Name.LocalName == "GridColumn" && (string)e.Attribute("CellTemplate") == "{StaticResource AssociationTemplate}"))
                        faults.Add($"{view}: {list} can't pick or remove a row");
                }
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }

        /// <summary>
        /// App.xaml's documents whose view model is a PanelViewModel run its Loaded (which runs Initialize, the loads): their XAML
        /// binds LoadedCommand (an EventToCommand on Loaded), or their code-behind calls Loaded().
        /// </summary>
        [Fact]
        public void EveryDocumentViewRunsItsViewModelsLoaded()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(bin);
            var client = AssemblyDefinition.ReadAssembly(Path.Combine(bin, "Lanmerel.Keep.Windows.exe"), new ReaderParameters { AssemblyResolver = resolver }).MainModule;
            var src = Path.GetFullPath(Path.Combine(bin, "../../../../../005_LanmerelKeepWindows/src"));
            var xamls = Directory.GetFiles(src, "*.xaml").Select(File.ReadAllText).ToList();
            bool IsPanel(TypeReference t) { for (var d = t?.Resolve(); d != null; d = d.BaseType?.Resolve()) if (d.FullName == "Lanmerel.Keep.Windows.PanelViewModel") return true; return false; }
            IEnumerable<TypeDefinition> WithNested(TypeDefinition t) => new[] { t }.Concat(t.NestedTypes.SelectMany(WithNested));
            var faults = new List<string>();
            foreach (var template in XDocument.Load(Path.Combine(src, "App.xaml")).Descendants().Where(e => e.Name.LocalName == "DataTemplate"))
            {
                var model = Regex.Match((string)template.Attribute("DataType") ?? "", @"^\{x:Type local:(\w+)\}$").Groups[1].Value;
                var view = client.GetType("Lanmerel.Keep.Windows." + template.Elements().FirstOrDefault()?.Name.LocalName);
                if (view == null || !IsPanel(client.GetType("Lanmerel.Keep.Windows." + model))) continue;
                if (!xamls.Any(x => x.Contains("x:Class=\"" + view.FullName + "\"") && x.Contains("{Binding LoadedCommand}"))
                    && !WithNested(view).SelectMany(t => t.Methods).Any(m => m.HasBody && m.Body.Instructions.Any(i => i.Operand is MethodReference r && r.Name == "Loaded" && !r.HasParameters && IsPanel(r.DeclaringType))))
                    faults.Add(view.Name + " never runs " + model + ".Loaded");
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }

        static void Walk(XElement element, TypeReference context, string view, List<string> faults)
        {
            // An element whose DataContext binds a member of the view model binds that member's type, as do its children.
            var dataContext = Regex.Match(element.Attribute("DataContext")?.Value ?? "", @"^\{Binding (?:Path=)?([\w.]+)\}$");
            if (dataContext.Success && (context = Resolve(context, dataContext.Groups[1].Value, view, faults)) == null)
                return;
            foreach (var attribute in element.Attributes().Where(a => a.Name.LocalName != "DataContext"))
            {
                var binding = Regex.Match(attribute.Value, @"^\{Binding\s*(?:Path=)?([\w.]+)");
                if (binding.Success && !Regex.IsMatch(attribute.Value, "ElementName=|RelativeSource|Source="))
                    Resolve(context, binding.Groups[1].Value, view, faults);
            }
            if (element.Name.LocalName == "GridControl")
            {
                var source = Regex.Match(element.Attribute("ItemsSource")?.Value ?? "", @"\{Binding ([\w.]+)\}");
                var rows = (source.Success ? Resolve(context, source.Groups[1].Value, view, faults) : null) as GenericInstanceType;
                foreach (var column in element.Descendants().Where(e => e.Name.LocalName == "GridColumn" && e.Attribute("FieldName") != null))
                    if (rows == null) faults.Add(view + ": no row type for " + column.Attribute("FieldName")?.Value);
                    else Resolve(rows.GenericArguments[0], column.Attribute("FieldName").Value, view, faults);
            }
            // Item templates and item container styles bind the rows, not the view model.
            foreach (var child in element.Elements().Where(e => !e.Name.LocalName.EndsWith("DataTemplate") && !e.Name.LocalName.EndsWith(".ItemContainerStyle")))
                Walk(child, context, view, faults);
        }

        // The type the path ends at, generic arguments of base classes filled in; null where a step names no member (a fault) or a command.
        static TypeReference Resolve(TypeReference type, string path, string view, List<string> faults)
        {
            foreach (var step in path.Split('.'))
            {
                TypeReference found = null;
                var commands = false;
                for (var current = type; current != null && found == null; )
                {
                    var definition = current.Resolve();
                    if (definition == null) break;
                    var arguments = (current as GenericInstanceType)?.GenericArguments;
                    found = definition.Properties.Where(p => p.Name == step && p.GetMethod?.IsPublic == true).Select(p => Fill(p.PropertyType, definition, arguments)).FirstOrDefault();
                    commands |= definition.Methods.Any(m => m.Name + "Command" == step && m.IsPublic && !m.IsStatic && m.Parameters.Count <= 1
                        && (m.ReturnType.FullName == "System.Void" || m.ReturnType.FullName == "System.Threading.Tasks.Task"));
                    current = definition.BaseType == null ? null : Fill(definition.BaseType, definition, arguments);
                }
                if (found != null) { type = found; continue; }
                if (!commands) faults.Add($"{view}: '{step}' of '{path}' is not a member of {type.Name}");
                return null;
            }
            return type;
        }

        static TypeReference Fill(TypeReference type, TypeDefinition owner, IList<TypeReference> arguments)
        {
            if (arguments == null) return type;
            if (type is GenericParameter parameter) return arguments[owner.GenericParameters.IndexOf(owner.GenericParameters.First(p => p.Name == parameter.Name))];
            if (!(type is GenericInstanceType generic)) return type;
            var filled = new GenericInstanceType(generic.ElementType);
            foreach (var argument in generic.GenericArguments) filled.GenericArguments.Add(Fill(argument, owner, arguments));
            return filled;
        }

        // The user settings' startup pickers list names that GlobalContext.LoadStartupWindows opens: a public MainViewModel method
        // without parameters of that name, spaces dropped.
        [Fact]
        public void StartupWindowsNameMainViewModelCommands()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var main = AssemblyDefinition.ReadAssembly(Path.Combine(bin, "Lanmerel.Keep.Windows.exe")).MainModule.GetType("Lanmerel.Keep.Windows.MainViewModel");
            var xaml = XDocument.Load(Path.GetFullPath(Path.Combine(bin, "../../../../../005_LanmerelKeepWindows/src/UserSettingsView.xaml")));
            foreach (var setting in new[] { "StartupDocumentWindow", "StartupPanelWindow" })
            {
                var names = xaml.Descendants().Single(e => e.Name.LocalName == "ComboBoxEdit" && e.Attribute("EditValue")?.Value == "{Binding UserSettings." + setting + "}")
                    .Descendants().Where(e => e.Name.LocalName == "String").Select(e => e.Value).ToList();
                Assert.NotEmpty(names);
                Assert.All(names, name => Assert.Contains(main.Methods, m => m.Name == name.Replace(" ", "") && m.IsPublic && !m.IsStatic && !m.HasParameters));
            }
        }

        // ReaderView's baud rate box on a new OSDP reader (no key yet) with default parameters off: the rate picked is the one
        // the box shows back and the reader's save writes.
        [Fact]
        public void ANewOsdpReadersBaudRateIsTheOnePicked()
        {
            var item = new Lanmerel.Keep.WebApi.Model.OsdpReaderInfo { UseDefaultParameters = false };
            var reader = (ReaderViewModel)Activator.CreateInstance(typeof(ReaderViewModel), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { item }, null);

            reader.BaudRate = Lanmerel.Keep.WebApi.Model.OsdbBaudRates.Baud9600;

            Assert.Equal(Lanmerel.Keep.WebApi.Model.OsdbBaudRates.Baud9600, reader.BaudRate);
            Assert.Equal(Lanmerel.Keep.WebApi.Model.OsdbBaudRates.Baud9600, item.BaudRate);
        }
    }
}
