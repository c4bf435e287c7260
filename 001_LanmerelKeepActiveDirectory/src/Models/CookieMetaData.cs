namespace Lanmerel.Keep.ActiveDirectory.Models
{
    /// <summary>
    /// An object that wraps the cookie for the context being ran in.
    /// </summary>
    public class CookieMetaData
    {
        /// <summary>
        /// The cookie that is used to designate the context being ran in.
        /// </summary>
        public string Cookie { get; set; }
    }
}
