/*
 * A credential that adds a free-text description and keeps the Credential deletion cleanup.
 */
using MongoDB.Bson;

namespace Lanmerel.Keep.DomainModel
{
    public class Group : Credential
    {
        public string Description { get; set; }
    }
}
