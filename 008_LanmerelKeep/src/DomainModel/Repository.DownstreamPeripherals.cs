/*
 * Returns peripherals of type T that the caller may read and that link to a given downstream,
 * loading that downstream first with a "Read" check.
 */
using Lanmerel.Keep.WebApi.Model;
using MongoDB.Bson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lanmerel.Keep.DomainModel
{
    public partial class Repository
    {
        public async Task<IEnumerable<T>> SecureQueryForDownStreamAsync<T>(string downstreamId)
            where T : DorveviaPeripheral
        {
            // The filter below matches against the loaded downstream's Id, not the raw argument.
            var downstream = await SingleByIdAsync<DorveviaDownstream>(downstreamId, "Read");
            return await SecureQueryFor<T>(
                x => x.ObjectLinks.Any(
                    l => l.Relation == "Downstream"
                         && l.LinkedObjectId == downstream.Id), "Read");
        }
    }
}
