/*
 * Defines the stored device model shared by readers and gateways, plus fields specific to
 * gateways. Before a device is added, BeforeAdd searches the stored KeepObjects for an
 * EngageDevice whose long or short serial number equals this one's, and throws a KeepException if
 * it finds one. The delete and update hooks return a completed task and check nothing.
 * EngageIpGateway adds a host name, a status block and a last-ping time.
 */
using System.Linq;
using System.Threading.Tasks;

using MongoDB.Driver;

using Lanmerel.Keep.WebApi;
namespace Lanmerel.Keep.DomainModel
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    using MongoDB.Bson;

    public class EngageDevice : KeepObject, IVerifyInstance, ILastUpdatedOn

    {

        public string DeviceType { get; set; }

        public string SerialNumberShort { get; set; }

        public string SerialNumberLong { get; set; }

        public string DeviceReference { get; set; }

        public string Timestamp { get; set; }

        public string TimeZone { get; set; }

        public DateTime? LastUpdatedOn { get; set; }

        public string Version { get; set; }

        public Task AfterDelete(Repository repository)
        {
            return Task.CompletedTask;
        }

        public Task BeforeUpdate(Repository repository)
        {
            return Task.CompletedTask;
        }

        public async Task BeforeAdd(Repository repository)
        {
            // A match on either serial number is enough, so a device with a new long serial but a
            // taken short serial is still rejected. A null serial matches stored devices where
            // that field is null or missing.
            var filter = Builders<EngageDevice>.Filter.Or(new FilterDefinition<EngageDevice>[]
             {
                Builders<EngageDevice>.Filter.Eq(x => x.SerialNumberLong, this.SerialNumberLong),
                Builders<EngageDevice>.Filter.Eq(x => x.SerialNumberShort, this.SerialNumberShort)
             });
            // AnyAsync only tests whether a match exists; no device documents are returned.
            var devices = await Repository.KeepObjects.OfType<EngageDevice>().Find(filter).AnyAsync();
            if (devices)
                throw new KeepException(KeepExceptionMessages.DuplicateEngageDevice, "Unable to add Engage Device. Serial number already exists");
        }

    }

    public class EngageIpGateway : EngageDevice
    {

        public string HostName { get; set; }
        public EngageIpGatewayStatus Status { get; set; }

        /// <summary>If included in the field list, returns the date and time of the last Event or System Status transaction received. The value will be specified in Coordinated Universal Time (UTC) using ISO 8601 format.</summary>
        /// <example>2017-09-18T15:32:02Z</example>
        /// <category>Field Lists</category>
        public DateTime? LastPing { get; set; }

    }

    public class EngageIpGatewayStatus
    {
        public bool? IsOnline { get; set; }
        public bool? IsUpdatingFirmware { get; set; }
    }
}
