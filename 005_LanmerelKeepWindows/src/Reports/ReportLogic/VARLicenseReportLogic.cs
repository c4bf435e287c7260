/*
 * Builds a per-instance license report from License documents. The pipeline groups License
 * documents by their looked-up instance. ConsumeData turns each group into a dynamic row of
 * licensed features read from the certificate XML. JoinData then pairs each row with live object
 * counts taken from that instance. ConsumeData records each row's FQDN against its instance scope
 * id in InstanceKeys, and JoinData reads only those ids, so ConsumeData must run over the results
 * before JoinData is called. Where both a live count and a licensed value exist, the joined row
 * shows them as "count \ licensed".
 */
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System.Xml.Linq;
using Newtonsoft.Json;
using Reports.ReportItemModel;

namespace Reports.ReportLogic
{
    public class VARLicenseReportLogic : BaseReportLogic
    {
        #region Constructor
        /// <summary>
        /// Maps an instance's fully qualified domain name to its InstanceScopeId; ConsumeData fills
        /// it and JoinData reads its values. A repeated FQDN overwrites the earlier id, and nothing
        /// here clears the map, so entries build up across runs on the same object.
        /// </summary>
        Dictionary<string, string> InstanceKeys { get; set; } = new Dictionary<string, string>();
        public VARLicenseReportLogic(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }
        /// <summary>
        /// Packs the report options into an ExpandoObject with SpanScope, Start, End and
        /// CustomFormSelected members; Start and End stay null unless given.
        /// </summary>
        public object CreateVARLicenseReportParams(bool spanscope, bool customFormSelected = false, string start = null, string end = null)
        {
            dynamic VARLicenseReportParams = new ExpandoObject();
            VARLicenseReportParams.SpanScope = spanscope;
            VARLicenseReportParams.Start = start;
            VARLicenseReportParams.End = end;
            VARLicenseReportParams.CustomFormSelected = customFormSelected;
            return VARLicenseReportParams;
        }

        #endregion

