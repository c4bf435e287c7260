using System;
using AutoMapper;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;

namespace Lanmerel.Keep.WebApi.AutomapperConfig
{
    public partial class KeepObjectMapperProfile
    {
        /// <summary>
        /// A link's metadata document travels as its BSON bytes (null for none).
        /// </summary>
        internal static readonly Action<IMemberConfigurationExpression<ObjectLink, ObjectLinkItem, byte[]>> s_Convert =
            o => o.MapFrom(s => s.Metadata == null ? null : s.Metadata.ToBson(typeof(BsonDocument)));
    }
}
