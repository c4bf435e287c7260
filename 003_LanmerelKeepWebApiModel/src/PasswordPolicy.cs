/*
 * Password rules: an optional forced-change interval and lockout duration, a complexity setting, a
 * minimum length, a maximum number of failed attempts, and how long password history is kept.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class PasswordPolicy
    {
        public TimeSpan? ForcePasswordChangeSpan { get; set; }
        public PasswordComplexity PasswordComplexity {get;set;}
        public Int32 MinimumPasswordLength { get; set; }
        public Int32 MaximumFailedAttempts { get; set; }

        public TimeSpan? LockoutDuration { get; set; }
        public TimeSpan PasswordHistoryTimeToKeep { get; set; }
    }
}
