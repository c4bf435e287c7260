/*
 * Configures AutoMapper conversions between folder, instance and license domain objects and their
 * API models. Each map sits on the shared KeepObject-to-BaseInfo or BaseInfo-to-KeepObject base
 * map through IncludeBase. Outbound maps compute an absolute Href from ids, and for folders they
 * append a fixed table of relative navigation links after the members are copied. The Instance map
 * builds on the Folder map, so instances get the folder Href form, the folder links and an extra
 * Settings link. Inbound maps copy what the base map and matching members supply, with two
 * instance members held back.
 */
using System.Linq;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    /// <summary>
    /// A Profile subclass. AutoMapper takes the maps registered in its constructor when the profile
    /// is added to a mapper configuration, so every map must be set up there.
    /// </summary>
    public class FolderMapperProfile : Profile
    {

        public FolderMapperProfile()
        {
            // Folder to FolderInfo reuses the KeepObject-to-BaseInfo rules for the shared members,
            // then overrides Href and post-processes Links.
            CreateMap<Folder, FolderInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o =>
                {
                    // Href is an absolute path built from Id alone, so a folder with Id 42 maps to
                    // "/api/f/42" and no parent folder appears in it.
                    o.MapFrom(d => $"/api/f/{d.Id}");
                })
                .AfterMap((s, d) =>
                {
                    
                    // AfterMap runs once member mapping is done, so Links already holds whatever
                    // the base map copied, and it must be non-null here or All throws. The check
                    // looks only for the "Folders" relation: if that entry is present, the whole
                    // table is skipped even when other entries are absent. This stops repeated
                    // mapping onto the same destination from appending a second copy. Entries
                    // carry relative Hrefs with no leading slash, unlike the absolute Href set
                    // above.
                    if (d.Links.All(x => x.Relation != "Folders"))
                        d.Links.AddRange(new Link[]
                        {
                            new Link {Anchor = new Anchor {Href = "folders", Text = "Folders"}, Relation = "Folders"},
                            new Link {Anchor = new Anchor {Href = "instances", Text = "Instances"}, Relation = "Instances"},
                            new Link {Anchor = new Anchor {Href = "groups", Text = "Groups"}, Relation = "Groups"},
                            new Link {Anchor = new Anchor {Href = "users", Text = "Users"}, Relation = "Users"},
                            new Link {Anchor = new Anchor {Href = "people", Text = "People"}, Relation = "People"},
                            new Link {Anchor = new Anchor {Href = "schedules", Text = "Schedules"}, Relation = "Schedules"},
                            new Link {Anchor = new Anchor {Href = "holidays", Text = "Holidays"}, Relation = "Holidays"},
                            new Link {Anchor = new Anchor {Href = "accesslevels", Text = "Access Levels"}, Relation = "AccessLevels"},
                            new Link {Anchor = new Anchor {Href = "peripherals", Text = "All Peripherals"}, Relation = "Peripherals"},
                            new Link {Anchor = new Anchor {Href = "readers", Text = "Readers"}, Relation = "Readers"},
                            new Link {Anchor = new Anchor {Href = "inputs", Text = "Inputs"}, Relation = "Inputs"},
                            new Link {Anchor = new Anchor {Href = "outputs", Text = "Outputs"}, Relation = "Outputs"},
                            new Link {Anchor = new Anchor {Href = "people/complex", Text = "People as Complex batch"}, Relation = "PeopleComplex"},
                            new Link {Anchor = new Anchor {Href = "controllers", Text = "Controllers"}, Relation = "Controllers"},
                            new Link {Anchor = new Anchor {Href = "cardformats", Text = "Card Formats"}, Relation = "CardFormats"},
                            new Link {Anchor = new Anchor {Href = "apps", Text = "Applications"}, Relation = "Apps"},
                            new Link {Anchor = new Anchor {Href = "visits", Text = "Visits"}, Relation = "Visits"},
                            new Link {Anchor = new Anchor {Href = "events", Text = "Events"}, Relation = "Events"},
                            new Link {Anchor = new Anchor {Href = "messagetemplates", Text = "Message Templates"}, Relation = "MessageTemplates"},
                            new Link {Anchor = new Anchor {Href = "alarmdefinitions", Text = "Alarm Definitions"}, Relation = "AlarmDefinitions"},
                            new Link {Anchor = new Anchor {Href = "alarmactions", Text = "Alarm Actions"}, Relation = "AlarmActions"},
                            new Link {Anchor = new Anchor {Href = "pushnotifications", Text = "Push Notifications"}, Relation = "PushNotifications"},
                            new Link {Anchor = new Anchor {Href = "badgetypes", Text = "Badge Types"}, Relation = "BadgeTypes"},
                            new Link {Anchor = new Anchor {Href = "floorplans", Text = "Floorplans"}, Relation = "Floorplans"},
                            new Link {Anchor = new Anchor {Href = "generics", Text = "Generics"}, Relation = "Generics"},
                            new Link {Anchor = new Anchor {Href = "randompin", Text = "Get Random Pin"}, Relation = "RandomPin"},

                            new Link {Anchor = new Anchor {Href = "elevatoraccesslevels", Text = "Elevator Access Levels"}, Relation = "ElevatorAccessLevels"},
                            new Link {Anchor = new Anchor {Href = "boschservices", Text = "Bosch Services"}, Relation = "BoschServices"},
                            new Link {Anchor = new Anchor {Href = "boschpanels", Text = "Bosch Panels"}, Relation = "BoschPanels"},
                            new Link {Anchor = new Anchor {Href = "boschareas", Text = "Bosch Areas"}, Relation = "BoschAreas"},
                            new Link {Anchor = new Anchor {Href = "boschauthoritylevels", Text = "Bosch Authority Levels"}, Relation = "BoschAuthorityLevels"},
                            new Link {Anchor = new Anchor {Href = "boschdoors", Text = "Bosch Doors"}, Relation = "BoschDoors"},
                            new Link {Anchor = new Anchor {Href = "boschoutpus", Text = "Bosch Outputs"}, Relation = "BoschOutputs"},
                            new Link {Anchor = new Anchor {Href = "boschpoints", Text = "Bosch Points"}, Relation = "BoschPoints"},
                            new Link {Anchor = new Anchor {Href = "boschskeds", Text = "Bosch Skeds"}, Relation = "BoschSkeds"},
                            new Link {Anchor = new Anchor {Href = "boschusers", Text = "Bosch Users"}, Relation = "BoschUsers"},
                            new Link {Anchor = new Anchor {Href = "areaassignments", Text = "Area Assignments"}, Relation = "AreaAssignments"},
                            new Link {Anchor = new Anchor {Href = "areaauthorities", Text = "Area Authorities"}, Relation = "AreaAuthorities"},
                            new Link {Anchor = new Anchor {Href = "cameras", Text = "Cameras"}, Relation = "Cameras"},
                            new Link {Anchor = new Anchor {Href = "counts", Text = "Object Counts"}, Relation = "Counts"},
                            new Link {Anchor = new Anchor {Href = "mobileplatformappendpoint", Text = "Register Mobile App"}, Relation = "RegisterMobileApp"},
                            new Link {Anchor = new Anchor {Href = "mobileplatformappendpoint", Text = "Register Mobile App"}, Relation = "DeregisterMobileApp"},
                            new Link {Anchor = new Anchor {Href = "boschdevices", Text = "Bosch Devices"}, Relation = "BoschDevices"},
                            new Link {Anchor = new Anchor {Href = "eventmessagesink", Text = "Event Message Sink"}, Relation = "EventMessageSink"},
                            new Link {Anchor = new Anchor {Href = "servicecontainers", Text = "Service Containers"}, Relation = "ServiceContainers"},
                            new Link {Anchor = new Anchor {Href = "servicecontainermodules", Text = "Service Container Modules"}, Relation = "ServiceContainerModules"},
                            new Link {Anchor = new Anchor {Href = "ldapagents", Text = "Ldap Agents"}, Relation = "LdapAgents"},
                            new Link {Anchor = new Anchor {Href = "ldapqueries", Text = "Ldap Queries"}, Relation = "LdapQueries"},
                            new Link {Anchor = new Anchor {Href = "extendcards", Text = "Extend Card Expiry"}, Relation = "ExtendCards"},
                            new Link {Anchor = new Anchor {Href = "tags", Text = "Distinct Tag List"}, Relation = "Tags"},
                            new Link {Anchor = new Anchor {Href = "engagesites", Text = "Engage Sites"}, Relation = "EngageSites"},
                            new Link {Anchor = new Anchor {Href = "engagereaders", Text = "Engage Readers"}, Relation = "EngageReaders"},
                            new Link {Anchor = new Anchor {Href = "engageipgateways", Text = "Engage IP Gateways"}, Relation = "EngageIpGateways"},
                            new Link {Anchor = new Anchor {Href = "engagefirmwarespec", Text = "Engage Firmware Spec"}, Relation = "EngageFirmwareSpecs"},
                            new Link {Anchor = new Anchor {Href = "operationrights", Text = "Operation Rights"}, Relation = "OperationRights"},
                            new Link {Anchor = new Anchor {Href = "customeventdestinations", Text = "Custom Event Destinations"}, Relation = "CustomEventDestinations"},
                            new Link {Anchor = new Anchor {Href = "buildings", Text = "Buildings"}, Relation = "Buildings"},
                            new Link {Anchor = new Anchor {Href = "visitormanagementsettings", Text = "Visitor Management Settings"}, Relation = "VisitorManagementSettings"},
                            new Link {Anchor = new Anchor {Href = "attendees", Text = "Attendees"}, Relation = "Attendees"},
                            new Link {Anchor = new Anchor {Href = "konecabinaccess", Text = "Kone Cabin Access"}, Relation = "KoneCabinAccess"},
                            new Link {Anchor = new Anchor {Href = "inputscanners", Text = "Input Scanners"}, Relation = "InputScanners"},
                            new Link {Anchor = new Anchor {Href = "holidaytypesconfiguration", Text = "Holiday Types Configuration"}, Relation = "HolidayTypesConfiguration"},
                            new Link {Anchor = new Anchor {Href = "holidaydays", Text = "Holiday Days"}, Relation = "HolidayDays"},

                        });

                });
            // Instance to InstanceInfo includes the Folder map, so an instance inherits the
            // "/api/f/{Id}" Href and the folder link table as well as the base members. This map's
            // own AfterMap then adds a Settings entry.
            CreateMap<Instance, InstanceInfo>()
                .IncludeBase<Folder, FolderInfo>()
                .AfterMap((s, d) =>
                {
                    // Same guard as the folder links but keyed on "Settings", so a destination
                    // that already has that relation is not given a duplicate.
                    if (d.Links.All(x => x.Relation != "Settings"))
                        d.Links.AddRange(new[] { new Link { Anchor = new Anchor { Href = "settings", Text = "Settings" }, Relation = "Settings" } });

                });

            // License reuses only the base map, and its Href is nested under the folder that holds
            // it.
            CreateMap<License, LicenseInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o =>
                {
                    // For example, InFolderId 3 and Id 7 give "/api/f/3/licenses/7".
                    o.MapFrom(s => $"/api/f/{s.InFolderId}/licenses/{s.Id}");
                });
            // Inbound maps rely on the BaseInfo-to-KeepObject rules plus same-named members.
            // Nothing is configured on the way back for the computed Href or the appended links.
            CreateMap<LicenseInfo, License>()
                .IncludeBase<BaseInfo, KeepObject>();

            CreateMap<FolderInfo, Folder>()
                .IncludeBase<BaseInfo, KeepObject>();


            // This map includes only the base map, not FolderInfo-to-Folder, so any rule added to
            // the folder inbound map must be repeated here for instances.
            CreateMap<InstanceInfo, Instance>()
                .IncludeBase<BaseInfo, KeepObject>()
                .ForMember(x => x.IdentityCounter, o =>
                {
                    // IdentityCounter is never written from API input. When mapping onto an
                    // existing Instance it keeps its value, and a newly created one keeps its
                    // default.
                    o.Ignore();
                })
                .ForMember(x => x.InstanceSettings, o =>
                {
                    // InstanceSettings is likewise excluded, so the settings are not replaced by
                    // whatever the request model carries.
                    o.Ignore();
                });
        }
    }
}
