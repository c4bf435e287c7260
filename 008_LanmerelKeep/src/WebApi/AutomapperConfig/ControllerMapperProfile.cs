/*
 * Declares the two-way AutoMapper conversions between the domain model's records and the web API's
 * model shapes. These cover status items, destination dispatch and reader settings, controllers,
 * downstream panels, communication port definitions and active ports. Each concrete controller or
 * panel pair is chained to its parent pair with IncludeBase. So mapping an Ep1501 picks up the
 * Dorvevia controller rules, then the generic controller rules, then the base record rules. The
 * outbound controller and downstream maps build each record's Href from its folder and parent ids.
 * After copying members, they append a fixed set of navigation links, guarded so that a list
 * already holding them gets nothing added twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Controllers;
using Lanmerel.Keep.WebApi.Model;
using DestinationDispatchSettings = Lanmerel.Keep.DomainModel.DestinationDispatchSettings;
using OtisDestinationDispatchSettings = Lanmerel.Keep.DomainModel.OtisDestinationDispatchSettings;
using KoneDestinationDispatchSettings = Lanmerel.Keep.DomainModel.KoneDestinationDispatchSettings;
using ThyssenKruppDestinationDispatchSettings = Lanmerel.Keep.DomainModel.ThyssenKruppDestinationDispatchSettings;
using DestinationReaderSettings = Lanmerel.Keep.DomainModel.DestinationReaderSettings;
using OtisDestinationReaderSettings = Lanmerel.Keep.DomainModel.OtisDestinationReaderSettings;
using KoneDestinationReaderSettings = Lanmerel.Keep.DomainModel.KoneDestinationReaderSettings;
using ThyssenKruppDestinationReaderSettings = Lanmerel.Keep.DomainModel.ThyssenKruppDestinationReaderSettings;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    /// <summary>
    /// Holds no state of its own; all the work happens in the constructor, which registers the maps
    /// on the profile. They take effect only after an AutoMapper configuration loads this profile,
    /// and calling Map for a type pair that has no registered map throws. To add a new controller
    /// or panel model, declare both directions and chain each one with IncludeBase to the Dorvevia
    /// pair that runs the same way. Swapping the type arguments in IncludeBase would name a base
    /// map of the opposite direction.
    /// </summary>
    public class ControllerMapperProfile : Profile
    {
        /// <summary>
        /// All maps are declared here once, when the profile is built. Both directions are declared
        /// for every pair because the interface reads records out and also accepts edited shapes
        /// back in. Some inbound maps ignore members: ControllerId on downstream panels and
        /// ActivePorts on Dorvevia controllers. A request body therefore never sets those members,
        /// and they keep whatever value the destination object already holds. The dispatch and
        /// reader settings use aliases so the bare names mean the domain types, and the web model
        /// types are written out as WebApi.Model. Swapping the aliases would reverse the direction
        /// of every one of those maps without any compile error.
        /// </summary>
        public ControllerMapperProfile()
        {
            //--- Status Mappings ---//
            //ControllerStatus -> ControllerStatusItem
            CreateMap<ControllerStatus, ControllerStatusItem>();
            //ControllerStatusItem -> ControllerStatus
            CreateMap<ControllerStatusItem, ControllerStatus>();

            //DownstreamStatus -> DownstreamStatusItem
            CreateMap<DownstreamStatus, DownstreamStatusItem>();
            //DownstreamStatusItem -> DownstreamStatus
            CreateMap<DownstreamStatusItem, DownstreamStatus>();

            //PeripheralStatus -> PeripheralStatusItem
            CreateMap<PeripheralStatus, PeripheralStatusItem>();
            //PeripheralStatusItem -> PeripheralStatus
            CreateMap<PeripheralStatusItem, PeripheralStatus>();
            //ReaderStatus -> ReaderStatusItem
            CreateMap<ReaderStatus, ReaderStatusItem>()
                .IncludeBase<PeripheralStatus, PeripheralStatusItem>();
            //ReaderStatusItem -> ReaderStatus
            CreateMap<ReaderStatusItem, ReaderStatus>()
                .IncludeBase<PeripheralStatusItem, PeripheralStatus>();
            //InputStatus -> InputStatusItem
            CreateMap<InputStatus, InputStatusItem>()
                .IncludeBase<PeripheralStatus, PeripheralStatusItem>();
            //InputStatusItem -> InputStatus
            CreateMap<InputStatusItem, InputStatus>()
                .IncludeBase<PeripheralStatusItem, PeripheralStatus>();
            //OutputStatus -> OutputStatusItem
            CreateMap<OutputStatus, OutputStatusItem>()
                .IncludeBase<PeripheralStatus, PeripheralStatusItem>();
            //OutputStatusItem -> OutputStatus
            CreateMap<OutputStatusItem, OutputStatus>()
                .IncludeBase<PeripheralStatusItem, PeripheralStatus>();

            //--- Dispatch Mappings ---//
            //DestinationDispatchSettings -> DestinationDispatchSettings
            CreateMap<DestinationDispatchSettings, WebApi.Model.DestinationDispatchSettings>();
            //DestinationDispatchSettings -> DestinationDispatchSettings
            CreateMap<WebApi.Model.DestinationDispatchSettings, DestinationDispatchSettings>();
            //OtisDestinationDispatchSettings -> OtisDestinationDispatchSettings
            CreateMap<OtisDestinationDispatchSettings, WebApi.Model.OtisDestinationDispatchSettings>()
                .IncludeBase<DestinationDispatchSettings, WebApi.Model.DestinationDispatchSettings>();
            //OtisDestinationDispatchSettings -> OtisDestinationDispatchSettings
            CreateMap<WebApi.Model.OtisDestinationDispatchSettings, OtisDestinationDispatchSettings>()
                .IncludeBase<WebApi.Model.DestinationDispatchSettings, DestinationDispatchSettings>();
            //KoneDestinationDispatchSettings -> KoneDestinationDispatchSettings
            CreateMap<KoneDestinationDispatchSettings, WebApi.Model.KoneDestinationDispatchSettings>()
                .IncludeBase<DestinationDispatchSettings, WebApi.Model.DestinationDispatchSettings>();
            //KoneDestinationDispatchSettings -> KoneDestinationDispatchSettings
            CreateMap<WebApi.Model.KoneDestinationDispatchSettings, KoneDestinationDispatchSettings>()
                .IncludeBase<WebApi.Model.DestinationDispatchSettings, DestinationDispatchSettings>();
            //ThyssenKruppDestinationDispatchSettings -> ThyssenKruppDestinationDispatchSettings
            CreateMap<ThyssenKruppDestinationDispatchSettings, WebApi.Model.ThyssenKruppDestinationDispatchSettings>()
                .IncludeBase<DestinationDispatchSettings, WebApi.Model.DestinationDispatchSettings>();
            //ThyssenKruppDestinationDispatchSettings -> ThyssenKruppDestinationDispatchSettings
            CreateMap<WebApi.Model.ThyssenKruppDestinationDispatchSettings, ThyssenKruppDestinationDispatchSettings>()
                .IncludeBase<WebApi.Model.DestinationDispatchSettings, DestinationDispatchSettings>();
            //DestinationReaderSettings -> DestinationReaderSettings
            CreateMap<DestinationReaderSettings, WebApi.Model.DestinationReaderSettings>();
            //DestinationReaderSettings -> DestinationReaderSettings
            CreateMap<WebApi.Model.DestinationReaderSettings, DestinationReaderSettings>();
            //OtisDestinationReaderSettings -> OtisDestinationReaderSettings
            CreateMap<OtisDestinationReaderSettings, WebApi.Model.OtisDestinationReaderSettings>()
                .IncludeBase<DestinationReaderSettings, WebApi.Model.DestinationReaderSettings>();
            //OtisDestinationReaderSettings -> OtisDestinationReaderSettings
            CreateMap<WebApi.Model.OtisDestinationReaderSettings, OtisDestinationReaderSettings>()
                .IncludeBase<WebApi.Model.DestinationReaderSettings, DestinationReaderSettings>();
            //KoneDestinationReaderSettings -> KoneDestinationReaderSettings
            CreateMap<KoneDestinationReaderSettings, WebApi.Model.KoneDestinationReaderSettings>()
                .IncludeBase<DestinationReaderSettings, WebApi.Model.DestinationReaderSettings>();
            //KoneDestinationReaderSettings -> KoneDestinationReaderSettings
            CreateMap<WebApi.Model.KoneDestinationReaderSettings, KoneDestinationReaderSettings>()
                .IncludeBase<WebApi.Model.DestinationReaderSettings, DestinationReaderSettings>();
            //ThyssenKruppDestinationReaderSettings -> ThyssenKruppDestinationReaderSettings
            CreateMap<ThyssenKruppDestinationReaderSettings, WebApi.Model.ThyssenKruppDestinationReaderSettings>()
                .IncludeBase<DestinationReaderSettings, WebApi.Model.DestinationReaderSettings>();
            //ThyssenKruppDestinationReaderSettings -> ThyssenKruppDestinationReaderSettings
            CreateMap<WebApi.Model.ThyssenKruppDestinationReaderSettings, ThyssenKruppDestinationReaderSettings>()
                .IncludeBase<WebApi.Model.DestinationReaderSettings, DestinationReaderSettings>();

            //--- Controller Mappings ---//
            //ControllerInfo -> Controller

            CreateMap<ControllerInfo, Controller>()
                .IncludeBase<BaseInfo, KeepObject>();
            //Controller -> ControllerInfo
            CreateMap<Controller, ControllerInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(d => d.Href, o => { o.MapFrom(s => string.Format("/api/f/{0}/controllers/{1}", s.InFolderId, s.Id)); })
                .AfterMap((s, d) =>
                {
                    // The Downstream relation is the marker for the whole block below. If any link
                    // already carries it, none of the seventeen links are added; if none does, all
                    // of them are. This stops the step from doubling the list whenever it runs
                    // against an Info that already holds these links. Only that one relation is
                    // tested, so a list holding Status but not Downstream would end up with a
                    // second Status. Links must be non-null here, because All throws on a null
                    // source. For example, an empty list gains seventeen links, while a list
                    // already holding Downstream is left as it is.
                    if (d.Links.All(x => x.Relation != "Downstream"))
                    {
                        // The seventeen links are appended in this order after any links the
                        // record already had, so existing entries keep their positions. Each Href
                        // is a bare segment with no leading slash. The record's own Href, built
                        // above from InFolderId and Id, is a full path, such as
                        // "/api/f/7/controllers/42" for folder 7 and controller 42. Text is a
                        // display label and does not always match Relation, as with "Local Areas"
                        // for LocalAreas or "Set Version" for Version, so code that looks up a
                        // link should match on Relation. A link added to this array reaches only
                        // records whose list lacks Downstream.
                        d.Links.AddRange(new[] {
                                new Link { Anchor = new Anchor { Href = "downstream", Text = "Downstream" }, Relation = "Downstream" },
                                new Link { Anchor = new Anchor { Href = "peripherals", Text = "Peripherals" }, Relation = "Peripherals" },
                                new Link { Anchor = new Anchor { Href = "readers", Text = "Readers" }, Relation = "Readers" },
                                new Link { Anchor = new Anchor { Href = "inputs", Text = "Inputs" }, Relation = "Inputs" },
                                new Link { Anchor = new Anchor { Href = "outputs", Text = "Outputs" }, Relation = "Outputs" },
                                new Link { Anchor = new Anchor { Href = "instance", Text = "Instance" }, Relation = "Instance" },
                                new Link { Anchor = new Anchor { Href = "cardformats", Text = "CardFormats" }, Relation = "CardFormats" },
                                new Link { Anchor = new Anchor { Href = "localareas", Text = "Local Areas" }, Relation = "LocalAreas" },
                                new Link { Anchor = new Anchor { Href = "comports", Text = "Communication Ports" }, Relation = "CommunicationPorts" },
                                new Link { Anchor = new Anchor { Href = "version", Text = "Set Version" }, Relation = "Version" },
                                new Link { Anchor = new Anchor { Href = "lastupdatedon", Text = "Set Last Updated On" }, Relation = "LastUpdatedOn" },
                                new Link { Anchor = new Anchor { Href = "activeports", Text = "Set Active Port" }, Relation = "ActivePorts" },
                                new Link { Anchor = new Anchor { Href = "cards", Text = "Card Assignments" }, Relation = "Cards" },
                                new Link { Anchor = new Anchor { Href = "status", Text = "Status" }, Relation = "Status" },
                                new Link { Anchor = new Anchor { Href = "triggers", Text = "Triggers" }, Relation = "Triggers" },
                                new Link { Anchor = new Anchor { Href = "procedures", Text = "Procedures" }, Relation = "Procedures" },
                                new Link { Anchor = new Anchor { Href = "batch", Text = "Event Batch" }, Relation = "Batch" }
                        });
                    }
                });
            //DorveviaControllerInfo -> DorveviaController
            CreateMap<DorveviaControllerInfo, DorveviaController>()
                .IncludeBase<ControllerInfo, Controller>()
                .ForMember(d => d.ActivePorts, o => { o.Ignore(); });
            //DorveviaController -> DorveviaControllerInfo
            CreateMap<DorveviaController, DorveviaControllerInfo>()
                .IncludeBase<Controller, ControllerInfo>()
                .ForMember(d => d.Status, o => o.MapFrom(s => s.Status));

            //Ep1501Info -> Ep1501
            CreateMap<Ep1501Info, Ep1501>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Ep1501 -> Ep1501Info
            CreateMap<Ep1501, Ep1501Info>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Lp1501Info -> Lp1501
            CreateMap<Lp1501Info, Lp1501>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Lp1501 -> Lp1501Info
            CreateMap<Lp1501, Lp1501Info>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Ep1502Info -> Ep1502
            CreateMap<Ep1502Info, Ep1502>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Ep1502 -> Ep1502Info
            CreateMap<Ep1502, Ep1502Info>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Lp3202Info -> Lp3202
            CreateMap<Lp3202Info, Lp3202>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Lp3202 -> Lp3202Info
            CreateMap<Lp3202, Lp3202Info>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Ep2500Info -> Ep2500
            CreateMap<Ep2500Info, Ep2500>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Ep2500 -> Ep2500Info
            CreateMap<Ep2500, Ep2500Info>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Lp3200Info -> Lp3200
            CreateMap<Lp3200Info, Lp3200>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Lp3200 -> Lp3200Info
            CreateMap<Lp3200, Lp3200Info>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Ep4502Info -> Ep4502
            CreateMap<Ep4502Info, Ep4502>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Ep4502 -> Ep4502Info
            CreateMap<Ep4502, Ep4502Info>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Lp4502Info -> Lp4502
            CreateMap<Lp4502Info, Lp4502>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Lp4502 -> Lp4502Info
            CreateMap<Lp4502, Lp4502Info>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //M5_ICInfo -> M5_IC
            CreateMap<M5_ICInfo, M5_IC>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //M5_IC -> M5_ICInfo
            CreateMap<M5_IC, M5_ICInfo>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Pim400_1501Info -> Pim400_1501
            CreateMap<Pim400_1501Info, Pim400_1501>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Pim400_1501 -> Pim400_1501Info
            CreateMap<Pim400_1501, Pim400_1501Info>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Ax_SscInfo -> Ax_Ssc
            CreateMap<Ax_SscInfo, Ax_Ssc>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Ax_Ssc -> Ax_SscInfo
            CreateMap<Ax_Ssc, Ax_SscInfo>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Pw6k1IcInfo -> Pw6K1Ic
            CreateMap<Pw6k1IcInfo, Pw6K1Ic>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Pw6K1Ic -> Pw6k1IcInfo
            CreateMap<Pw6K1Ic, Pw6k1IcInfo>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //Pro32IcInfo -> Pro32Ic
            CreateMap<Pro32IcInfo, Pro32Ic>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //Pro32Ic -> Pro32IcInfo
            CreateMap<Pro32Ic, Pro32IcInfo>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();
            //MS_ICSInfo -> MS_ICS
            CreateMap<MS_ICSInfo, MS_ICS>()
                .IncludeBase<DorveviaControllerInfo, DorveviaController>();
            //MS_ICS -> MS_ICSInfo
            CreateMap<MS_ICS, MS_ICSInfo>()
                .IncludeBase<DorveviaController, DorveviaControllerInfo>();

            //--- Downstream Mappings ---//
            //Downstream -> DownstreamInfo
            CreateMap<Downstream, DownstreamInfo>()
                .IncludeBase<KeepObject, BaseInfo>()
                .ForMember(x => x.Href, o => { o.MapFrom(s => string.Format("/api/f/{0}/controllers/{1}/downstream/{2}",
                    s.InFolderId, s.ControllerId, s.Id)); })
                .AfterMap((s, d) =>
                {
                    // Peripherals is the marker for this block, the way Downstream is for
                    // controllers. If any link already has that relation, neither Peripherals nor
                    // Version is added, even when Version is missing. The record's Href is built
                    // from three ids: a panel with InFolderId 7, ControllerId 42 and Id 3 gets
                    // "/api/f/7/controllers/42/downstream/3". The inbound map ignores
                    // ControllerId, so a request body never supplies it, yet the outbound Href
                    // depends on it. The domain object must therefore already carry the right
                    // ControllerId before it is mapped out.
                    if (d.Links.All(x => x.Relation != "Peripherals"))
                    {
                        // Only two links are added for plain downstream panels, Peripherals and
                        // Version. Status is deliberately left out here because it is added only
                        // for Dorvevia panels, in their own map below. Its label is plain
                        // "Version", unlike the controller's "Set Version".
                        d.Links.AddRange(new[] 
                        {
                                new Link { Anchor = new Anchor { Href = "peripherals", Text = "Peripherals" }, Relation = "Peripherals" },
                                new Link { Anchor = new Anchor { Href = "version", Text = "Version" }, Relation = "Version" }
                        });
                    }
                });
            //DownstreamInfo -> Downstream
            CreateMap<DownstreamInfo, Downstream>()
                .IncludeBase<BaseInfo, KeepObject>()
                .ForMember(x => x.ControllerId, o => { o.Ignore(); });
            //DorveviaDownstreamInfo -> DorveviaDownstream
            CreateMap<DorveviaDownstreamInfo, DorveviaDownstream>()
                .IncludeBase<DownstreamInfo, Downstream>();
            //DorveviaDownstream -> DorveviaDownstreamInfo
            CreateMap<DorveviaDownstream, DorveviaDownstreamInfo>()
                .IncludeBase<Downstream, DownstreamInfo>()
                .AfterMap((s, d) =>
                {
                    // Dorvevia panels also get a Status link. It has its own check on the Status
                    // relation, separate from the Peripherals check in the base downstream map, so
                    // each block is added at most once no matter how many times or in what order
                    // the two after-map steps run. If this check were folded into the base block's
                    // check, a panel whose list already held Peripherals would never receive
                    // Status.
                    if (d.Links.All(x => x.Relation != "Status"))
                    {
                        // Status is appended after the base downstream links, so for Dorvevia
                        // panels it comes last in the list. It uses the same relative "status"
                        // segment as the controller's Status link; the two are told apart only by
                        // the Href of the record that holds them.
                        d.Links.Add(new Link { Anchor = new Anchor { Href = "status", Text = "Status" }, Relation = "Status" });
                    }
                });

            //Ep1501OnBoardInfo -> Ep1501OnBoard
            CreateMap<Ep1501OnBoardInfo, Ep1501OnBoard>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Ep1501OnBoard -> Ep1501OnBoardInfo
            CreateMap<Ep1501OnBoard, Ep1501OnBoardInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Lp1501OnBoardInfo -> Lp1501OnBoard
            CreateMap<Lp1501OnBoardInfo, Lp1501OnBoard>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Lp1501OnBoard -> Lp1501OnBoardInfo
            CreateMap<Lp1501OnBoard, Lp1501OnBoardInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Mr16InInfo -> Mr16In
            CreateMap<Mr16InInfo, Mr16In>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Mr16In -> Mr16InInfo
            CreateMap<Mr16In, Mr16InInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Mr16OutInfo -> Mr16Out
            CreateMap<Mr16OutInfo, Mr16Out>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Mr16Out -> Mr16OutInfo
            CreateMap<Mr16Out, Mr16OutInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Mr50Info -> Mr50
            CreateMap<Mr50Info, Mr50>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Mr50 -> Mr50Info
            CreateMap<Mr50, Mr50Info>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Mr51EInfo -> Mr51E
            CreateMap<Mr51EInfo, Mr51E>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Mr51E -> Mr51EInfo
            CreateMap<Mr51E, Mr51EInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Rim2EInfo -> Rim2E
            CreateMap<Rim2EInfo, Rim2E>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Rim2E -> Rim2EInfo
            CreateMap<Rim2E, Rim2EInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Mr52Info -> Mr52
            CreateMap<Mr52Info, Mr52>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Mr52 -> Mr52Info
            CreateMap<Mr52, Mr52Info>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Ep1502OnBoardInfo -> Ep1502OnBoard
            CreateMap<Ep1502OnBoardInfo, Ep1502OnBoard>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Ep1502OnBoard -> Ep1502OnBoardInfo
            CreateMap<Ep1502OnBoard, Ep1502OnBoardInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Lp3202OnBoardInfo -> Lp3202OnBoard
            CreateMap<Lp3202OnBoardInfo, Lp3202OnBoard>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Lp3202OnBoard -> Lp3202OnBoardInfo
            CreateMap<Lp3202OnBoard, Lp3202OnBoardInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Ep4502OnBoardInfo -> Ep4502OnBoard
            CreateMap<Ep4502OnBoardInfo, Ep4502OnBoard>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Ep4502OnBoard -> Ep4502OnBoardInfo
            CreateMap<Ep4502OnBoard, Ep4502OnBoardInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Lp4502OnBoardInfo -> Lp4502OnBoard
            CreateMap<Lp4502OnBoardInfo, Lp4502OnBoard>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Lp4502OnBoard -> Lp4502OnBoardInfo
            CreateMap<Lp4502OnBoard, Lp4502OnBoardInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Pim400Info -> Pim400
            CreateMap<Pim400Info, Pim400>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Pim400 -> Pim400Info
            CreateMap<Pim400, Pim400Info>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //NdeGatewayInfo -> NdeGateway
            CreateMap<NdeGatewayInfo, NdeGateway>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //NdeGateway -> NdeGatewayInfo
            CreateMap<NdeGateway, NdeGatewayInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //AperioHubInfo -> AperioHub
            CreateMap<AperioHubInfo, AperioHub>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //AperioHub -> AperioHubInfo
            CreateMap<AperioHub, AperioHubInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //FnM5_2KInfo -> FnM5_2K
            CreateMap<FnM5_2KInfo, FnM5_2K>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //FnM5_2K -> FnM5_2KInfo
            CreateMap<FnM5_2K, FnM5_2KInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //FnM516DoInfo -> FnM516Do
            CreateMap<FnM516DoInfo, FnM516Do>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //FnM516Do -> FnM516DoInfo
            CreateMap<FnM516Do, FnM516DoInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //FnM516DorInfo -> FnM516Dor
            CreateMap<FnM516DorInfo, FnM516Dor>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //FnM516Dor -> FnM516DorInfo
            CreateMap<FnM516Dor, FnM516DorInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //FnM510InInfo -> FnM510In
            CreateMap<FnM510InInfo, FnM510In>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //FnM510In -> FnM510InInfo
            CreateMap<FnM510In, FnM510InInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //FnM52RpInfo -> FnM52Rp
            CreateMap<FnM52RpInfo, FnM52Rp>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //FnM52Rp -> FnM52RpInfo
            CreateMap<FnM52Rp, FnM52RpInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //FnM52SrpInfo -> FnM52Srp
            CreateMap<FnM52SrpInfo, FnM52Srp>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //FnM52Srp -> FnM52SrpInfo
            CreateMap<FnM52Srp, FnM52SrpInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //FnM58RpInfo -> FnM58Rp
            CreateMap<FnM58RpInfo, FnM58Rp>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //FnM58Rp -> FnM58RpInfo
            CreateMap<FnM58Rp, FnM58RpInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Pw5K1R1Info -> Pw5K1R1
            CreateMap<Pw5K1R1Info, Pw5K1R1>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Pw5K1R1 -> Pw5K1R1Info
            CreateMap<Pw5K1R1, Pw5K1R1Info>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Pro32R1Info -> Pro32R1
            CreateMap<Pro32R1Info, Pro32R1>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Pro32R1 -> Pro32R1Info
            CreateMap<Pro32R1, Pro32R1Info>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Pw6K1R2Info -> Pw6K1R2
            CreateMap<Pw6K1R2Info, Pw6K1R2>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Pw6K1R2 -> Pw6K1R2Info
            CreateMap<Pw6K1R2, Pw6K1R2Info>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Pro32R2Info -> Pro32R2
            CreateMap<Pro32R2Info, Pro32R2>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Pro32R2 -> Pro32R2Info
            CreateMap<Pro32R2, Pro32R2Info>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Pw6K1InInfo -> Pw6K1In
            CreateMap<Pw6K1InInfo, Pw6K1In>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Pw6K1In -> Pw6K1InInfo
            CreateMap<Pw6K1In, Pw6K1InInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Pro32InInfo -> Pro32In
            CreateMap<Pro32InInfo, Pro32In>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Pro32In -> Pro32InInfo
            CreateMap<Pro32In, Pro32InInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Pw6K1OutInfo -> Pw6K1Out
            CreateMap<Pw6K1OutInfo, Pw6K1Out>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Pw6K1Out -> Pw6K1OutInfo
            CreateMap<Pw6K1Out, Pw6K1OutInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Pro32OutInfo -> Pro32Out
            CreateMap<Pro32OutInfo, Pro32Out>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Pro32Out -> Pro32OutInfo
            CreateMap<Pro32Out, Pro32OutInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Ac_1PInfo -> Ac_1P
            CreateMap<Ac_1PInfo, Ac_1P>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Ac_1P -> Ac_1PInfo
            CreateMap<Ac_1P, Ac_1PInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //Ac_1Info -> Ac_1
            CreateMap<Ac_1Info, Ac_1>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Ac_1 -> Ac_1Info
            CreateMap<Ac_1, Ac_1Info>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //FnNl4Info -> FnNl4
            CreateMap<FnNl4Info, FnNl4>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //FnNl4 -> FnNl4Info
            CreateMap<FnNl4, FnNl4Info>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //MS_ACSInfo -> MS_ACS
            CreateMap<MS_ACSInfo, MS_ACS>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //MS_ACS -> MS_ACSInfo
            CreateMap<MS_ACS, MS_ACSInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //MS_I8SInfo -> MS_I8S
            CreateMap<MS_I8SInfo, MS_I8S>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //MS_I8S -> MS_I8SInfo
            CreateMap<MS_I8S, MS_I8SInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //MS_R8SInfo -> MS_R8S
            CreateMap<MS_R8SInfo, MS_R8S>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //MS_R8S -> MS_R8SInfo
            CreateMap<MS_R8S, MS_R8SInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //KoneInfo -> Kone
            CreateMap<KoneInfo, Kone>()
                .IncludeBase<DorveviaDownstreamInfo, DorveviaDownstream>();
            //Kone -> KoneInfo
            CreateMap<Kone, KoneInfo>()
                .IncludeBase<DorveviaDownstream, DorveviaDownstreamInfo>();
            //--- CommunicationPortDefinition Mappings ---//
            //CommunicationPortDefinition -> CommunicationPortDefinitionItem
            CreateMap<CommunicationPortDefinition, CommunicationPortDefinitionItem>();
            //CommunicationPortDefinitionItem -> CommunicationPortDefinition
            CreateMap<CommunicationPortDefinitionItem, CommunicationPortDefinition>();

            //ActivePort -> ActivePortItem
            CreateMap<ActivePort, ActivePortItem>();
            //ActivePortItem -> ActivePort
            CreateMap<ActivePortItem, ActivePort>();
        }
    }
}
