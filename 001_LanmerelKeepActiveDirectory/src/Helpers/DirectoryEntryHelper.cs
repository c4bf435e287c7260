using Lanmerel.Keep.WebApi.Model;
using System;
using System.DirectoryServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Lanmerel.Keep.ActiveDirectory.Helpers
{
    public static class DirectoryEntryHelper
    {
        /// <summary>
        /// Creates a Directory Entry based on the connection info provided.
        /// </summary>
        public static DirectoryEntry GetDirectoryEntryFromSyncOption(LdapQueryInfo option)
        {
            DirectoryEntry entry = new DirectoryEntry();

            // Returns null when both host and bind path are empty, and the entry is then left with
            // a null path.
            entry.Path = ParseHostName(option.HostName, option.Port, option.BindPath);
            // Empty credentials are left unset, so the bind uses the security context of the
            // running process.
            if (!string.IsNullOrEmpty(option.UserName)) { entry.Username = option.UserName; }

            if (!string.IsNullOrEmpty(option.Password)) { entry.Password = option.Password; }

            entry.AuthenticationType = option.UseSsl ? AuthenticationTypes.Secure | AuthenticationTypes.SecureSocketsLayer
                                                     : AuthenticationTypes.Secure;

            return entry;
        }

        /// <summary>
        /// Takes the given host name and cleans it up so that it is compliant for Active Directory interactions.
        /// </summary>
        /// <param name="hostName">The host name to be cleaned.</param>
        /// <returns>The host name as a compliant string or null if no host name was provided.</returns>
        public static string ParseHostName(this string hostName, int portNumber, string bindPath)
        {
            if (string.IsNullOrEmpty(hostName) && string.IsNullOrEmpty(bindPath)) { return null; }

            hostName = string.IsNullOrEmpty(hostName) ? "LDAP://" : hostName;

            const string ldapProtocalPrefixPattern = "^(ldap|ldaps)://";

            var path = new StringBuilder(Regex.Replace(hostName, ldapProtocalPrefixPattern, "LDAP://", RegexOptions.IgnoreCase));

            // Add the LDAP prefix if it's not already there
            if (!path.ToString().StartsWith("LDAP://", StringComparison.InvariantCultureIgnoreCase))
            {
                path.Insert(0, "LDAP://");
            }

            // If we have a non-default port number then append it to the host name
            if (portNumber != 389 && !path.ToString().EndsWith("//"))
            {
                path.Append($":{portNumber}");
            }

            if (!string.IsNullOrEmpty(bindPath))
            {
                if (!path.ToString().EndsWith("//")) { path.Append("/"); }
                path.Append(bindPath);
            }

            return path.ToString();
        }
    }
}
