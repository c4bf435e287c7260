using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Lanmerel.Keep.Tests.Shared;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using Xunit;

namespace Lanmerel.Keep.Tests
{
    /// <summary>
    /// Calls of the client that the server once did not serve, joined to what it has.
    /// </summary>
    public class RouteTests : ServerTestBase
    {
        public RouteTests(KeepServerFixture server) : base(server) { }

        [Fact]
        public async Task A_visit_code_is_six_digits()
        {
            var code = await Client.GetRandomVisitCodeAsync(Root);

            Assert.InRange(code, 100000, 999999);
        }

        [Fact]
        public async Task A_tag_with_a_space_is_removed()
        {
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Tagged "), GivenName = "Tia", Surname = "Tag" });
            await Client.AddTagAsync(person, "front door");
            await Client.AddTagAsync(person, "lobby");

            await Client.RemoveTag2Async(person, "front door");

            Assert.Equal(new[] { "lobby" }, (await Client.GetByHrefAsync<PersonInfo>(person.Href)).Tags);
        }

        [Fact]
        public async Task A_tag_with_a_space_is_removed_and_replaced_by_its_path()
        {
            var person = await Client.AddPersonAsync(Root, new PersonInfo { CommonName = Unique("Tagged "), GivenName = "Tia", Surname = "Tag" });
            await Client.AddTagAsync(person, "back door");
            await Client.AddTagAsync(person, "side door");

            await Client.RemoveTagAsync(person, "back door");
            await Client.ReplaceTagAsync(person, "side door", "lobby");

            Assert.Equal(new[] { "lobby" }, (await Client.GetByHrefAsync<PersonInfo>(person.Href)).Tags);
        }

        [Fact]
        public async Task The_saml_service_provider_is_saved_read_downloaded_and_removed()
        {
            await Client.SetSamlServiceProviderConfiguration(new SamlSpConfiguration
            {
                Name = "Keep", AssertionConsumerServiceUrl = "http://127.0.0.1/saml/assertionconsumerservice",
                LocalCertificates = new[] { new Certificate { CertificateBase64Encoded = "MIIB", PublicKey = "KEY-1", Password = "pw" } }
            });

            var read = await Client.GetSamlServiceProviderConfigurationAsync();
            Assert.Equal("Keep", read.Name);
            Assert.Equal("pw", read.LocalCertificates[0].Password);
            var file = await Client.DownloadServiceProviderSamlPublicKey(Path.GetTempPath(), Unique("sp") + ".key");
            Assert.Equal("KEY-1", File.ReadAllText(file));

            await Client.DeleteSamlServiceProviderConfigurationAsync();
            var ex = await Assert.ThrowsAsync<FailedOutcomeException>(() => Client.GetSamlServiceProviderConfigurationAsync());
            Assert.Equal(HttpStatusCode.NotFound, ex.HttpStatus);
        }

        [Fact]
        public async Task The_saml_identity_provider_of_the_instance_is_saved_read_and_removed()
        {
            await Client.SetSamlIdentityProviderConfiguration(new SamlIdPConfiguration
            {
                PartnerName = "idp", SingleSignOnServiceUrl = "http://127.0.0.1/sso", CertificatesBase64Encoded = new[] { "MIIC" },
                DefaultUserGroupIds = new string[0], GroupAttributeNames = new[] { "groups" },
                GroupMappings = new Dictionary<string, string[]> { ["staff"] = new[] { "g1" } }
            });

            var read = await Client.GetIdPConfigurationAsync();
            Assert.Equal("idp", read.PartnerName);
            Assert.Equal(new[] { "groups" }, read.GroupAttributeNames);
            Assert.NotNull(read.GroupMappings);

            await Client.DeleteIdPConfigurationAsync();
            var ex = await Assert.ThrowsAsync<FailedOutcomeException>(() => Client.GetIdPConfigurationAsync());
            Assert.Equal(HttpStatusCode.NotFound, ex.HttpStatus);
        }
    }
}
