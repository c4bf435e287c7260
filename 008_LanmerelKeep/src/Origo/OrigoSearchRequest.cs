/*
 * SCIM search request body. The caller sets filter, and the defaults ask for given name, family
 * name and emails, sorted descending, from the first result, 20 per page.
 */
using Newtonsoft.Json;

namespace Lanmerel.Keep.Origo
{
    public class OrigoSearchRequest
    {
        public string filter { get; set; }

        public string[] schemas { get; } = new[]
        {
            "urn:ietf:params:scim:api:messages:2.0:SearchRequest"
        };

        public string[] attributes { get; set; } = new[]
        {
            "name.givenName",
            "name.familyName",
            "urn:ietf:params:scim:schemas:core:2.0:User:emails"
        };

        public string sortOrder { get; set; } = "descending";

        /// <summary>
        /// SCIM startIndex counts from 1, not 0.
        /// </summary>
        public int startIndex { get; set; } = 1;

        public int count { get; set; } = 20;
    }

    
}
