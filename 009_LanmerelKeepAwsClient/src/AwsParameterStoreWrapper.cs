/*
 * Reads a value from AWS Systems Manager Parameter Store in a given region, either as raw text or
 * deserialized from JSON into a caller-chosen type. The typed method delegates to the string
 * method, which builds the request and a new client on each call. That client uses the stored
 * credentials when they are present and the SDK's default credential lookup when they are null.
 */
namespace Lanmerel.Keep.AwsClient
{
    using Amazon;
    using Amazon.Runtime;
    using Amazon.SimpleSystemsManagement;
    using Amazon.SimpleSystemsManagement.Model;
    using Newtonsoft.Json;
    using System;
    using System.Threading.Tasks;

    public class AwsParameterStoreWrapper
    {
        #region Properties

        /// <summary>
        /// Set only by a constructor; null selects the SDK's default credentials in
        /// GetParameterAsStringAsync.
        /// </summary>
        private AWSCredentials AwsCredentials { get; set; }

        #endregion Properties

        #region Constructors

        public AwsParameterStoreWrapper()
        {
            AwsCredentials = null;
        }

        public AwsParameterStoreWrapper(AWSCredentials credentials)
        {
            AwsCredentials = credentials;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// isEncrypted maps to WithDecryption, so by default encrypted values come back decrypted.
        /// Both region and parameter name must be non-empty.
        /// </summary>
        public async Task<string> GetParameterAsStringAsync(string region, string parameterName, bool isEncrypted = true)
        {
            if (string.IsNullOrEmpty(region))
            {
                throw new ArgumentNullException("region");
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentNullException("parameterName");
            }

            var getParameterRequest = new GetParameterRequest
            {
                Name = parameterName,
                WithDecryption = isEncrypted,
            };

            // The region must be a system name such as us-east-1.
            var ssmClient = AwsCredentials == null ? new AmazonSimpleSystemsManagementClient(RegionEndpoint.GetBySystemName(region))
                : new AmazonSimpleSystemsManagementClient(AwsCredentials, RegionEndpoint.GetBySystemName(region));

            var parameterResponse = await ssmClient.GetParameterAsync(getParameterRequest);

            return parameterResponse.Parameter.Value;
        }

        public async Task<T> GetParameterAsync<T>(string region, string parameterName, bool isEncrypted)
        {
            var parameterValue = await GetParameterAsStringAsync(region, parameterName, isEncrypted);

            // The stored text must be JSON matching T. For example, {"Port":5432} yields a T whose
            // Port property is 5432.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(parameterValue);
        }

        #endregion Public Methods
    }
}
