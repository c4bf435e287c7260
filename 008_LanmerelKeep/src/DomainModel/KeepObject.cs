using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Base type of every object stored in the database, with the attributes required by the serializer
    /// </summary>
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(Folder), typeof(User), typeof(Group), typeof(Credential), typeof(Instance), typeof(License), typeof(InstanceSettings), typeof(Person), typeof(CardFormat), typeof(Controller), typeof(DorveviaController), typeof(Ep1501), typeof(Ep1502), typeof(Ep2500), typeof(Ep4502), typeof(Pw6K1Ic), typeof(Pim400_1501), typeof(Ax_Ssc), typeof(M5_IC), typeof(MS_ICS), typeof(Lp4502), typeof(Lp3202), typeof(Lp3200), typeof(Lp1501), typeof(Lp1501OnBoard), typeof(Lp3202OnBoard), typeof(Lp4502OnBoard), typeof(Pro32Ic), typeof(Downstream), typeof(DorveviaDownstream), typeof(AperioHub), typeof(Ep1501OnBoard), typeof(Ep1502OnBoard), typeof(Ep4502OnBoard), typeof(FnM5_2K), typeof(FnM510In), typeof(FnM516Do), typeof(FnM516Dor), typeof(FnM52Rp), typeof(FnM52Srp), typeof(Pro32R1), typeof(Pro32R2), typeof(Pro32In), typeof(Pro32Out), typeof(Rim2E), typeof(FnM58Rp), typeof(Mr16In), typeof(Mr16Out), typeof(Mr50), typeof(Mr51E), typeof(Mr52), typeof(NdeGateway), typeof(Pim400), typeof(Pw5K1R1), typeof(Pw6K1In), typeof(Pw6K1Out), typeof(Pw6K1R2), typeof(Ac_1P), typeof(Ac_1), typeof(FnNl4), typeof(MS_ACS), typeof(MS_I8S), typeof(MS_R8S), typeof(Kone), typeof(DorveviaPeripheral), typeof(DorveviaReader), typeof(DorveviaInput), typeof(DorveviaOutput), typeof(Ad400Reader), typeof(AperioReader), typeof(NdeReader), typeof(OsdpReader), typeof(LeReader), typeof(Schedule), typeof(Holiday), typeof(HolidayDay), typeof(AccessLevel), typeof(LocalArea), typeof(ElevatorAccessLevel), typeof(App), typeof(EventType), typeof(Visit), typeof(Company), typeof(Building), typeof(Project), typeof(VisitorManagementSettings), typeof(Attendee), typeof(EventMessage), typeof(AlarmDefinition), typeof(AlarmAction), typeof(WebHook), typeof(NotificationAction), typeof(ExecuteProcedureAction), typeof(ImagePointer), typeof(MessageTemplate), typeof(HgProcedure), typeof(HgSystemProcedure), typeof(HgTrigger), typeof(BadgeType), typeof(BadgeTypeField), typeof(BadgeTypeTextField), typeof(BadgeTypeImageField), typeof(BadgeTypeBarcodeField), typeof(BadgeTypeIdPhotoField), typeof(Floorplan), typeof(FloorplanItem), typeof(FloorplanHardwareItem), typeof(FloorplanLabelItem), typeof(Generic), typeof(BoschService), typeof(BoschPanel), typeof(B3512), typeof(B4512), typeof(B5512), typeof(B6512), typeof(B8512G), typeof(B9512G), typeof(D7412Gv4), typeof(D9412Gv4), typeof(BoschPanelPeripheral), typeof(BoschArea), typeof(BoschAuthorityLevel), typeof(BoschDoor), typeof(BoschOutput), typeof(BoschPoint), typeof(BoschSked), typeof(BoschUser), typeof(AreaAssignment), typeof(AreaAuthority), typeof(BoschDevice), typeof(Camera), typeof(MobileApp), typeof(MobilePlatformApp), typeof(MobilePlatformAppEndpoint), typeof(ServiceContainer), typeof(ServiceContainerModule), typeof(LdapAgent), typeof(LdapQuery), typeof(EngageSite), typeof(EngageDevice), typeof(EngageIpGateway), typeof(EngageReader), typeof(OperationRight), typeof(CustomEventDestination), typeof(CustomAwsEventDestination), typeof(AwsKinesisEventDestination), typeof(AwsSnsEventDestination), typeof(AwsSqsEventDestination), typeof(AwsAlarmAction), typeof(AwsKinesisAlarmAction), typeof(AwsSnsAlarmAction), typeof(AwsSqsAlarmAction), typeof(InputScanner), typeof(KoneCabinAccess))]
    [BsonIgnoreExtraElements(Inherited = true)]
    public class KeepObject
    {
        /// <summary>
        /// This adds the unique id required by the database
        /// </summary>
        [MongoDB.Bson.Serialization.Attributes.BsonId]
        public ObjectId Id { get; set; }

        /// <summary>
        /// Quick revision tag used for GUI sync on multuple check-ins
        /// </summary>
        public int _r { get; set; }

        // The display name is copied into links made by AsObjectLink.
        public string CommonName { get; set; }
        public ObjectId? InFolderId { get; set; }

        private ObjectId _instanceScopeId;
        private ObjectId _resourceInstanceId;

        /// <summary>
        /// InstanceScopeId is the lowest level of container for the object
        /// It can be either a <see cref="Person"/>, <see cref="Schedule"/>, <see cref="License"/>,  or a Controller such as <see cref="Ep1502"/>
        /// </summary>
        /// <returns></returns>
        public ObjectId InstanceScopeId
        {
            // An explicitly set id wins. While the field is still ObjectId.Empty, the id is read
            // from the "InstanceScope" link instead.
            get
            {
                if (_instanceScopeId == ObjectId.Empty)
                {
                    // SingleOrDefault throws if two "InstanceScope" links exist. It yields Empty
                    // when there is no such link or ObjectLinks is null.
                    ObjectId? instanceScopeId = (ObjectLinks)?.SingleOrDefault(r => r.Relation == "InstanceScope")?.LinkedObjectId;
                    return instanceScopeId ?? ObjectId.Empty;
                }
                return _instanceScopeId; 
            }
            set { 
                _instanceScopeId  = value;
            }

        }
        /// <summary>
        /// ResourceInstanceId is the top level object for this directory or object.
        /// It can be either a <see cref="Folder"/>, <see cref="Instance"/>,
        /// </summary>
        /// <returns></returns>
        public ObjectId ResourceInstanceId
        {
            // This follows the same rule as InstanceScopeId, but it reads the "InInstance" link.
            get {
                if(_resourceInstanceId == ObjectId.Empty)
                {
                    // Duplicate "InInstance" links make this getter throw.
                    ObjectId? resourceInstanceId = (ObjectLinks)?.SingleOrDefault(r => r.Relation == "InInstance")?.LinkedObjectId;
                    return resourceInstanceId ?? ObjectId.Empty;
                }
                return _resourceInstanceId;
            }
            set
            {
                _resourceInstanceId = value;
            }
        }

        // This is a flag on the stored document, so the document itself stays in the database.
        public bool IsDeleted { get; set; }

        /// <summary>
        /// This function is used primarily for OpRights to verify what control this object falls under
        /// Virtual So it can be overridden (ex: see Person)
        /// </summary>
        /// <returns></returns>
        internal virtual string GetOpRightSystemName()
        {
            // The runtime type name is used, so each subclass reports its own name unless it
            // overrides this.
            return this.GetType().Name;
        }

        /// <summary>
        /// This function simply returnss return a new object link based one itself
        /// So that you can set relation string with [eacn object whether it is its relation is Parent or Child]
        /// Used to refer to this object.
        /// </summary>
        /// <param name="relation"></param>
        /// <returns></returns>
        public ObjectLink AsObjectLink(string relation)
        {
            // Relation is whatever the caller passes in, and Metadata is left null.
            return new ObjectLink()
            {
                CommonName = this.CommonName,
                LinkedObjectId = this.Id,
                Relation = relation
            };
        }

        /// <summary>
        /// This function searches the ObjectLinks for a "Relation", and returns the matching ObjectLink
        /// </summary>
        /// <param name="relation"></param>
        /// <returns></returns>
        public ObjectLink GetRelation(string relation)
        {
            // This returns null when ObjectLinks is null or has no match, and it throws on
            // duplicates.
            return ObjectLinks?.SingleOrDefault(l => l.Relation == relation);
        }

        /// <summary>
        /// setInstanceScope function is to determin the instanceScope and InResourceInstance relationship between on object.
        /// </summary>
        /// <param name="instanceScope"></param>
        /// <param name="inInstance"></param>
        public void SetInstanceScope(ObjectLink instanceScope = null, ObjectLink inInstance = null)
        {
            // if this is the instance itself, we can set the instance scope to get it
            // where the Resource Instance is the instance
            if (this is Instance)
            {
                // An instance scopes to itself, but only when both links are passed in. Their
                // values are ignored and replaced with links to this object's own Id, so Id must
                // already be set.
                if (instanceScope != null && inInstance != null)
                {
                    // recreate the object link with the new ID
                    ObjectLinks = ObjectLinks.Where(x => x.Relation != "InstanceScope").Concat(new[] { this.AsObjectLink("InstanceScope") }).ToList();
                    // Setting the backing field keeps the getter from falling back to the link.
                    InstanceScopeId = Id;

                    // recreate the object link with the new ID
                    ObjectLinks = ObjectLinks.Where(x => x.Relation != "InInstance").Concat(new[] { this.AsObjectLink("InInstance") }).ToList();
                    ResourceInstanceId = Id;
                }
            }
            else
            {
                // pull the instance scope and in instance links that already exist
                if (instanceScope == null)
                    instanceScope = ObjectLinks.SingleOrDefault(x => x.Relation == "InstanceScope");
                // Links passed in by the caller replace the existing ones. Omitted ones are looked
                // up in ObjectLinks, which must not be null here.
                if (inInstance == null)
                    inInstance = ObjectLinks.SingleOrDefault(x => x.Relation == "InInstance");
                if (inInstance == null)
                    throw new KeepException(KeepExceptionMessages.MissingInInstanceLink, $"Object type {GetType().Name} {CommonName} is missing an InInstanceLink");

                // An "InInstance" link was found or given by this point.
                ObjectLinks = ObjectLinks.Where(x => x.Relation != "InInstance").Concat(new[] { inInstance }).ToList();
                // Setting the backing field keeps the getter from falling back to the link.
                ResourceInstanceId = inInstance.LinkedObjectId;

                // By this point the "InInstance" link has already been replaced, even if the scope
                // check below throws.
                if (instanceScope != null)
                {
                    // The passed link must carry the "InstanceScope" relation, or scoping is
                    // refused.
                    if (instanceScope.Relation != "InstanceScope")
                        throw new KeepException(KeepExceptionMessages.UnableToScopeObjectToInstance);

                    ObjectLinks = ObjectLinks.Where(x => x.Relation != "InstanceScope").Concat(new[] { instanceScope }).ToList();
                    InstanceScopeId = instanceScope.LinkedObjectId;
                }
                else
                {
                    // Non-instance objects always need an instance scope, either passed in or
                    // already linked.
                    throw new KeepException(KeepExceptionMessages.MissingInstanceScopeLink, $"Object type {GetType().Name} {CommonName} is missing an InstanceScopeLink");
                }
            }
        }

        // These collections default to empty, so newly built objects never hold null here.
        // Documents read back can still supply null.
        public ObjectId[] ParentFolderIds { get; set; } = new ObjectId[] { };
        public Moniker[] Monikers { get; set; } = new Moniker[] { };
        public Metadata[] Metadata { get; set; } = new Metadata[] { };
        public ICollection<ObjectLink> ObjectLinks { get; set; } = new List<ObjectLink>();
        public Note[] Notes { get; set; } = new Note[] { };
        public string[] Tags { get; set; } = new string[] { };
    }
}
