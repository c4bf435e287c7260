/*
 * Registers a mobile endpoint for a person and platform app, and lists the endpoints linked to a
 * person. Registration first deletes stored endpoints that share the new endpoint's resource name,
 * along with their links. It then rewrites the endpoint's links and stores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository : IRepository
    {
        public async Task<Tuple<MobilePlatformApp, MobilePlatformAppEndpoint>> SetPlatformAppEndpointAsync(MobilePlatformAppEndpoint endpoint, Person person, MobilePlatformApp platformApp, string inFolderId = null)
        {
            var originalEndpoints = await QueryFor<MobilePlatformAppEndpoint>().Where(x => x.AmazonResourceName == endpoint.AmazonResourceName).ToListAsync();
            // Each earlier endpoint with this resource name is removed, so re-registering leaves
            // only the new record.
            foreach (var originalEndpoint in originalEndpoints)
            {
                await RemoveAllLinkedObjectAsync(originalEndpoint.Id);
                await KeepObjects.DeleteOneAsync(o => o.Id == originalEndpoint.Id);
            }

            // Old MobilePlatformApp links are dropped first so the endpoint ends with one,
            // pointing at platformApp.
            endpoint.ObjectLinks = endpoint.ObjectLinks.Where(x => x.Relation != "MobilePlatformApp").ToArray();
            // Single throws unless platformApp has exactly one MobileApp link.
            endpoint.ObjectLinks = endpoint.ObjectLinks.Concat(new[]
            {
                platformApp.ObjectLinks.Single(l => l.Relation == "MobileApp"),
                platformApp.AsObjectLink("MobilePlatformApp"),
                person.AsObjectLink("Person")
            }).ToArray();

            await AddAsync(endpoint, inFolderId.AsObjectId());

            return new Tuple<MobilePlatformApp, MobilePlatformAppEndpoint>(platformApp, endpoint);
        }

        public async Task<IEnumerable<MobilePlatformAppEndpoint>> GetEndpointsAssociatedWithPersonIdAsync(Person person)
        {
            // Matches any endpoint carrying a Person link to this id.
            var endpoints = QueryFor<MobilePlatformAppEndpoint>().Where(x => x.ObjectLinks.Any(l => l.Relation == "Person" && l.LinkedObjectId == person.Id));

            return await endpoints.ToListAsync();
        }
    }
}
