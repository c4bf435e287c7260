/*
 * Holds one acknowledgement entry kept on an event message, with comment, image flag, optional
 * creation time and user link.
 */
using MongoDB.Bson;
using System;


namespace Lanmerel.Keep.DomainModel
{
    public class AlarmAcknowlegement
    {
        public ObjectId Key { get; set; }

        public bool CloseEvent { get; set; }

        public string Comment { get; set; }

        public bool HasImage { get; set; }

        public DateTime? CreatedOn { get; set; }

        public ObjectLink User { get; set; }
    }
}
