using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    public class FolderTests : ServerTestBase
    {
        public FolderTests(KeepServerFixture server) : base(server) { }

        [Fact]
        public async Task A_child_folder_appears_in_the_folder_tree()
        {
            var name = Unique("Site ");

            var folder = await Client.AddChildFolderAsync(Root, name);
            var children = await Client.GetChildFoldersAsync(Root);

            Assert.Contains(children, x => x.Key == folder.Key && x.CommonName == name);
            var read = await Client.GetFolderAsync(folder.Href);
            Assert.Equal(Root.Key, read.InFolderKey);
        }

        [Fact]
        public async Task An_unknown_id_is_not_found()
        {
            var ex = await Assert.ThrowsAsync<FailedOutcomeException>(() => Client.GetByHrefAsync<PersonInfo>(Root.Href + "/people/0123456789abcdef01234567"));

            Assert.Equal(System.Net.HttpStatusCode.NotFound, ex.HttpStatus);
        }

        [Fact]
        public async Task An_unknown_folder_is_refused()
        {
            var ex = await Assert.ThrowsAsync<FailedOutcomeException>(() => Client.GetFolderAsync("/api/f/0123456789abcdef01234567"));

            Assert.Equal(System.Net.HttpStatusCode.BadRequest, ex.HttpStatus);
            Assert.Contains("ObjectNotFound", ex.ResponseString);
        }
    }
}
