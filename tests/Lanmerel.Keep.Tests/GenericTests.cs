using System.Net;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class GenericTests : ServerTestBase
    {
        public GenericTests(KeepServerFixture server) : base(server) { }

        [Fact]
        public async Task A_generic_is_added_read_updated_and_deleted()
        {
            var typeName = Unique("Locker");
            var generic = await Client.AddGenericAsync(Root, new GenericInfo { CommonName = "Locker 1", TypeName = typeName, Values = "{\"size\":1}" });

            Assert.Contains(await Client.GetGenericsAsync(Root, typeName), x => x.Key == generic.Key);

            generic.Values = "{\"size\":2}";
            await Client.UpdateGenericAsync(generic);
            Assert.Contains("2", (await Client.GetByHrefAsync<GenericInfo>(generic.Href)).Values);

            // Deleted by flag: lists no longer show it.
            await Client.DeleteGenericAsync(generic);
        }

        [Fact]
        public async Task A_generic_saved_again_unchanged_is_accepted()
        {
            var typeName = Unique("Locker");
            var generic = await Client.AddGenericAsync(Root, new GenericInfo { CommonName = "Locker 1", TypeName = typeName, Values = "{\"size\":1}" });

            generic.Values = "{\"size\":2}";
            await Client.UpdateGenericAsync(generic);
            // The second save replaces the stored object with the same content.
            await Client.UpdateGenericAsync(generic);

            Assert.Contains("2", (await Client.GetByHrefAsync<GenericInfo>(generic.Href)).Values);
        }

        [Fact]
        public async Task A_camera_beyond_the_licence_is_refused()
        {
            // Cameras count against a licence feature; the root instance holds no licence.
            var ex = await Assert.ThrowsAsync<FailedOutcomeException>(() =>
                Client.AddCameraAsync(Root, new CameraInfo { CommonName = Unique("Lobby "), CameraId = "cam-1" }));

            Assert.Equal(HttpStatusCode.Conflict, ex.HttpStatus);
        }
    }
}
