using System.Threading.Tasks;
using Lanmerel.Keep.DomainModel;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Wrapper;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class LicenceTests : ServerTestBase
    {
        public LicenceTests(KeepServerFixture server) : base(server) { }

        [Fact]
        public async Task Login_to_an_instance_in_a_folder_without_a_licence_is_refused()
        {
            // An instance inside the root instance's folder, stored as the server stores one, with no licence.
            var rootId = ObjectId.Parse(Root.Key);
            var child = new Instance { Id = ObjectId.GenerateNewId(), CommonName = Unique("tenant"), InFolderId = rootId, ParentFolderIds = new[] { rootId } };
            child.FullyQualifiedDomainName = child.CommonName + ".keep.local";
            child.SetInstanceScope(child.AsObjectLink("InstanceScope"), child.AsObjectLink("InInstance"));
            await new MongoClient(Server.ConnectionString).GetDatabase(Server.DatabaseName)
                .GetCollection<KeepObject>("KeepObjects").InsertOneAsync(child);

            var login = await new Client(Server.BaseAddress).LoginAsync(child.FullyQualifiedDomainName, "anyone", "any password");

            Assert.False(login.Item1);
            Assert.Equal("instance_missing_license", login.Item2);
        }
    }
}
