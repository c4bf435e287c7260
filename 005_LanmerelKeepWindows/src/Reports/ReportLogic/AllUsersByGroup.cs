/*
 * Builds a report of users and the groups they belong to, with one output row per user-group
 * membership. GetQuery assembles an aggregation pipeline over User objects, narrowed by the Groups
 * and SpanScope values in ReportPerams. LoadPeopleData separately caches Person documents by id in
 * peopleInInstance. ConsumeData flattens each pipeline result into a dynamic row and reads that
 * cache for work email and phone. If the cache has not been loaded, those two fields come out
 * empty.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Reports.ReportLogic
{
    public class AllUsersByGroup : BaseReportLogic
    {
        /// <summary>
        /// Person documents keyed by their _id string. It stays empty until LoadPeopleData
        /// succeeds, and until then every person lookup in ConsumeData misses.
        /// </summary>
        Dictionary<string, BsonDocument> peopleInInstance = new Dictionary<string, BsonDocument>();

        /// <summary>
        /// Folder is kept because GetQuery reads its ObjectLinks for the InInstance or
        /// InstanceScope key used as the scope filter.
        /// </summary>
        public AllUsersByGroup(Client streamingClient, string collection, FolderInfo folder) : base(streamingClient, false, 5000)
        {
            Collection = collection;
            Folder = folder;
        }

        /// <summary>
        /// Builds the parameter object that GetQuery and ConsumeData read by member name:
        /// SpanScope, Groups and HidePersonDetails. Groups must not be null, because GetQuery reads
        /// its Length.
        /// </summary>
        public dynamic CreateAllUserForGroupReportPerams(bool hidePersonDetails, bool spanscope, string[] groups, string start = null, string end = null)
        {
            dynamic reportPerams = new System.Dynamic.ExpandoObject();
            reportPerams.SpanScope = spanscope;
            reportPerams.Groups = groups;
            reportPerams.HidePersonDetails = hidePersonDetails;
            return reportPerams;
        }

        /// <summary>
        /// Runs a two-stage pipeline on KeepObjects, matching _t Person and keeping only the id,
        /// name, addresses, metadata and links. If the call throws, the error is printed and the
        /// previous dictionary is left as it was, because the assignment is the last step.
        /// </summary>
        protected override async Task LoadPeopleData()
        {
            try
            {

                var q = new List<BsonDocument> {
                               new BsonDocument {
                                   {
                                       "$match", new BsonDocument {
                                           {
                                               "_t", "Person"
                                           }
                                       }
                                   }
                               },
                               new BsonDocument {
                                   {
                                       "$project", new BsonDocument (){
                                           {"_id",1},
                                           {"CommonName",1},
                                           { "Addresses",1 },
                                           { "Metadata",1 },
                                           { "ObjectLinks",1 }
                                       }
                                   }
                               },

                           };


                //fetch the data.
                var query = await StreamingClient.AggregateAsync(Folder, "KeepObjects", q.ToArray(), QueryTimeout(60), false);

                // Grouping by id before ToDictionary keeps the first document for each id, so a
                // repeated _id cannot make ToDictionary throw on a duplicate key.
                peopleInInstance = query.GroupBy(x => x["_id"].ToString()).ToDictionary(y => y.Key, l => l.FirstOrDefault());
            }
            catch (Exception e)
            {

                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Turns one pipeline result into a flat row. Any exception outside the Tags step makes the
        /// whole row null, which is exactly the case FilterItem returns true for.
        /// </summary>
        protected override object ConsumeData(BsonDocument item)
        {

            try
            {
                dynamic ret = new System.Dynamic.ExpandoObject();
                bool hidePersonDetails = ReportPerams.HidePersonDetails;
                // InstanceName is the first InInstance link that GetQuery copied out before the
                // unwind, so the value shown is that link's CommonName.
                ret.InstanceName = item.TryGetValue("InstanceName", out var instName) ? instName["CommonName"].ToString() : string.Empty;

                // Person is the first ObjectLinks entry with Relation "Person", added by the
                // pipeline's first $addFields stage.
                if (item.TryGetValue("Person", out var userPerson))
                {
                    var personKey = item["Person"]["LinkedObjectId"].ToString();
                    // When no key matches, this yields a default KeyValuePair whose Key is null,
                    // and the email and phone lines test for that null.
                    var person = peopleInInstance.Where(x => x.Key == personKey).FirstOrDefault();


                    // With details hidden, the linked object id stands in for the person's name.
                    ret.Person = hidePersonDetails ? personKey : userPerson["CommonName"].ToString();


                    // Takes MailTo from the first address whose _t array contains "EmailAddress"
                    // and whose Type is "Work". For example, a person with a home email and a work
                    // email yields the work MailTo. If no address matches, FirstOrDefault gives
                    // null, so ?. leaves WorkEmail null rather than empty.
                    ret.WorkEmail = hidePersonDetails ? string.Empty :
                        person.Key != null ? person.Value["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "EmailAddress") && y["Type"] == "Work").Select(z => z["MailTo"]).FirstOrDefault()?.ToString() : string.Empty;

                    // Same selection as for email, but it matches the "Phone" type and reads
                    // Number.
                    ret.WorkPhone = hidePersonDetails ? string.Empty :
                        person.Key != null ? person.Value["Addresses"].AsBsonArray.Where(y => y["_t"].AsBsonArray.Any(t => t.ToString() == "Phone") && y["Type"] == "Work").Select(z => z["Number"]).FirstOrDefault()?.ToString() : string.Empty;

                }
                else
                {
                    // A user with no Person link gets blank person columns rather than missing
                    // members.
                    ret.Person = string.Empty;
                    ret.WorkEmail = string.Empty;
                    ret.WorkPhone = string.Empty;
                }

                // After the $unwind, ObjectLinks is a single MemberOf link document, so its
                // CommonName is the group name for this row.
                ret.UserName = item["Username"].ToString();
                ret.Group = item.TryGetValue("ObjectLinks", out var grName) ? grName["CommonName"].ToString() : string.Empty;
                // The explicit DateTime casts throw when the field is absent or not a date. The
                // outer catch then turns the row into null.
                ret.LastLogin = ((DateTime)item["LastLoginOn"]).ToString();
                // A BsonNull casts to a null bool?, so only a stored true gives "Yes".
                ret.Disabled = (bool?)item["IsDisabled"] == true ? "Yes" : "No";
                ret.LastPasswordChange = ((DateTime)item["LastPasswordChange"]).ToString();
                // The pipeline sets TwoFactorEnabled to EncodedSecret, or to the literal "Not
                // Enabled" when the secret is null or missing. Any other value therefore means a
                // secret exists.
                ret.TwoFactorAuthentication = item["TwoFactorEnabled"].ToString() != "Not Enabled" ? "Enabled" : "Not Enabled";
                try
                {
                    // Each tag is followed by a space, so ["a","b"] becomes "a b ". The inner
                    // catch means a Tags value that is neither null nor an array blanks only this
                    // column instead of the whole row.
                    ret.Tags = item["Tags"] is MongoDB.Bson.BsonNull ? "" : string.Join("", item["Tags"].AsBsonArray.Select(y => $"{y} "));
                }
                catch (Exception)
                {
                    ret.Tags = "";
                }
                return ret;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Returns true only for a null batch.
        /// </summary>
        protected override bool FilterExport(BsonDocument[] item)
        {
            return item == null;
        }

        protected override bool FilterItem(object item)
        {
            return item == null;
        }

        /// <summary>
        /// Only BucketEnum.normal builds a pipeline; every other mode returns null.
        /// </summary>
        protected override BsonDocument[] GetQuery(BucketEnum mode, int buckets = 0, bool Bucket = false)
        {
            switch (mode)
            {
                case BucketEnum.normal:
                    // The Person and InstanceName fields are computed before the $unwind because
                    // $filter needs the whole ObjectLinks array. After the unwind, each document
                    // holds just one link.
                    var q = new List<BsonDocument>() {

                        new BsonDocument() {
                            {
                                "$match", new BsonDocument() {
                                    {
                                        "_t", "User"
                                    }
                                }
                            }
                        }
                    };

                    // $filter keeps the links whose Relation equals "Person", and $first takes the
                    // earliest of them.
                    q.Add(new BsonDocument("$addFields", new BsonDocument {
                        {

                            "Person", new BsonDocument {
                                {
                                     "$first",new BsonDocument
                                            {
                                                {
                                             "$filter",
                                                new BsonDocument
                                                    {
                                                        {
                                                            "input", "$ObjectLinks"
                                                         },
                                                         {
                                                             "as", "l"
                                                         },
                                                         {
                                                             "cond", new BsonDocument
                                                                    {
                                                                         {
                                                                           "$eq",  new BsonArray()
                                                                             {
                                                                               "$$l.Relation", "Person"

                                                                             }
                                                                         }
                                                                    }
                                                            }
                                                     }
                                                 }
                                            }
                                    }

                                }
                            }



                    }));

                    // Same pattern as Person, picking the first link with Relation "InInstance".
                    q.Add(new BsonDocument("$addFields", new BsonDocument {
                        {

                            "InstanceName", new BsonDocument {
                                {
                                     "$first",new BsonDocument
                                            {
                                                {
                                             "$filter",
                                                new BsonDocument
                                                    {
                                                        {"input", "$ObjectLinks"
                                                         },
                                                         {
                                                             "as", "l"
                                                         },
                                                         {
                                                             "cond", new BsonDocument
                                                                    {
                                                                         {
                                                                           "$eq",  new BsonArray()
                                                                             {
                                                                               "$$l.Relation", "InInstance"

                                                                             }
                                                                         }
                                                                    }
                                                            }
                                                     }
                                                 }
                                            }
                                    }

                                }
                            }



                    }));



                    ////unwind the object link array
                    q.Add(new BsonDocument("$unwind", "$ObjectLinks"));

                    /////get member of object links.
                    q.Add(new BsonDocument()
                    {
                        {
                            "$match",new BsonDocument()
                            {
                                {"ObjectLinks.Relation","MemberOf"}
                            }
                        }
                    });

                    //get groups if there is any
                    if (ReportPerams.Groups.Length >= 1)
                    {
                        // This stage runs after the MemberOf match, so it tests the LinkedObjectId
                        // of the unwound membership link. The result is one row per membership in
                        // a listed group.
                        q.Add(GetFilter(ReportPerams.Groups));
                    }


                    // When SpanScope is false, users are limited to the folder's own instance
                    // through ResourceInstanceId. SingleOrDefault throws if the folder has more
                    // than one InInstance link.
                    if (!ReportPerams.SpanScope)
                    {
                        q.Add(new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "ResourceInstanceId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InInstance").LinkedObjectKey))

                                    }
                                }
                            }
                        }
                    );
                    }
                    else
                    {
                        // When SpanScope is true, the match uses InstanceScopeId against the
                        // folder's InstanceScope link, which covers every instance under that
                        // scope.
                        q.Add(new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "InstanceScopeId", new BsonObjectId(new ObjectId(Folder.ObjectLinks.SingleOrDefault(x=>x.Relation == "InstanceScope").LinkedObjectKey))

                                    }
                                }
                            }
                        }
                    );
                    }

                    // Keeps only the fields ConsumeData reads. TwoFactorEnabled is computed here
                    // through $ifNull rather than exposing EncodedSecret itself.
                    q.Add(new BsonDocument() {
                        {
                            "$project", new BsonDocument() {
                                {
                                 "Username",1
                                    },
                                    {"InstanceName",1},
                                    {
                                        "Person",1
                                    },
                                    {
                                        "ObjectLinks",1
                                    },
                                    {
                                        "LastLoginOn",1
                                    },
                                    {
                                        "IsDisabled",1
                                    },
                                    {
                                        "LastPasswordChange",1
                                    }, {
                                        "Tags",1
                                    },
                                    {
                                         "TwoFactorEnabled", new BsonDocument()
                                         {
                                             {
                                                 "$ifNull", new BsonArray()
                                                 {
                                                     "$EncodedSecret","Not Enabled"
                                                 }
                                             }
                                         }
                                    }
                            }
                        }
                    });

                    return q.ToArray();

                default:
                    return null;
            }

        }

        /// <summary>
        /// Builds an $in match on the link's LinkedObjectId. For example, two group id strings give
        /// an array of two ObjectIds. Each string must be a valid 24-hex-digit id, or the ObjectId
        /// constructor throws while the query is being built.
        /// </summary>
        private BsonDocument GetFilter(string[] items)
        {
            return new BsonDocument()
                        {
                            {
                                "$match", new BsonDocument()
                                {
                                    {
                                        "ObjectLinks.LinkedObjectId",

                                        new BsonDocument()
                                        {
                                            {
                                                "$in", new BsonArray(items.Select(x => new BsonObjectId( new ObjectId(x))))
                                            }
                                        }
                                    }
                                }
                            }
                        };
        }
    }
}
