/*
 * Mobile platform app record: a platform name string, its Amazon Resource Name, a sandbox flag and
 * an app id string.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class MobilePlatformAppInfo : BaseInfo
    {
        /// <summary>
        /// Mobile platform
        /// </summary>
        /// <example>
        /// APNS_SANBOX
        /// </example>
        public String Platform { get; set; }

        public String AmazonResourceName { get; set; }

        public Boolean IsSandboxed { get; set; }

        public String AppId { get; set; }
    }
}
