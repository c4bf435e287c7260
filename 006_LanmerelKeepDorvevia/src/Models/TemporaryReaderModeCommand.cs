/*
 * Internal BSON-mapped mode string with an end DateTime; unmatched stored fields are ignored when
 * read.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace Lanmerel.Keep.Dorvevia.Models
{
    [BsonIgnoreExtraElements]
    internal class TemporaryReaderModeCommand
    {
        public string Mode { get; set; }
        public DateTime EndDate { get; set; }
    }
}
