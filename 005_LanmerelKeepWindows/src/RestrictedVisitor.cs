using System;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// A class used in conjunction with the <seealso cref="NoVisitPersonKeepComponent"/> to SERIALIZE what needs to be serialized.
    /// </summary>
    public class RestrictedVisitor {
        /// <summary>
        /// Logged in user's reason.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// The user that created the restriction.
        /// </summary>
        public string RestrictedBy { get; set; }

        /// <summary>
        /// Date where the restricted visitor was set.
        /// </summary>
        public DateTime RestrictedAsOf { get; set; }

        /// <summary>
        /// org that gave the directives to restrict this visitor.
        /// </summary>
        public string RestrictionAuthority { get; set; }

        /// <summary>
        /// what contact info should be referenced when there's need to question the authority.
        /// </summary>
        /// <value></value>
        public string RestrictionAuthorityContact { get; set; }
    }
}
