/*
 * Defines AutoMapper maps in both directions between the Keep domain objects for Bosch services,
 * panels, panel peripherals, status records, area authorities and area assignments and their Web
 * API info models. Maps from domain to API compute an `Href` from the object's folder id, its own
 * id and, for peripherals, its panel id. Several of them then append fixed navigation links in
 * `AfterMap`, guarded by a relation check so a link set is not added twice. Each panel model and
 * peripheral type reuses a shared base map through `IncludeBase`, so Href, links and ignored
 * members set on a base map carry over to the derived maps.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    /// <summary>
    /// AutoMapper profile whose constructor registers every map, so the maps exist only once the
    /// profile is added to a mapper configuration.
    /// </summary>
    public class BoschMapperProfile : Profile
    {
        public BoschMapperProfile()
        {
            // The service Href puts the folder id and service id into a fixed route; with
            // InFolderId 7 and Id 42 the result is "/api/f/7/boschservices/42". `IncludeBase`
            // pulls in the member rules of the KeepObject-to-BaseInfo map, and that map must be
            // configured for this to compile into a valid configuration.
            CreateMap<BoschService, Model.BoschServiceInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschservices/{s.Id.ToString()}"))
                .AfterMap((s, d) =>
                {
                    // Only the BoschPanels relation is checked, so BoschPanels and LastPing are
                    // added together or skipped together. `Links` must already be non-null at this
                    // point, because `All` is called on it directly.
                    if (d.Links.All(x => x.Relation != "BoschPanels"))
                    {
                        // Each Href here is a bare segment such as "lastping" rather than a full
                        // route, unlike the computed `Href` above.
                        d.Links.AddRange(new[]
                        {
                            new Link { Anchor = new Anchor { Href = "boschpanels", Text = "Bosch Panels" }, Relation = "BoschPanels"},
                            new Link { Anchor = new Anchor { Href = "lastping", Text = "Bosch Service Last Ping" }, Relation = "LastPing"}
                        });
                    }
                });

            // Status record pairs are mapped both ways by AutoMapper's default name matching, with
            // no custom member rules.
            CreateMap<PanelStatus, PanelStatusItem>();
            CreateMap<PanelStatusItem, PanelStatus>();

            CreateMap<AreaStatusItem, AreaStatus>();
            CreateMap<AreaStatus, AreaStatusItem>();

            CreateMap<BoschDoorStatus, BoschDoorStatusItem>();
            CreateMap<BoschDoorStatusItem, BoschDoorStatus>();

            CreateMap<BoschOutputStatus, BoschOutputStatusItem>();
            CreateMap<BoschOutputStatusItem, BoschOutputStatus>();

            CreateMap<PointStatus, PointStatusItem>();
            CreateMap<PointStatusItem, PointStatus>();

            // The reverse service map adds nothing beyond the base members, so the computed Href
            // and links are not read back into the domain object.
            CreateMap<Model.BoschServiceInfo, BoschService>().IncludeBase<BaseInfo, KeepObject>();

            CreateMap<BoschPanel, Model.BoschPanelInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschpanels/{s.Id.ToString()}"))
                .AfterMap((s, d) =>
                {
                    // The whole ten-link set depends only on the BoschAreas relation. If
                    // BoschAreas is already present, none of the other nine links are added, even
                    // if some of them are missing.
                    if (d.Links.All(x => x.Relation != "BoschAreas"))
                    {
                        d.Links.AddRange(new[]
                        {
                            new Link {Anchor = new Anchor { Href = "boschareas", Text = "Bosch Areas" }, Relation = "BoschAreas" },
                            new Link {Anchor = new Anchor { Href = "boschauthoritylevels", Text = "Bosch Authority Levels" }, Relation = "BoschAuthorityLevels" },
                            new Link {Anchor = new Anchor { Href = "boschdoors", Text = "Bosch Doors" }, Relation = "BoschDoors" },
                            new Link {Anchor = new Anchor { Href = "boschoutputs", Text = "Bosch Outputs" }, Relation = "BoschOutputs" },
                            new Link {Anchor = new Anchor { Href = "boschpoints", Text = "Bosch Points" }, Relation = "BoschPoints" },
                            new Link {Anchor = new Anchor { Href = "boschskeds", Text = "Bosch Skeds" }, Relation = "BoschSkeds" },
                            new Link {Anchor = new Anchor { Href = "boschusers", Text = "Bosch Users" }, Relation = "BoschUsers" },
                            new Link {Anchor = new Anchor { Href = "status", Text = "Bosch Panel Status" }, Relation = "Status" },
                            new Link {Anchor = new Anchor { Href = "boschdevices", Text = "Bosch Devices" }, Relation = "BoschDevices" },
                            new Link {Anchor = new Anchor { Href = "lastping", Text = "Bosch Panel Last Ping" }, Relation = "LastPing" }
                        });
                    }
                });

            // `Ignore` leaves `BoschServiceId` on the destination as it was, so mapping an
            // incoming panel model cannot change which service the panel belongs to.
            CreateMap<Model.BoschPanelInfo, BoschPanel>()
                .IncludeBase<BaseInfo, KeepObject>()
                .ForMember(d => d.BoschServiceId, o => o.Ignore());

            // Each concrete panel model includes the BoschPanel map, so for example a B3512 gets
            // the boschpanels Href and the ten panel links without repeating them here. The pairs
            // that follow apply the same pattern to each model in both directions.
            CreateMap<B3512, B3512Info>()
                .IncludeBase<BoschPanel, Model.BoschPanelInfo>();

            CreateMap<B3512Info, B3512>()
                .IncludeBase<Model.BoschPanelInfo, BoschPanel>();

            CreateMap<B4512, B4512Info>()
                .IncludeBase<BoschPanel, Model.BoschPanelInfo>();

            CreateMap<B4512Info, B4512>()
                .IncludeBase<Model.BoschPanelInfo, BoschPanel>();

            CreateMap<B5512, B5512Info>()
                .IncludeBase<BoschPanel, Model.BoschPanelInfo>();

            CreateMap<B5512Info, B5512>()
                .IncludeBase<Model.BoschPanelInfo, BoschPanel>();

            CreateMap<B6512, B6512Info>()
                .IncludeBase<BoschPanel, Model.BoschPanelInfo>();

            CreateMap<B6512Info, B6512>()
                .IncludeBase<Model.BoschPanelInfo, BoschPanel>();

            CreateMap<B8512G, B8512GInfo>()
                .IncludeBase<BoschPanel, Model.BoschPanelInfo>();

            CreateMap<B8512GInfo, B8512G>()
                .IncludeBase<Model.BoschPanelInfo, BoschPanel>();

            CreateMap<B9512G, B9512GInfo>()
                .IncludeBase<BoschPanel, Model.BoschPanelInfo>();

            CreateMap<B9512GInfo, B9512G>()
                .IncludeBase<Model.BoschPanelInfo, BoschPanel>();

            CreateMap<D7412Gv4, D7412Gv4Info>()
                .IncludeBase<BoschPanel, Model.BoschPanelInfo>();

            CreateMap<D7412Gv4Info, D7412Gv4>()
                .IncludeBase<Model.BoschPanelInfo, BoschPanel>();

            CreateMap<D9412Gv4, D9412Gv4Info>()
                .IncludeBase<BoschPanel, Model.BoschPanelInfo>();

            CreateMap<D9412Gv4Info, D9412Gv4>()
                .IncludeBase<Model.BoschPanelInfo, BoschPanel>();

            // This base peripheral map defines no Href or links. Each peripheral type below adds
            // its own nested route.
            CreateMap<BoschPanelPeripheral, Model.BoschPanelPeripheralInfo>()
                .IncludeBase<KeepObject, BaseInfo>();

            // Both parent ids are ignored, so every peripheral map that includes this base keeps
            // its existing service and panel ownership when mapped from an API model.
            CreateMap<Model.BoschPanelPeripheralInfo, BoschPanelPeripheral>()
                .IncludeBase<BaseInfo, KeepObject>()
                .ForMember(d => d.BoschServiceId, o => o.Ignore())
                .ForMember(d => d.BoschPanelId, o => o.Ignore());

            // Peripheral Hrefs are nested under the owning panel; with InFolderId 3, BoschPanelId
            // 5 and Id 9 the area Href is "/api/f/3/boschpanels/5/boschareas/9".
            CreateMap<BoschArea, BoschAreaInfo>()
                .IncludeBase<BoschPanelPeripheral, Model.BoschPanelPeripheralInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschpanels/{s.BoschPanelId.ToString()}/boschareas/{s.Id.ToString()}"))
                .AfterMap((s, d) =>
                {
                    // Areas, doors, outputs and points each add a single Status link whose
                    // relation is shared, and only the display text differs. The guard checks that
                    // same relation, so the link is added at most once.
                    if (d.Links.All(x => x.Relation != "Status"))
                    {
                        d.Links.AddRange(new[] { new Link { Anchor = new Anchor { Href = "status", Text = "Bosch Area Status" }, Relation = "Status" } });
                    }
                });

            CreateMap<BoschAreaInfo, BoschArea>()
                .IncludeBase<Model.BoschPanelPeripheralInfo, BoschPanelPeripheral>();

            // Authority levels, like skeds, users and devices, get a nested Href but no extra
            // links.
            CreateMap<BoschAuthorityLevel, BoschAuthorityLevelInfo>()
                .IncludeBase<BoschPanelPeripheral, Model.BoschPanelPeripheralInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschpanels/{s.BoschPanelId.ToString()}/boschauthoritylevels/{s.Id.ToString()}"));

            // The reverse peripheral maps rely entirely on the base include, which supplies the
            // two ignored parent ids.
            CreateMap<BoschAuthorityLevelInfo, BoschAuthorityLevel>()
                .IncludeBase<Model.BoschPanelPeripheralInfo, BoschPanelPeripheral>();

            CreateMap<BoschDoor, BoschDoorInfo>()
                .IncludeBase<BoschPanelPeripheral, Model.BoschPanelPeripheralInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschpanels/{s.BoschPanelId.ToString()}/boschdoors/{s.Id.ToString()}"))
                .AfterMap((s, d) =>
                {
                    if (d.Links.All(x => x.Relation != "Status"))
                    {
                        // The relative "status" Href mirrors the panel-level Status link but
                        // refers to a single door.
                        d.Links.AddRange(new[] { new Link { Anchor = new Anchor { Href = "status", Text = "Bosch Door Status" }, Relation = "Status" } });
                    }
                });

            CreateMap<BoschDoorInfo, BoschDoor>()
                .IncludeBase<Model.BoschPanelPeripheralInfo, BoschPanelPeripheral>();

            CreateMap<BoschOutput, BoschOutputInfo>()
                .IncludeBase<BoschPanelPeripheral, Model.BoschPanelPeripheralInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschpanels/{s.BoschPanelId.ToString()}/boschoutputs/{s.Id.ToString()}"))
                .AfterMap((s, d) =>
                {
                    if (d.Links.All(x => x.Relation != "Status"))
                    {
                        // Same guard pattern as doors. A pre-existing Status link of any text
                        // suppresses this one.
                        d.Links.AddRange(new[] { new Link { Anchor = new Anchor { Href = "status", Text = "Bosch Output Status" }, Relation = "Status" } });
                    }
                });

            CreateMap<BoschOutputInfo, BoschOutput>()
                .IncludeBase<Model.BoschPanelPeripheralInfo, BoschPanelPeripheral>();

            CreateMap<BoschPoint, BoschPointInfo>()
                .IncludeBase<BoschPanelPeripheral, Model.BoschPanelPeripheralInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschpanels/{s.BoschPanelId.ToString()}/boschpoints/{s.Id.ToString()}"))
                .AfterMap((s, d) =>
                {
                    if (d.Links.All(x => x.Relation != "Status"))
                    {
                        // Points follow the identical single-link rule.
                        d.Links.AddRange(new[] { new Link { Anchor = new Anchor { Href = "status", Text = "Bosch Point Status" }, Relation = "Status" } });
                    }
                });

            CreateMap<BoschPointInfo, BoschPoint>()
                .IncludeBase<Model.BoschPanelPeripheralInfo, BoschPanelPeripheral>();

            // Skeds get only the nested Href.
            CreateMap<BoschSked, BoschSkedInfo>()
                .IncludeBase<BoschPanelPeripheral, Model.BoschPanelPeripheralInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschpanels/{s.BoschPanelId.ToString()}/boschskeds/{s.Id.ToString()}"));

            CreateMap<BoschSkedInfo, BoschSked>()
                .IncludeBase<Model.BoschPanelPeripheralInfo, BoschPanelPeripheral>();

            // Users get only the nested Href.
            CreateMap<BoschUser, BoschUserInfo>()
                .IncludeBase<BoschPanelPeripheral, Model.BoschPanelPeripheralInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschpanels/{s.BoschPanelId.ToString()}/boschusers/{s.Id.ToString()}"));

            CreateMap<BoschUserInfo, BoschUser>()
                .IncludeBase<Model.BoschPanelPeripheralInfo, BoschPanelPeripheral>();

            // Area authorities use KeepObject as their base rather than the peripheral base, so
            // their Href sits directly under the folder with no panel segment and no parent ids
            // are ignored on the reverse map.
            CreateMap<AreaAuthority, AreaAuthorityInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/areaauthorities/{s.Id.ToString()}"));

            CreateMap<AreaAuthorityInfo, AreaAuthority>()
                .IncludeBase<BaseInfo, KeepObject>();

            // Area assignments use the same folder-level route shape as area authorities.
            CreateMap<AreaAssignment, AreaAssignmentInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/areaassignments/{s.Id.ToString()}"));

            CreateMap<AreaAssignmentInfo, AreaAssignment>()
                .IncludeBase<BaseInfo, KeepObject>();

            // Devices are nested under the panel, matching the "boschdevices" link that the panel
            // map adds.
            CreateMap<BoschDevice, BoschDeviceInfo>()
                .IncludeBase<BoschPanelPeripheral, Model.BoschPanelPeripheralInfo>()
                .ForMember(d => d.Href, o => o.MapFrom(s => $"/api/f/{s.InFolderId}/boschpanels/{s.BoschPanelId.ToString()}/boschdevices/{s.Id.ToString()}"));

            // The final reverse map ignores the device's service and panel ids through the
            // peripheral base include.
            CreateMap<BoschDeviceInfo, BoschDevice>()
                .IncludeBase<Model.BoschPanelPeripheralInfo, BoschPanelPeripheral>();
        }
    }
}
