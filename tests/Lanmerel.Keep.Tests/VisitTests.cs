using System;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class VisitTests : ServerTestBase
    {
        public VisitTests(KeepServerFixture server) : base(server) { }

        [Fact]
        public async Task A_visit_with_a_host_is_added_read_updated_and_deleted()
        {
            var host = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Host "), GivenName = "Hal", Surname = "Host" });
            var visit = await Client.AddVisitAsync(Root, new VisitInfo
            {
                CommonName = Unique("Audit "), StartingOn = DateTime.UtcNow.AddHours(1), EndingOn = DateTime.UtcNow.AddHours(3), Location = "Lobby"
            });

            await Client.SetHostForVisitAsync(visit, host);
            Assert.Equal(host.Key, (await Client.GetHostOfVisitAsync(visit)).Key);

            visit = await Client.GetVisitAsync(visit.Href);
            visit.Location = "Board room";
            await Client.UpdateVisitAsync(visit);
            Assert.Equal("Board room", (await Client.GetVisitAsync(visit.Href)).Location);

            await Client.DeleteVisitAsync(visit);
        }
    }
}
