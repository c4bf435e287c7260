/*
 * Gathers stateless extension helpers that translate between API link shapes, folder-scoped URL
 * paths and domain object links, plus a shortcut for returning content with a chosen HTTP status.
 * The helpers do not call one another, and the only shared state is one compiled pattern.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Http;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;

namespace Lanmerel.Keep.WebApi
{
    public static class Extensions
    {
        /// <summary>
        /// Converts a BaseInfo object to a ObjectLinkItem
        /// </summary>
        /// <param name="source">BaseInfo object to convert</param>
        /// <param name="relation">What relation to apply to the ObjectLinkItem</param>
        /// <returns></returns>
        public static ObjectLinkItem ToObjectLinkItem(this BaseInfo source, string relation = null)
        {
            // Relation falls back to the runtime type name of source, so a derived type yields its
            // own name rather than BaseInfo.
            return new ObjectLinkItem
            {
                CommonName = source.CommonName,
                Href = source.Href,
                LinkedObjectKey = source.Key,
                Relation = relation ?? source.GetType().Name
            };
        }

        /// <summary>
        /// Matches paths such as /api/f/{24 hex}/{letters}/{24 hex}, case-insensitively and
        /// anchored at both ends, so a query string or trailing slash fails the match.
        /// </summary>
        private static readonly Regex UrlPattern = new Regex(@"^\/api\/f\/(?<folderId>[a-f\d]{24})\/[a-z]+\/(?<id>[a-f\d]{24})$", RegexOptions.IgnoreCase);

        public static string GetIdfromUrl(this string url)
        {
            // A non-matching url returns null, while a null url makes IsMatch throw.
            if (!UrlPattern.IsMatch(url))
            {
                return null;
            }

            return UrlPattern.Match(url)
                .Groups["id"]
                .Value;
        }

        public static ObjectId GetLinkedObectIdByRelation(this ICollection<ObjectLink> objectLinks, string relation)
        {
            // SingleOrDefault throws when two links share the relation, and no match yields
            // ObjectId.Empty.
            return objectLinks
                .SingleOrDefault(x => x.Relation == relation)
                ?.LinkedObjectId ?? ObjectId.Empty;
        }

        public static string[] ToLowerArray(this string[] source)
        {
            // A null array gives null, and a null element throws.
            return source?.Select(s => s.ToLower()).ToArray();
        }
        public static IHttpActionResult StatusCodeWithContent<T>(this ApiController apiController, System.Net.HttpStatusCode statusCode, T content)
        {
            return new System.Web.Http.Results.NegotiatedContentResult<T>(statusCode, content, apiController);
        }
    }
}
