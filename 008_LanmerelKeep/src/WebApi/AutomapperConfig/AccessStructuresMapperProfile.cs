/*
 * Registers AutoMapper conversions in both directions between the keep's domain objects for access
 * control (scanners, card formats, schedules, holidays, areas, access levels, badge types,
 * floorplans, cabin access) and the Web API's Info and Item models. Domain-to-model maps build an
 * Href path from the folder and object ids, and several append fixed hypermedia links after
 * mapping. Model-to-domain maps reuse the shared base configuration through IncludeBase and turn
 * string keys back into ObjectIds. Nothing runs until the profile is loaded into a mapper
 * configuration, which must also hold the KeepObject and BaseInfo maps that each IncludeBase here
 * names.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    /// <summary>
    /// Most Href rules follow the pattern "/api/f/{folder}/{collection}/{id}": with InFolderId F
    /// and Id X, a schedule maps to "/api/f/F/schedules/X". LocalArea, BadgeTypeField and
    /// FloorplanItem instead take Href from a method on the source object.
    /// </summary>
    public class AccessStructuresMapperProfile : Profile
    {
        /// <summary>
        /// Beyond the object maps, the constructor sets up scalar conversions. A schedule
        /// duration's Holiday goes out as a string and comes back as null when the string is null
        /// or empty, otherwise parsed to an ObjectId. Access level entry ids are built with new
        /// ObjectId, so the incoming strings must hold valid ObjectId hex, and their common names
        /// are ignored on the way in. A card assignment's Id travels as Key, and an empty Key
        /// becomes ObjectId.Empty. A last-used item's SeenOnEventId is exported as a string but
        /// never written back from the model.
        /// </summary>
        public AccessStructuresMapperProfile()
        {
            // Declare InputScanner Map
            #region Object Input Scanner
            // Create `InputScanner` Mapping: `Domain -> Model`
            CreateMap<InputScanner, InputScannerInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/inputscanners/{1}", s.InFolderId, s.Id)));

            // Create `InputScanner` Mapping: `Model -> Domain`
            CreateMap<InputScannerInfo, InputScanner>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion

            // Declare CardFormat Map
            #region Object CardFormat
            // Create `CardFormat` Mapping: `Domain -> Model`
            CreateMap<CardFormat, CardFormatInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/cardformats/{1}", s.InFolderId, s.Id)));

            // Create `CardFormat` Mapping: `Model -> Domain`
            CreateMap<CardFormatInfo, CardFormat>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion

            // Declare Schedule Map
            #region Object Schedule
            // Create `Schedule` Mapping: `Domain -> Model`
            CreateMap<Schedule, ScheduleInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/schedules/{1}", s.InFolderId, s.Id)));
            // Create `Schedule` Mapping: `Model -> Domain`
            CreateMap<ScheduleInfo, Schedule>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion

            // Declare ElevatorAccessLevel Map
            #region Object Elevator Access Level
            // Create `ElevatorAccessLevel` Mapping: `Domain -> Model`
            CreateMap<ElevatorAccessLevel, ElevatorAccessLevelInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/elevatoraccesslevels/{1}", s.InFolderId, s.Id)))
                .AfterMap((s, d) =>
                {
                    // AfterMap runs once all members, including the Links inherited through the
                    // base map, are filled. Checking the Relation first keeps a second
                    // FloorSchedules link from being appended when the destination already has
                    // one, for instance when mapping onto an existing object. Links must be
                    // non-null by this point, or All throws.
                    if (d.Links.All(x => x.Relation != "FloorSchedules"))
                    {
                        // AddRange appends rather than replaces, so links set by the base mapping
                        // stay in place ahead of this one.
                        d.Links.AddRange(new Link[] {
                            new Link()
                            {
                                // The anchor's Href is a bare relative segment with no folder or
                                // id, unlike the object's own Href built above.
                                Anchor = new Anchor() { Href = "floorschedules", Text = "Floor Schedules" },
                                Relation = "FloorSchedules"
                            },
                        });
                    }
                });
            // Create `ElevatorAccessLevel` Mapping: `Model -> Domain`
            CreateMap<ElevatorAccessLevelInfo, ElevatorAccessLevel>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion

            // Declare Schedule Duration Map
            #region Object Schedule Duration
            // Create `ScheduleDuration` Mapping: `Domain -> Model`
            CreateMap<ScheduleDuration, ScheduleDurationItem>()
                .ForMember(x => x.Holiday, opt => opt.MapFrom(s => s.Holiday.ToString()));

            // Create `ScheduleDuration` Mapping: `Model -> Domain`
            CreateMap<ScheduleDurationItem, ScheduleDuration>()
            .ForMember(x => x.Holiday, opt => opt.MapFrom(s => !string.IsNullOrEmpty(s.Holiday) ? s.Holiday.AsObjectId() : (Nullable<ObjectId>)null));
            #endregion

            // Declare LocalArea Map
            #region Object LocalArea
            // Create `LocalArea` Mapping: `Domain -> Model`
            CreateMap<LocalArea, LocalAreaInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => s.GetLocalAreaLink()))
                .AfterMap((s, d) =>
                {
                    // Only the Readers relation is tested, so the three links act as one set: a
                    // destination that already has Readers gets none of the three, and one without
                    // Readers gets all three together.
                    if (d.Links.All(x => x.Relation != "Readers"))
                    {
                        // Order of the appended links is Readers, Clear, People, after any links
                        // that were already present.
                        d.Links.AddRange(new Link[] {
                            new Link()
                            {
                                // Each relation string here is also what the guard above and any
                                // client use to find the link, so the Relation and guard values
                                // must change together.
                                Anchor = new Anchor() { Href = "readers", Text = "Readers" },
                                Relation = "Readers"
                            },
                            new Link()
                            {
                                Anchor = new Anchor() { Href = "clear", Text = "Clear People from Area" },
                                Relation = "Clear"
                            },
                            new Link()
                            {
                                Anchor = new Anchor() { Href = "people", Text = "People in Area" },
                                Relation = "People"
                            }
                        });
                    }
                });

            // Create `LocalArea` Mapping: `Model -> Domain`
            CreateMap<LocalAreaInfo, LocalArea>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion

            // Declare Holiday Map
            #region Object Holiday
            // Create `Holiday` Mapping: `Domain -> Model`
            CreateMap<Holiday, HolidayInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/Holidays/{1}", s.InFolderId, s.Id)));

            // Create `Holiday` Mapping: `Model -> Domain`
            CreateMap<HolidayInfo, Holiday>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion

            #region Object Holiday Duration
            // Create `HolidayDuration` Mapping: `Domain -> Model`
            CreateMap<HolidayDuration, HolidayDurationItem>();

            // Create `HolidayDuration` Mapping: `Model -> Domain`
            CreateMap<HolidayDurationItem, HolidayDuration>();
            #endregion

            // Declare AccessLevel Map
            #region Object AccessLevel
            // Create `AccessLevel` Mapping: `Domain -> Model`
            CreateMap<AccessLevel, AccessLevelInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/accesslevels/{1}", s.InFolderId, s.Id)))
                .AfterMap((s, d) =>
                {
                    // Guard on "People" keeps repeated mappings onto the same destination from
                    // stacking duplicate People links.
                    if (d.Links.All(x => x.Relation != "People"))
                    {
                        // One link only; the array form matches the other AfterMap blocks so
                        // further links can be added to the set.
                        d.Links.AddRange(new Link[] {
                            new Link()
                            {
                                // Relative segment "people", resolved by the client against this
                                // access level's Href.
                                Anchor = new Anchor() { Href = "people", Text = "People" },
                                Relation = "People"
                            }
                        });
                    }
                });
            // Create `AccessLevel` Mapping: `Model -> Domain`
            CreateMap<AccessLevelInfo, AccessLevel>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion

            #region Object AccessLevelEntry
            // Create `AccessLevelEntry` Mapping: `Domain -> Model`
            CreateMap<AccessLevelEntry, AccessLevelEntryItem>();

            // Create `AccessLevelEntry` Mapping: `Model -> Domain`
            CreateMap<AccessLevelEntryItem, AccessLevelEntry>()
                .ForMember(x => x.ReaderCommonName, opt => opt.Ignore())
                .ForMember(x => x.ScheduleCommonName, opt => opt.Ignore())
                .ForMember(x => x.ReaderId, opt => opt.MapFrom(x => new ObjectId(x.ReaderId)))
                .ForMember(x => x.ScheduleId, opt => opt.MapFrom(x => new ObjectId(x.ScheduleId)));
            #endregion

            #region Object AccessLevelElevatorEntry
            // Create `AccessLevelElevatorEntry` Mapping: `Domain -> Model`
            CreateMap<AccessLevelElevatorEntry, AccessLevelElevatorEntryItem>();

            // Create `AccessLevelElevatorEntry` Mapping: `Model -> Domain`
            CreateMap<AccessLevelElevatorEntryItem, AccessLevelElevatorEntry>()
                .ForMember(x => x.ReaderCommonName, opt => opt.Ignore())
                .ForMember(x => x.ElevatorAccessLevelCommonName, opt => opt.Ignore())
                .ForMember(x => x.ReaderId, opt => opt.MapFrom(x => new ObjectId(x.ReaderId)))
                .ForMember(x => x.ElevatorAccessLevelId, opt => opt.MapFrom(x => new ObjectId(x.ElevatorAccessLevelId)));
            #endregion

            #region Object CardAssignment
            // Create `CardAssignment` Mapping: `Domain -> Model`
            CreateMap<CardAssignment, CardAssignmentInfo>()
                .ForMember(x => x.Key, o => o.MapFrom(s => s.Id.ToString()))
                .ForMember(x => x.Href, o => o.Ignore());

            // Create `CardAssignment` Mapping: `Model -> Domain`
            CreateMap<CardAssignmentInfo, CardAssignment>()
                .ForMember(x => x.Id, o => o.MapFrom(s => string.IsNullOrEmpty(s.Key) ? ObjectId.Empty : s.Key.AsObjectId()));
            #endregion

            #region Last Used Item Object
            // Create `LastUsedItem` Mapping: `Domain -> Model`
            CreateMap<DomainModel.LastUsedItem, Model.LastUsedItem>()
                .ForMember(x => x.SeenOnEventKey, o => o.MapFrom(s => s.SeenOnEventId.ToString()));

            // Create `LastUsedItem` Mapping: `Model -> Domain`
            CreateMap<Model.LastUsedItem, DomainModel.LastUsedItem>()
                .ForMember(x => x.SeenOnEventId, o => o.Ignore());
            #endregion

            #region Object Badge Type 
            // Declare BadgeType Map
            #region Object BadgeType
            // Create `BadgeType` Mapping: `Domain -> Model`
            CreateMap<BadgeType, BadgeTypeInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/badgetypes/{1}", s.InFolderId, s.Id)))
                .AfterMap((s, d) =>
                {
                    // Badge types advertise their field collection; the guard on "Fields" keeps
                    // the link from being added twice.
                    if (d.Links.All(x => x.Relation != "Fields"))
                    {
                        // Appended after the inherited base links, leaving those untouched.
                        d.Links.AddRange(new Link[] {
                        new Link()
                        {
                            // Relative segment pointing at the fields of this badge type.
                            Anchor = new Anchor() { Href = "fields", Text = "Fields" },
                            Relation = "Fields"
                        }
                    });
                    }
                });
            #endregion

            // Declare BadgeTypeField Map
            #region Object BadgeTypeField
            // Create `BadgeTypeField` Mapping: `Domain -> Model`
            CreateMap<BadgeTypeField, BadgeTypeFieldInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => s.GetBadgeTypeFieldLink()));
            // Each field subtype map inherits the base field map's configuration, including the
            // Href from GetBadgeTypeFieldLink and the shared KeepObject members, so only
            // subtype-specific members are matched by name.
            CreateMap<BadgeTypeTextField, BadgeTypeTextFieldInfo>()
                .IncludeBase<BadgeTypeField, BadgeTypeFieldInfo>();
            // Image fields reuse the same base field rules.
            CreateMap<BadgeTypeImageField, BadgeTypeImageFieldInfo>()
                .IncludeBase<BadgeTypeField, BadgeTypeFieldInfo>();
            // Barcode fields reuse the same base field rules.
            CreateMap<BadgeTypeBarcodeField, BadgeTypeBarcodeFieldInfo>()
                .IncludeBase<BadgeTypeField, BadgeTypeFieldInfo>();

            // Create `BadgeTypeField` Mapping: `Model -> Domain`
            CreateMap<BadgeTypeInfo, BadgeType>()
                .IncludeBase<BaseInfo, KeepObject>();
            // Reverse base map for fields; BadgeTypeInfo to BadgeType just above is the reverse of
            // the badge type map declared earlier in the constructor.
            CreateMap<BadgeTypeFieldInfo, BadgeTypeField>()
                .IncludeBase<BaseInfo, KeepObject>();
            // Incoming text field models inherit the base field reverse map, which in turn
            // includes BaseInfo to KeepObject.
            CreateMap<BadgeTypeTextFieldInfo, BadgeTypeTextField>()
                .IncludeBase<BadgeTypeFieldInfo, BadgeTypeField>();
            // Image field models reuse the base field reverse rules.
            CreateMap<BadgeTypeImageFieldInfo, BadgeTypeImageField>()
                .IncludeBase<BadgeTypeFieldInfo, BadgeTypeField>();
            // Barcode field models reuse the base field reverse rules.
            CreateMap<BadgeTypeBarcodeFieldInfo, BadgeTypeBarcodeField>()
                .IncludeBase<BadgeTypeFieldInfo, BadgeTypeField>();
            #endregion

            #region ID type fields
            // ID Photo field type
            CreateMap<BadgeTypeIdPhotoField, BadgeTypeIdPhotoFieldInfo>()
                .IncludeBase<BadgeTypeField, BadgeTypeFieldInfo>();
            // ID photo fields get both directions like the other field subtypes, each including
            // the matching base field map.
            CreateMap<BadgeTypeIdPhotoFieldInfo, BadgeTypeIdPhotoField>()
                .IncludeBase<BadgeTypeFieldInfo, BadgeTypeField>();
            #endregion
            #endregion

            // FLOORPLAN MAPS
            #region Floorplan
            // Create `Floorplan` Mapping: `Domain -> Model`
            CreateMap<Floorplan, FloorplanInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/floorplans/{1}", s.InFolderId, s.Id)))
                .AfterMap((s, d) =>
                {
                    // Floorplans expose their items; the "Items" guard stops a repeat mapping from
                    // adding the link a second time.
                    if (d.Links.All(x => x.Relation != "Items"))
                    {
                        // Appended after the links inherited from the base mapping.
                        d.Links.AddRange(new Link[] {
                            new Link()
                            {
                                // Relative segment for this floorplan's items collection.
                                Anchor = new Anchor() { Href = "items", Text = "Items" },
                                Relation = "Items"
                            }
                        });
                    }
                });

            // Create `Floorplan` Mapping: `Model -> Domain`
            CreateMap<FloorplanInfo, Floorplan>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion

            #region FloorplanItem
            // Create `FloorplanItem` Mapping: `Domain -> Model`
            CreateMap<FloorplanItem, FloorplanItemInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => s.GetFloorplanItemLink()));
            // Hardware items inherit the base item map, so their Href also comes from
            // GetFloorplanItemLink.
            CreateMap<FloorplanHardwareItem, FloorplanHardwareItemInfo>()
                .IncludeBase<FloorplanItem, FloorplanItemInfo>();
            // Label items inherit the same base item rules.
            CreateMap<FloorplanLabelItem, FloorplanLabelItemInfo>()
                .IncludeBase<FloorplanItem, FloorplanItemInfo>();

            // Create `FloorplanItem` Mapping: `Model -> Domain`
            CreateMap<FloorplanItemInfo, FloorplanItem>()
                .IncludeBase<BaseInfo, KeepObject>();
            // Incoming hardware item models reuse the base item reverse map, and through it
            // BaseInfo to KeepObject.
            CreateMap<FloorplanHardwareItemInfo, FloorplanHardwareItem>()
                .IncludeBase<FloorplanItemInfo, FloorplanItem>();
            // Incoming label item models reuse the base item reverse rules.
            CreateMap<FloorplanLabelItemInfo, FloorplanLabelItem>()
                .IncludeBase<FloorplanItemInfo, FloorplanItem>();
            #endregion

            #region KONE Cab Access
            // Create `KoneCabinAccess` Mapping: `Domain -> Model`
            CreateMap<KoneCabinAccess, KoneCabinAccessInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/konecabinaccess/{1}", s.InFolderId, s.Id)));
            // Create `KoneCabinAccess` Mapping: `Model -> Domain`
            CreateMap<KoneCabinAccessInfo, KoneCabinAccess>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion

            #region Object Holiday Types Configuration
            // Create `HolidayTypesConfiguration` Mapping: `Domain -> Model`
            CreateMap<DomainModel.HolidayTypesConfiguration, Model.HolidayTypesConfiguration>();
            // Create `HolidayTypesConfiguration` Mapping: `Model -> Domain`
            CreateMap<Model.HolidayTypesConfiguration, DomainModel.HolidayTypesConfiguration>();
            #endregion

            #region Holiday Day Object
            // Create `HolidayDay` Mapping: `Domain -> Model`
            CreateMap<HolidayDay, HolidayDayInfo>()
                .IncludeBase<KeepObject, BaseInfo>()                
                .ForMember(x => x.Href, o => o.MapFrom(s => string.Format("/api/f/{0}/holidaydays/{1}", s.InFolderId, s.Id)));

            // Create `HolidayDay` Mapping: `Model -> Domain`
            CreateMap<HolidayDayInfo, HolidayDay>()
                .IncludeBase<BaseInfo, KeepObject>();
            #endregion
        }
    }
}
