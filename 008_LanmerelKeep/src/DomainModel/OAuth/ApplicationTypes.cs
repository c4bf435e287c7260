/*
 * Two client application kinds with explicit numeric values 0 and 1.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace Lanmerel.Keep.DomainModel.OAuth
{
    public enum ApplicationTypes
    {
        JavaScript = 0,
        NativeConfidential = 1
    };

 
}
