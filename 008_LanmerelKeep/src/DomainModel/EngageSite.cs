/*
 * A stored KeepObject holding a site reference and a site key, both as plain strings.
 */
using MongoDB.Driver;

using Lanmerel.Keep.WebApi;
namespace Lanmerel.Keep.DomainModel
{
    using System.Linq.Expressions;

    using MongoDB.Bson;

    public class EngageSite : KeepObject
    {

        public string SiteReference { get; set; }

        public string SiteKeyBase64 { get; set; }
    }
}
