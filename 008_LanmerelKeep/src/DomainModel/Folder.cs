/*
 * A keep object kind that has no members of its own beyond KeepObject.
 */
using MongoDB.Driver;
using Serilog;
using Lanmerel.Keep.AwsClient;
using MongoDB.Bson;

namespace Lanmerel.Keep.DomainModel
{
    public class Folder : KeepObject
    {

    }
}