        #region Protected
        /// <summary>
        /// Every mode starts by keeping only License documents, joining each to its instance
        /// through $keepLookup on InFolderId, and grouping by that instance; any mode not listed
        /// returns null.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool bucket = false)
        {
            switch (mode)
            {
                // Keeps the last Certificate and first CommonName per instance, then $bucketAuto
                // splits the groups by the instance's CommonName into the requested number of
                // buckets, each with a document count. The buckets argument is read only in this
                // mode.
                case BucketEnum.Bucket:
                    var BucketQuery = new[]
                   {
                new BsonDocument { { "$match", new BsonDocument { { "_t", "License" } } } },
               new BsonDocument { { "$keepLookup", new BsonDocument
               {
                   { "as","Instance" },
                    { "localField","InFolderId"}
               } } },
              new BsonDocument { { "$group", new BsonDocument
               {
                   { "_id", "$Instance"},
                   { "License", new BsonDocument { { "$last", "$Certificate" } } },
                   { "CommonName", new BsonDocument { { "$first", "$CommonName" } } }
               } } },
              new BsonDocument { { "$bucketAuto", new BsonDocument {
                  { "groupBy", "$_id.CommonName"}, {"buckets",buckets}, 
                  {"output", new BsonDocument {
                      {"count", new BsonDocument {
                          {"$sum",1 }
                      } }
                  } }
              } } }
               };
                    return BucketQuery;
                // Same stages without bucketing. Each result is one instance group whose _id is
                // the joined instance document and whose License field is the certificate XML that
                // ConsumeData parses. With no $sort before the group, which certificate counts as
                // last depends on the order in which documents reach it.
                case BucketEnum.normal:
                    var NormalQuery = new[]
                    {
                        new BsonDocument { { "$match", new BsonDocument { { "_t", "License" } } } },
               new BsonDocument { { "$keepLookup", new BsonDocument
               {
                   { "as","Instance" },
                    { "localField","InFolderId"}
               } } },
              new BsonDocument { { "$group", new BsonDocument
               {
                   { "_id", "$Instance"},
                   { "License", new BsonDocument { { "$last", "$Certificate" } } },
                   { "CommonName", new BsonDocument { { "$first", "$CommonName" } } }
               } } }
                    };
                    return NormalQuery;
                // Groups by instance only, then $count yields a single document whose Count is the
                // number of distinct instances. For example, five License documents spread over
                // two instances give Count 2.
                case BucketEnum.count:
                    var query = new[]
                    {
                        new BsonDocument { { "$match", new BsonDocument { { "_t", "License" } } } },
               new BsonDocument { { "$keepLookup", new BsonDocument
               {
                   { "as","Instance" },
                    { "localField","InFolderId"}
               } } },
              new BsonDocument { { "$group", new BsonDocument
               {
                   { "_id", "$Instance"},
               } } },
              new BsonDocument { { "$count", "Count" } }
                    };
                     return query;
                    
                default:
                    return null;
                    
            }
        }
        /// <summary>
        /// Returns true only when the item is null; any non-null row yields false.
        /// </summary>
        protected override bool FilterItem(dynamic item)
        {
            dynamic Instance = item == null;
            return Instance;

        }
        /// <summary>
        /// Likewise returns true only for a null pipeline array.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }
        protected override dynamic ConsumeData(BsonDocument item)
        {
            try
            {
                dynamic VARLicenseReportItem = new ExpandoObject();
                // The group _id holds the joined instance document; a missing CommonName or
                // FullyQualifiedDomainName throws and lands in the catch below.
                VARLicenseReportItem.InstanceName = item["_id"]["CommonName"].ToString();
                VARLicenseReportItem.FQDN = item["_id"]["FullyQualifiedDomainName"].ToString();
                // Parses the certificate XML, takes the first ProductFeatures element and reads
                // the text of each Feature under it as a JSON LicenseFeatureModel. Without a
                // ProductFeatures element, FirstOrDefault gives null and the next call throws. The
                // Select is deferred, so each Any and Where below enumerates and deserializes the
                // features again; a malformed feature throws there, still inside the try.
                var LicenseItem = XDocument.Parse(item["License"].ToString()).Descendants("ProductFeatures").FirstOrDefault().Descendants("Feature").Select(z => JsonConvert.DeserializeObject<LicenseFeatureModel>(z.Value));
                // Picks the highest tier present, checked in the order Enterprise, Standard, Demo,
                // VAR. A license holding both DEMOInstance and STANDARDtoENTERPRISEInstance
                // reports Enterprise, and one with none of these codes reports None.
                VARLicenseReportItem.InstanceType = LicenseItem.Any(b => b.PrivateProductCode == "ENTERPRISEInstance" || b.PrivateProductCode == "DEMOtoENTERPRISEInstance" || b.PrivateProductCode == "STANDARDtoENTERPRISEInstance") ? "Enterprise" : LicenseItem.Any(b => b.PrivateProductCode == "STANDARDInstance" || b.PrivateProductCode == "DEMOtoSTANDARDInstance") ? "Standard" : LicenseItem.Any(b => b.PrivateProductCode == "DEMOInstance") ? "Demo" : LicenseItem.Any(b => b.PrivateProductCode == "VARInstance") ? "VAR" : "None";
                // Quantity features take the Currentvalue of the first feature matching either
                // code, as text. They fall back to "0" when no such feature exists or its value is
                // null, and JoinData later prefixes them with live counts.
                VARLicenseReportItem.HostedReader = LicenseItem.Where(l => l.PrivateProductCode == "HostedReader" || l.PrivateProductCode == "FN-HostedReader").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.SafrReader = LicenseItem.Where(l => l.PrivateProductCode == "FN-RMC-SAFR" || l.PrivateProductCode == "SafrReader").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.IsonasReader = LicenseItem.Where(l => l.PrivateProductCode == "IsonasReader" || l.PrivateProductCode == "FN-IsonasReader").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.HostedCamera = LicenseItem.Where(l => l.PrivateProductCode == "HostedCamera" || l.PrivateProductCode == "FN-HostedCamera").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.HostedBoschPanel = LicenseItem.Where(l => l.PrivateProductCode == "HostedBoschPanel" || l.PrivateProductCode == "FN-HostedBoschPanel").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.HostedStation = LicenseItem.Where(l => l.PrivateProductCode == "FN-STENTO").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.HostedSharedInstance = LicenseItem.Where(l => l.PrivateProductCode == "SharedInstance").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.HostedOtisDD = LicenseItem.Where(l => l.PrivateProductCode == "FN-DEST-OTISRS").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.HostedKruppDD = LicenseItem.Where(l => l.PrivateProductCode == "FN-DEST-TKRS").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.HostedKoneDD = LicenseItem.Where(l => l.PrivateProductCode == "FN-DEST-KONERS").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                VARLicenseReportItem.HostedMitsubishiDD = LicenseItem.Where(l => l.PrivateProductCode == "FN-DEST-MITRS").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                // On/off features go through LicenseBoolCheck, so a missing feature and a value of
                // "0" both give false.
                VARLicenseReportItem.CustomForms = LicenseBoolCheck(LicenseItem.Where(l => l.PrivateProductCode == "CustomForms" || l.PrivateProductCode == "FN-CustomForms").Select(b => b.Currentvalue).FirstOrDefault()?.ToString());
                VARLicenseReportItem.BadgePrinting = LicenseBoolCheck(LicenseItem.Where(l => l.PrivateProductCode == "BadgePrinting" || l.PrivateProductCode == "FN-BadgePrinting").Select(b => b.Currentvalue).FirstOrDefault()?.ToString());
                VARLicenseReportItem.LDAPIntegration = LicenseBoolCheck(LicenseItem.Where(l => l.PrivateProductCode == "LDAPIntegration" || l.PrivateProductCode == "FN-LDAPIntegration").Select(b => b.Currentvalue).FirstOrDefault()?.ToString());
                VARLicenseReportItem.SchindlerIntegration = LicenseBoolCheck(LicenseItem.Where(l => l.PrivateProductCode == "FN-DEST-SCHDRS").Select(b => b.Currentvalue).FirstOrDefault()?.ToString());
                VARLicenseReportItem.VisitorManagement = LicenseBoolCheck(LicenseItem.Where(l => l.PrivateProductCode == "VisitorManagement" || l.PrivateProductCode == "FN-VisitorManagement").Select(b => b.Currentvalue).FirstOrDefault()?.ToString());
                VARLicenseReportItem.SSOHI = LicenseBoolCheck(LicenseItem.Where(l => l.PrivateProductCode == "SSOHI" || l.PrivateProductCode == "FN-SSOHI").Select(b => b.Currentvalue).FirstOrDefault()?.ToString());
                VARLicenseReportItem.ORIGO = LicenseBoolCheck(LicenseItem.Where(l => l.PrivateProductCode == "ORIGO" || l.PrivateProductCode == "FN-ORIGO").Select(b => b.Currentvalue).FirstOrDefault()?.ToString());
                VARLicenseReportItem.ALERTV3 = LicenseBoolCheck(LicenseItem.Where(l => l.PrivateProductCode == "SMS500" || l.PrivateProductCode == "FN-ALERTV3").Select(b => b.Currentvalue).FirstOrDefault()?.ToString());
                VARLicenseReportItem.ALERT1KV3 = LicenseBoolCheck(LicenseItem.Where(l => l.PrivateProductCode == "SMS1000" || l.PrivateProductCode == "FN-ALERT1KV3").Select(b => b.Currentvalue).FirstOrDefault()?.ToString());
                // Kept as text like the quantities; GetCount sets no DataRetention value, so
                // JoinData copies this one unchanged.
                VARLicenseReportItem.DataRetention = LicenseItem.Where(l => l.PrivateProductCode == "DataRetention" || l.PrivateProductCode == "FN-V3DS").Select(b => b.Currentvalue).FirstOrDefault()?.ToString() ?? "0";
                // Runs only after every field above has been read, so a row that failed is never
                // registered and never reaches JoinData. The key is the FQDN that JoinData matches
                // rows by, and the value is the id it fetches the instance with.
                InstanceKeys[item["_id"]["FullyQualifiedDomainName"].ToString()] = item["_id"]["InstanceScopeId"].ToString();
                return VARLicenseReportItem;
            }
            catch (Exception e)
            {
                // Any failure is written to the console and the row becomes null, so the rest of
                // the report still runs.
                Console.WriteLine(e);
                return null;
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Treats null, empty and "0" as off, and any other text, such as "1" or "25", as on.
        /// </summary>
        bool LicenseBoolCheck(string v)
        {
            switch (v)
            {
                case null:
                case "":
                case "0":
                    return false;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Runs one aggregation per filter against the instance's KeepObjects, up to a 60 second
        /// limit each (30 s outside the root), and stores the count in the property chosen by the filter's text.
        /// </summary>
        public async Task<VARLicenseReportItemModel> GetCount(FolderInfo instance, BsonArray queries)
        {
            // Starts from an empty model; a property keeps its default when its filter is absent
            // from queries or its text matches no case below.
            var HostedItem = new VARLicenseReportItemModel();
            foreach (var query in queries)
            {
                // $sortByCount groups the matching objects by the field named by instance.Key and
                // sorts the groups by size, largest first. The first result is therefore the count
                // of the largest group.
                BsonDocument[] BucketQuery = new[]
                {
                    new BsonDocument { { "$match", query } },
                    new BsonDocument { { "$sortByCount", "$"+instance.Key} }
                };
                var Result = await StreamingClient.AggregateAsync(instance, "KeepObjects", BucketQuery, QueryTimeout(60));
                // Routes the result by the filter's JSON text, which must match a case label
                // character for character. A filter rendered with other field order or spacing
                // still runs, but its result is discarded.
                switch (query.ToString())
                {
                    case "{ \"$or\" : [{ \"_t\" : \"EngageReader\" }, { \"_t\" : \"DorveviaReader\" }] }":
                        // A null or empty result gives "0"; otherwise the first group's count is
                        // stored as text, the same for every case below.
                        HostedItem.HostedReader = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"SafrReader\" }":
                        HostedItem.SafrReader = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"IsonasReader\" }":
                        HostedItem.IsonasReader = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"Camera\" }":
                        HostedItem.HostedCamera = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"BoschPanel\" }":
                        HostedItem.HostedBoschPanel = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"Generic\", \"TypeName\" : \"ZenitelStationInfo\" }":
                        HostedItem.HostedStation = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"Instance\" }":
                        HostedItem.HostedSharedInstance = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"DorveviaController\", \"DestinationDispatchSettings._t\" : \"OtisDestinationDispatchSettings\" }":
                        HostedItem.HostedOtisDD = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"DorveviaController\", \"DestinationDispatchSettings._t\" : \"ThyssenKruppDestinationDispatchSettings\" }":
                        HostedItem.HostedKruppDD = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"DorveviaController\", \"DestinationDispatchSettings._t\" : \"KoneDestinationDispatchSettings\" }":
                        HostedItem.HostedKoneDD = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                    case "{ \"_t\" : \"DorveviaController\", \"DestinationDispatchSettings._t\" : \"MitsubishiDestinationDispatchSettings\" }":
                        HostedItem.HostedMitsubishiDD = Result?.FirstOrDefault() != null ? Result?.FirstOrDefault()?["count"].ToString() : "0";
                        break;
                }
            }
            return HostedItem;

        }
        /// <summary>
        /// Pairs each ConsumeData row with live counts for its instance and returns the combined
        /// VARLicenseReportItemModel rows. Instances without a matching row are skipped, rows whose
        /// instance is not fetched are dropped, and the output follows the order in which
        /// GetByIdsAsync returns the instances.
        /// </summary>
        public async Task<List<dynamic>> JoinData(List<dynamic> list)
        {
            // One filter per counted object type; each filter's text must stay identical to a case
            // label in GetCount, or its count is lost.
            var query = new BsonArray
            {
                    new BsonDocument { { "$or", new BsonArray {
                        new BsonDocument { { "_t", "EngageReader" } },
                        new BsonDocument { { "_t", "DorveviaReader" } }}
                    } },
                    new BsonDocument { { "_t", "Camera" }  },
                    new BsonDocument { { "_t", "BoschPanel" }  },
                    new BsonDocument { { "_t", "Generic" },{ "TypeName", "ZenitelStationInfo" }  },
                    new BsonDocument { { "_t", "Instance" }   },
                    new BsonDocument { { "_t", "DorveviaController" }, { "DestinationDispatchSettings._t", "OtisDestinationDispatchSettings" }  },
                    new BsonDocument { { "_t", "DorveviaController" }, { "DestinationDispatchSettings._t", "ThyssenKruppDestinationDispatchSettings" }  },
                    new BsonDocument { { "_t", "DorveviaController" }, { "DestinationDispatchSettings._t", "KoneDestinationDispatchSettings" }  },
                    new BsonDocument { { "_t", "DorveviaController" }, { "DestinationDispatchSettings._t", "MitsubishiDestinationDispatchSettings" }  },
                    new BsonDocument { { "_t", "IsonasReader" } },
                    new BsonDocument { { "_t", "SafrReader" } }
            };
            var completeReportItems = new List<dynamic>();
            // Fetches all instances recorded by ConsumeData in one call and keeps only the
            // InstanceInfo results.
            var GetBulkInstance = (await StreamingClient.GetByIdsAsync(InstanceKeys.Values.ToArray())).OfType<InstanceInfo>();
            foreach (var instance in GetBulkInstance)
            {
                // Runs the eleven aggregations for this instance one after another before moving
                // on to the next instance.
                var dynamicValue = await GetCount(instance, query);
                var HostedValue = new VARLicenseReportItemModel();
                // SingleOrDefault throws if two rows share this FQDN; when no row matches, the
                // instance is skipped.
                var finditem = list.SingleOrDefault(x => x.FQDN == instance.FullyQualifiedDomainName);
                if (finditem != null)
                {
                    // Walks the expando's members by name. Every key except FQDN must name a
                    // property of VARLicenseReportItemModel, otherwise GetProperty returns null
                    // and the lookup below throws.
                    foreach (var item in (IDictionary<string, object>)finditem)
                    {
                        if (item.Key != "FQDN" && dynamicValue.GetType().GetProperty(item.Key).GetValue(dynamicValue) != null)
                        {
                            // When GetCount produced a value, the live count and the licensed
                            // value are joined with a backslash: 3 cameras counted against a
                            // licensed HostedCamera of "10" give "3 \ 10".
                            HostedValue.GetType().GetProperty(item.Key).SetValue(HostedValue, string.Format("{0} \\ {1}", dynamicValue?.GetType()?.GetProperty(item.Key)?.GetValue(dynamicValue), item.Value));
                        }
                        else if (item.Key != "FQDN")
                        {
                            // Members that GetCount never fills, such as InstanceName,
                            // InstanceType or the on/off flags, are copied as they are.
                            HostedValue.GetType().GetProperty(item.Key).SetValue(HostedValue, item.Value);
                        }

                    }
                    completeReportItems.Add(HostedValue);
                }

            }
            return completeReportItems;
        }
        #endregion
    }
}
