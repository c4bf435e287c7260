using System;
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;
using Domain = Lanmerel.Keep.DomainModel;

namespace Lanmerel.Keep.Dorvevia.Tests
{
    public partial class DriverServiceTests
    {
        static Task<Started> connected;

        /// <summary>
        /// The controller the device stand-in connects, written as the server stores one (the root
        /// instance holds no licence, so the server refuses to add controllers to it).
        /// </summary>
        static async Task<Started> Connect(Started s, KeepServerFixture server)
        {
            await Eventually(() => Task.FromResult(MessagePump.CommandsApp), x => x != null);
            var rootId = ObjectId.Parse(s.Root.Key);
            var controller = new Domain.Ep1502
            {
                Id = ObjectId.GenerateNewId(), CommonName = "Test EP1502", MacAddress = Mac, TimeZone = "",
                InFolderId = rootId, ParentFolderIds = new[] { rootId }, LastUpdatedOn = DateTime.UtcNow.AddDays(-1)
            };
            controller.SetInstanceScope(new Domain.ObjectLink { CommonName = s.Root.CommonName, LinkedObjectId = rootId, Relation = "InstanceScope" },
                new Domain.ObjectLink { CommonName = s.Root.CommonName, LinkedObjectId = rootId, Relation = "InInstance" });
            await new MongoClient(server.ConnectionString).GetDatabase(server.DatabaseName)
                .GetCollection<Domain.KeepObject>("KeepObjects").InsertOneAsync(controller);
            scpSimConnect(Mac);
            return s;
        }

        [Fact]
        public async Task Controller_is_identified_by_its_mac_and_gets_its_configuration()
        {
            lock (Gate)
                if (connected == null) connected = started.ContinueWith(t => Connect(t.Result, server)).Unwrap();
            await connected;

            var commands = await Eventually(() => Task.FromResult(Commands()), x => x.Contains(302));

            // Only a controller the server knows by its MAC gets its device specification, then its
            // elevator and card database specifications and the time.
            var configuration = commands.SkipWhile(x => x != 1107).Where(x => new short[] { 1107, 501, 1105, 302 }.Contains(x)).ToArray();
            Assert.Equal(new short[] { 1107, 501, 1105, 302 }, configuration);
        }
    }
}
