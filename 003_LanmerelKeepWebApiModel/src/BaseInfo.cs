/*
 * Common base for stored Info records: key, common name and folder references, plus links, object
 * links, metadata, notes, tags and monikers, whose collections start empty rather than null.
 * AsObjectLink builds a link item that points back at this record, ToString dumps the record as
 * indented JSON, and CreatedOn reads a timestamp out of the key.
 */
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Lanmerel.Keep.WebApi.Model
{
    public class BaseInfo : Item
    {
        [GeneratorIgnore]
        public String Key { get; set; }

        /// <summary>
        /// The unique name of the device on the controller
        /// </summary>
        public String CommonName { get; set; }

        [GeneratorIgnore]
        public String InFolderHref { get; set; }

        [GeneratorIgnore]
        public String InFolderKey { get; set; }
       
        [GeneratorIgnore]
        public virtual List<Link> Links { get; set; } = new List<Link>();

        public Boolean IsGlobal { get; set; }

        public Int64? ConcurrencyVersion { get; set; }

        public ObjectLinkItem[] ObjectLinks { get; set; } = new ObjectLinkItem[] {};

        public MetadataItem[] Metadata { get; set; } = new MetadataItem[] { };

        public NoteInfo[] Notes { get; set; } = new NoteInfo[] { };

        public String[] Tags { get; set; } = new String[] {};
        public MonikerItem[] Monikers { get; set; } = new MonikerItem[] { };
        

        /// <summary>
        /// Copies CommonName, Key and the inherited Href into the link, and stores the caller's
        /// relation as given.
        /// </summary>
        public ObjectLinkItem AsObjectLink(string relation)
        {
            return new ObjectLinkItem()
            {
                CommonName = this.CommonName,
                LinkedObjectKey = this.Key,
                Relation = relation,
                Href = this.Href
            };
        }
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        /// <summary>
        /// Returns the presumed creation date.
        /// </summary>
        /// <returns>Date of creation or null</returns>
        public DateTime? CreatedOn()
        {
            ObjectId id;
            // A null, empty or non-ObjectId key returns null rather than throwing, and a valid
            // ObjectId yields the creation time embedded in it.
            if (string.IsNullOrEmpty(this.Key) || !ObjectId.TryParse(this.Key, out id))
                return null;
            return id.CreationTime;
        }
    }
}
