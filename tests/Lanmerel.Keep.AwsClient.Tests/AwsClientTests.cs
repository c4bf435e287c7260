using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.Runtime;
using Xunit;

namespace Lanmerel.Keep.AwsClient.Tests
{
    public class AwsParameterStoreWrapperTests : IDisposable
    {
        readonly string file = Path.GetTempFileName();

        public AwsParameterStoreWrapperTests()
        {
            File.WriteAllText(file, "{ \"/us-east-1/test/api/settings\": { \"DatabaseName\": \"keep\", \"RedisPort\": 6379 }, \"/plain\": \"text value\" }");
            Environment.SetEnvironmentVariable("AWS_SSM_PARAMETERS_FILE", file);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AWS_SSM_PARAMETERS_FILE", null);
            File.Delete(file);
        }

        public class Settings
        {
            public string DatabaseName { get; set; }
            public int RedisPort { get; set; }
        }

        [Fact]
        public async Task A_stored_parameter_reads_as_text_with_the_servers_two_argument_call_and_as_T()
        {
            var store = new AwsParameterStoreWrapper();

            Assert.Equal("text value", await store.GetParameterAsStringAsync("us-east-1", "/plain"));

            var settings = await store.GetParameterAsync<Settings>("us-east-1", "/us-east-1/test/api/settings", true);
            Assert.Equal("keep", settings.DatabaseName);
            Assert.Equal(6379, settings.RedisPort);
        }

        [Fact]
        public async Task Missing_region_or_name_is_refused_before_any_read()
        {
            var store = new AwsParameterStoreWrapper();
            Assert.Equal("region", (await Assert.ThrowsAsync<ArgumentNullException>(() => store.GetParameterAsStringAsync("", "/plain"))).ParamName);
            Assert.Equal("parameterName", (await Assert.ThrowsAsync<ArgumentNullException>(() => store.GetParameterAsStringAsync("us-east-1", null))).ParamName);
        }

        [Fact]
        public async Task An_unknown_parameter_surfaces_as_a_service_error()
        {
            await Assert.ThrowsAsync<AmazonServiceException>(() => new AwsParameterStoreWrapper().GetParameterAsStringAsync("us-east-1", "/nope"));
        }
    }

    public class AwsClientWrapperTests
    {
        [Fact]
        public void Explicit_keys_give_basic_credentials_and_are_cached()
        {
            var wrapper = new AwsClientWrapper(" ", "session", "AKIDEXAMPLE", "secret");
            var credentials = wrapper.GetCredentials();
            Assert.IsType<BasicAWSCredentials>(credentials);
            Assert.Equal("AKIDEXAMPLE", credentials.GetCredentials().AccessKey);
            Assert.Same(credentials, wrapper.GetCredentials());
        }

        [Fact]
        public void A_role_arn_wraps_the_base_credentials_in_an_assumed_role()
        {
            var credentials = new AwsClientWrapper("arn:aws:iam::123456789012:role/keep", "session", "AKIDEXAMPLE", "secret").GetCredentials();
            Assert.IsType<AssumeRoleAWSCredentials>(credentials);
        }

        [Fact]
        public void A_profile_that_does_not_exist_gives_no_credentials()
        {
            Assert.Null(new AwsClientWrapper("no-such-profile-" + Guid.NewGuid()).GetCredentials());
        }
    }
}
