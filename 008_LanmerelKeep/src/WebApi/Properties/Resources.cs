namespace Lanmerel.Keep.WebApi.Properties
{
    /// <summary>
    /// The server's resources. The public key that licences are signed against is not in the tree,
    /// so no licence signature verifies: licensed instances are refused.
    /// </summary>
    internal static class Resources
    {
        internal static string PublicLicenseKey => string.Empty;
    }
}
