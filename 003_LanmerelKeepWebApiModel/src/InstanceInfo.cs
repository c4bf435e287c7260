using System;
using System.Linq;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Instance is a folder holding all its objects.
    /// </summary>
    public class InstanceInfo : FolderInfo 
    {
        /// <summary>
        /// Required
        /// </summary>
        public String FullyQualifiedDomainName { get; set; }

        [GeneratorOptional]
        public String TimeZone { get; set; }

        [GeneratorOptional]
        public PasswordPolicy PasswordPolicy { get; set; }

        [GeneratorIgnore]
        public Boolean Holiday2OptIn { get; set; }
        
        [GeneratorIgnore]
        public Boolean IsDisabled { get; set; }
        
        /// <summary>
        /// Resturns true if this instance should be considered a shared instance.
        /// </summary>
        /// <remarks>
        /// Calch is based on if the instance configuration object has a scoping link that does
        /// not include the instance of hte instance.
        /// </remarks>
        public bool IsSharedInstance()
        {
            // Any InstanceScope link to another key makes it shared; null ObjectLinks throws here.
            return ObjectLinks.Any(x => x.Relation == "InstanceScope" && x.LinkedObjectKey != this.Key);
        }
    }
}
