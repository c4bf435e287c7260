/*
 * Resolves AWS credentials once and caches them for later calls. Explicit access and secret keys
 * come first, then a named profile from the shared credentials file, then the instance profile. On
 * the key and instance-profile paths, a non-empty role ARN wraps the chosen base credentials in an
 * assumed-role credential using the session name. The constructors only record which inputs are
 * present, and GetCredentials picks the path on its first successful call.
 */
namespace Lanmerel.Keep.AwsClient
{
    using Amazon;
    using Amazon.Runtime;
    using Amazon.Runtime.CredentialManagement;
    using System;

    public class AwsClientWrapper
    {
        #region Private Properties

        private string RoleArn { get; }

        private string AccessKey { get; }

        private string SecretKey { get; }

        private string RoleSessionName { get; }

        #endregion Private Properties

        #region Constructors

        public AwsClientWrapper()
        {
        }

        /// <summary>
        /// Both role values are required here, and with no keys GetCredentials uses the instance
        /// profile as the base credentials before assuming the role.
        /// </summary>
        public AwsClientWrapper(string roleArn, string roleSessionName)
        {
            if (string.IsNullOrEmpty(roleArn))
            {
                throw new ArgumentNullException("roleArn");
            }

            if (string.IsNullOrEmpty(roleSessionName))
            {
                throw new ArgumentNullException("roleSessionName");
            }

            this.RoleArn = roleArn;
            this.RoleSessionName = roleSessionName;
        }

        /// <summary>
        /// The keys are not checked, so if either is null or empty GetCredentials ignores both and
        /// assumes the role from instance-profile credentials instead.
        /// </summary>
        public AwsClientWrapper(string roleArn, string roleSessionName, string accessKey, string secretKey)
        {
            if (string.IsNullOrEmpty(roleArn))
            {
                throw new ArgumentNullException("roleArn");
            }

            if (string.IsNullOrEmpty(roleSessionName))
            {
                throw new ArgumentNullException("roleSessionName");
            }

            this.RoleArn = roleArn;
            this.AccessKey = accessKey;
            this.SecretKey = secretKey;
            this.RoleSessionName = roleSessionName;
        }

        /// <summary>
        /// Only the profile name is set, so GetCredentials takes the profile path and never assumes
        /// a role for this instance.
        /// </summary>
        public AwsClientWrapper(string profile)
        {
            Profile = profile;
        }

        #endregion Constructors

        #region Private Properties

        private string Profile { get; set; }

        /// <summary>
        /// Filled by GetCredentials; null means not yet resolved or that the last profile lookup
        /// failed.
        /// </summary>
        private AWSCredentials Credentials { get; set; }

        #endregion Private Properties

        #region Public Methods

        public AWSCredentials GetCredentials()
        {
            // Resolution runs on the first call and after a failed profile lookup; otherwise the
            // cached instance is returned unchanged.
            if (Credentials == null)
            {
                AWSCredentials credentials;
                // Both keys must be non-empty; a key without its secret falls through to the
                // profile or instance-profile branch.
                if (!string.IsNullOrEmpty(AccessKey) && !string.IsNullOrEmpty(SecretKey))
                {
                    credentials = new BasicAWSCredentials(AccessKey, SecretKey);
                }
                else if (!string.IsNullOrEmpty(Profile))
                {
                    CredentialProfile basicProfile;
                    var sharedFile = new SharedCredentialsFile();
                    // Both the profile lookup and the conversion to credentials must succeed; if
                    // either fails the method returns null and the cache stays empty, so the next
                    // call tries again.
                    if (sharedFile.TryGetProfile(Profile, out basicProfile) && AWSCredentialsFactory.TryGetAWSCredentials(basicProfile, sharedFile, out credentials))
                    {
                        // Profile credentials return here, before the role ARN check, so they are
                        // never wrapped in an assumed role.
                        return Credentials = credentials;
                    }
                    else
                    {
                        Credentials = null;
                        return null;
                    }
                }
                else
                {
                    credentials = new InstanceProfileAWSCredentials();
                }

                // If we don't have a non-empty role ARN, we're done with the credentials and will return
                // them, otherwise we need to assume the role using the credentials we currently have
                if (string.IsNullOrWhiteSpace(RoleArn))
                {
                    return Credentials = credentials;
                }
                else
                {
                    // The base credentials become the source for the role assumption, and
                    // RoleSessionName is non-empty because the constructors that set RoleArn
                    // require both.
                    Credentials = new AssumeRoleAWSCredentials(credentials, RoleArn, RoleSessionName);
                }
            }

            return Credentials;
        }

        #endregion Public methods
    }
}
