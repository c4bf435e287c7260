using System;

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Assigned to an Instance, inform how Operator Accounts
    /// created under that Instance must comply with a minimum 
    /// set of requirements
    /// </summary>
    public class PasswordPolicy  
    {
        /// <summary>
        /// If an <see cref="Operator"/>'s password creation time is longer than 
        /// <see cref="ForcePasswordChangeSpan"/> the <see cref="Operator"/> is required 
        /// to change its password.
        /// </summary>
        public TimeSpan? ForcePasswordChangeSpan { get; set; }

        /// <summary>
        /// Determines what characters are valid in an <see cref="Operator"/>'s password
        /// </summary>
        public PasswordComplexity PasswordComplexity { get; set; }

        /// <summary>
        /// Determines how long an <see cref="Operator"/>'s password must be
        /// </summary>
        public int MinimumPasswordLength { get; set; }

        /// <summary>
        /// Determines how many consecutive attempts an <see cref="Operator"/> 
        /// can attempt to log in before that <see cref="Operator"/> account is locked out.
        /// </summary>
        public int MaximumFailedAttempts { get; set; }

        /// <summary>
        /// Determines how long an <see cref="Operator"/> account is 
        /// locked out after <see cref="MaximumFailedAttempts"/> constitutive 
        /// failed login attempts. 
        /// </summary>
        public TimeSpan? LockoutDuration { get; set; }

        /// <summary>
        /// Determines how long any given cached password is left in storage on the 
        /// server before it is purged.
        /// </summary>
        public TimeSpan PasswordHistoryTimeToKeep { get; set; }
    }
}
