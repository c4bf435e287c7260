/*
 * AutoMapper profile that maps WebApi peripheral info types to domain peripheral objects and back,
 * plus maps for Schlage status, auxiliary authentication modules and assurance profiles. The maps
 * chain through IncludeBase: each reader type reuses the Dorvevia reader map, which reuses the
 * Dorvevia peripheral map, the general peripheral map and the BaseInfo/KeepObject map. On the way
 * out to info types, these inherited steps build hrefs from folder and object ids, read controller
 * details from the "Controller" link and add navigation links. The maps into domain objects
 * compute no members.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public class PeripheralMapperProfile : Profile
    {
        public PeripheralMapperProfile()
        {
            // Maps info types to domain objects, each map reusing its parent's configuration
            // through IncludeBase.
            CreateMap<PeripheralInfo, Peripheral>()
                .IncludeBase<BaseInfo, KeepObject>();

            CreateMap<DorveviaPeripheralInfo, DorveviaPeripheral>()
                .IncludeBase<PeripheralInfo, Peripheral>();

            CreateMap<DorveviaReaderInfo, DorveviaReader>()
                .IncludeBase<DorveviaPeripheralInfo, DorveviaPeripheral>();

            CreateMap<DorveviaInputInfo, DorveviaInput>()
                .IncludeBase<DorveviaPeripheralInfo, DorveviaPeripheral>();

            CreateMap<DorveviaOutputInfo, DorveviaOutput>()
                .IncludeBase<DorveviaPeripheralInfo, DorveviaPeripheral>();

            // Every outbound peripheral map below reaches this one through IncludeBase, so its
            // Href rule and Status link apply to all of them.
            CreateMap<Peripheral, PeripheralInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => o
                    .MapFrom(s => $"/api/f/{s.InFolderId}/peripherals/{s.Id}"))
                .AfterMap((s, d) =>
                {
                    // If the destination already holds a Status link, no second one is added;
                    // Links must be non-null here, or All throws.
                    if (d.Links.All(x => x.Relation != "Status"))
                    {
                        d.Links.Add(new Model.Link
                        {
                            Anchor = new Anchor { Href = "status", Text = "Status" },
                            Relation = "Status"
                        });
                    }
                });

            // All three controller members come from the object's link whose Relation is
            // "Controller"; SingleOrDefault throws if there is more than one such link.
            CreateMap<DorveviaPeripheral, DorveviaPeripheralInfo>()
                .IncludeBase<Peripheral, PeripheralInfo>()
                .ForMember(x => x.ControllerCommonName, o => o
                    .MapFrom(s => s.ObjectLinks.SingleOrDefault(x => x.Relation == "Controller").CommonName))
                .ForMember(x => x.ControllerHref, o => o
                    .MapFrom(s => $"/api/f/{s.InFolderId}/controllers/{s.ObjectLinks.SingleOrDefault(x => x.Relation == "Controller").LinkedObjectId}"))
                .ForMember(d => d.ControllerKey, o => o
                    .MapFrom(s => s.ObjectLinks.SingleOrDefault(l => l.Relation == "Controller").LinkedObjectId.ToString()));


            CreateMap<DorveviaReader, DorveviaReaderInfo>()
                .IncludeBase<DorveviaPeripheral, DorveviaPeripheralInfo>()
                .AfterMap((s, d) =>
                {
                    // Only Rex is checked, so a destination that already has a Rex link gets none
                    // of the four links, even if Contact, Strike or Slave are missing.
                    if (d.Links.All(x => x.Relation != "Rex"))
                    {
                        d.Links.AddRange(new[]
                        {
                            new Link { Anchor = new Anchor { Href = "rex", Text = "Request to Exit" }, Relation = "Rex" },
                            new Link { Anchor = new Anchor { Href = "contact", Text = "Door Contact" }, Relation = "Contact" },
                            new Link { Anchor = new Anchor { Href = "strike", Text = "Door Strike" }, Relation = "Strike" },
                            new Link { Anchor = new Anchor { Href = "slave", Text = "Slave Reader" }, Relation = "Slave" }
                        });
                    }
                });

            CreateMap<DorveviaInput, DorveviaInputInfo>()
                .IncludeBase<DorveviaPeripheral, DorveviaPeripheralInfo>();

            CreateMap<DorveviaOutput, DorveviaOutputInfo>()
                .IncludeBase<DorveviaPeripheral, DorveviaPeripheralInfo>();

            // Vendor reader types map like any Dorvevia reader, so their outbound results also get
            // the reader links, controller members and Status link.
            CreateMap<Ad400Reader, Ad400ReaderInfo>()
                .IncludeBase<DorveviaReader, DorveviaReaderInfo>();

            CreateMap<Ad400ReaderInfo, Ad400Reader>()
                .IncludeBase<DorveviaReaderInfo, DorveviaReader>();

            // Plain maps in both directions that match members by name.
            CreateMap<SchlageStatus, SchlageStatusItem>();
            CreateMap<SchlageStatusItem, SchlageStatus>();

            CreateMap<AperioReader, AperioReaderInfo>()
                .IncludeBase<DorveviaReader, DorveviaReaderInfo>();

            CreateMap<AperioReaderInfo, AperioReader>()
                .IncludeBase<DorveviaReaderInfo, DorveviaReader>();

            CreateMap<NdeReader, NdeReaderInfo>()
                .IncludeBase<DorveviaReader, DorveviaReaderInfo>();

            CreateMap<NdeReaderInfo, NdeReader>()
                .IncludeBase<DorveviaReaderInfo, DorveviaReader>();

            CreateMap<OsdpReader, OsdpReaderInfo>()
                .IncludeBase<DorveviaReader, DorveviaReaderInfo>();

            CreateMap<OsdpReaderInfo, OsdpReader>()
                .IncludeBase<DorveviaReaderInfo, DorveviaReader>();

            CreateMap<LeReader, LeReaderInfo>()
                .IncludeBase<DorveviaReader, DorveviaReaderInfo>();

            CreateMap<LeReaderInfo, LeReader>()
                .IncludeBase<DorveviaReaderInfo, DorveviaReader>();

            // Types with the same name exist in both namespaces, so each is qualified.
            CreateMap<DomainModel.AuxAuxiliaryAuthenticationModule, Model.AuxAuxiliaryAuthenticationModule>();
            CreateMap<Model.AuxAuxiliaryAuthenticationModule, DomainModel.AuxAuxiliaryAuthenticationModule>();

            CreateMap<DomainModel.AssuranceProfile, Model.AssuranceProfile>();
            CreateMap<Model.AssuranceProfile, Model.AssuranceProfile>();
        }
    }
}
