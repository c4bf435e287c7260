/*
 * Maps people and their addresses, card assignments and elevator user settings between domain
 * objects and API models. The Person map builds the person's Href and adds navigation links. It
 * then sets each nested item's Href from the person's folder and id plus the item's key, which is
 * why the nested item maps ignore Href. The reverse map leaves addresses and card assignments out.
 * Address and elevator-setting subtypes inherit their key conversions through IncludeBase.
 */
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System.Linq;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{

    public class PersonMapperProfile : Profile
    {
        public PersonMapperProfile()
        {
            CreateMap<DomainModel.Person, PersonInfo>().IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href,
                           o => o.MapFrom(s => $"/api/f/{s.InFolderId}/people/{s.Id}"))
                .AfterMap((s, d) =>
                {
                    // All the links are added at once, and only when no link already has relation
                    // "Addresses". Mapping onto a destination that already carries them therefore
                    // does not duplicate them.
                    if (d.Links.All(x => x.Relation != "Addresses"))
                    {
                        d.Links.AddRange(new[]
                        {
                            new Link {Anchor = new Anchor {Href = "addresses", Text = "Addresses"}, Relation = "Addresses"},
                            new Link { Anchor = new Anchor { Href = "user", Text = "User" }, Relation = "User" },
                            new Link { Anchor = new Anchor { Href = "accesslevels", Text = "Access Levels" }, Relation = "AccessLevels" },
                            new Link { Anchor = new Anchor { Href = "cards", Text = "Card Assignments" }, Relation = "Cards" },
                            new Link { Anchor = new Anchor { Href = "visiting", Text = "Visiting" }, Relation = "Visiting" },
                            new Link { Anchor = new Anchor { Href = "visitors", Text = "Visitors" }, Relation = "Visitors" },
                            new Link { Anchor = new Anchor { Href = "compareimage", Text = "Compare Image" }, Relation = "CompareImage" },
                            new Link { Anchor = new Anchor { Href = "elevatorusersettings", Text = "Elevator User Settings" }, Relation = "ElevatorUserSettings" }
                        });
                    }

                    // This runs after the member maps, so each nested Href can use the source
                    // person's ids. Null entries are skipped, and ToList gives access to
                    // List.ForEach. For example, folder 3, person 9 and address key k give
                    // "/api/f/3/people/9/addresses/k".
                    d.Addresses.Where(x => x != null)
                         .ToList()
                         .ForEach(x =>  x.Href = $"/api/f/{s.InFolderId}/people/{s.Id}/addresses/{x.Key}");

                    d.ElevatorUserSettings.Where(x => x != null)
                        .ToList()
                        .ForEach(x => x.Href = $"/api/f/{s.InFolderId}/people/{s.Id}/elevatorusersettings/{x.ControllerKey}");

                    d.CardAssignments.Where(x => x != null)
                         .ToList()
                         .ForEach(x => x.Href = $"/api/f/{s.InFolderId}/people/{s.Id}/cards/{x.Key}");

                    });
            
            // Addresses and CardAssignments are ignored, so mapping a PersonInfo onto an existing
            // person leaves those collections as they were.
            CreateMap<PersonInfo, DomainModel.Person>().IncludeBase<BaseInfo, KeepObject>()
                .ForMember(x => x.CardAssignments, o => o.Ignore())
                .ForMember(x => x.Addresses, o => o.Ignore());

            // Href is left unmapped here because the Person AfterMap fills it in. Key is the
            // string form of the ObjectId.
            CreateMap<Address, AddressInfo>()
                .ForMember(x => x.Href, o => o.Ignore())
                .ForMember(x => x.Key, o => o.MapFrom(s => s.Id.ToString()));
            // A null or empty Key becomes ObjectId.Empty, so a blank key never reaches AsObjectId.
            // Any other Key is converted with AsObjectId.
            CreateMap<AddressInfo, Address>()
                .ForMember(x => x.Id, o => o.MapFrom(s => string.IsNullOrEmpty(s.Key) ? ObjectId.Empty : s.Key.AsObjectId())); 

            CreateMap<EmailAddress, EmailAddressInfo>().IncludeBase<Address, AddressInfo>();
            CreateMap<EmailAddressInfo, EmailAddress>().IncludeBase<AddressInfo, Address>();

            CreateMap<Phone, PhoneInfo>().IncludeBase<Address, AddressInfo>();
            CreateMap<PhoneInfo, Phone>().IncludeBase<AddressInfo, Address>();

            CreateMap<MailingAddress, MailingAddressInfo>().IncludeBase<Address, AddressInfo>();
            CreateMap<MailingAddressInfo, MailingAddress>().IncludeBase<AddressInfo, Address>();

            // Elevator User Settings mapping
            CreateMap<DomainModel.ElevatorUserSettings, ElevatorUserSettingsInfo>()
                .ForMember(x => x.Href, o => o.Ignore())
                .ForMember(x => x.ControllerKey, o => o.MapFrom(s => s.ControllerId.ToString()));

            // This mirrors the address rule: ControllerKey is the string form of ControllerId, and
            // a null or empty ControllerKey maps back to ObjectId.Empty.
            CreateMap<ElevatorUserSettingsInfo, ElevatorUserSettings>()
                .ForMember(x => x.ControllerId, o => o.MapFrom(s => string.IsNullOrEmpty(s.ControllerKey) ? ObjectId.Empty : s.ControllerKey.AsObjectId()));

            // Each vendor-specific settings type reuses the base settings map, so the
            // ControllerKey conversion and the ignored Href apply to it too.
            CreateMap<OtisElevatorUserSettings, OtisElevatorUserSettingsInfo>().IncludeBase<ElevatorUserSettings, ElevatorUserSettingsInfo>();
            CreateMap<OtisElevatorUserSettingsInfo, OtisElevatorUserSettings>().IncludeBase<ElevatorUserSettingsInfo, ElevatorUserSettings>();

            CreateMap<KoneElevatorUserSettings, KoneElevatorUserSettingsInfo>().IncludeBase<ElevatorUserSettings, ElevatorUserSettingsInfo>();
            CreateMap<KoneElevatorUserSettingsInfo, KoneElevatorUserSettings>().IncludeBase<ElevatorUserSettingsInfo, ElevatorUserSettings>();

            CreateMap<ThyssenKruppElevatorUserSettings, ThyssenKruppElevatorUserSettingsInfo>().IncludeBase<ElevatorUserSettings, ElevatorUserSettingsInfo>();
            CreateMap<ThyssenKruppElevatorUserSettingsInfo, ThyssenKruppElevatorUserSettings>().IncludeBase<ElevatorUserSettingsInfo, ElevatorUserSettings>();
        }
    }
}
