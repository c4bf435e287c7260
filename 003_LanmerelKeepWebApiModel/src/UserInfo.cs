using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Login account; the flags below control whether authentication succeeds.
    /// </summary>
    public class UserInfo : BaseInfo
    {
        public string Username { get; set; }
        public string Email { get; set; }
        
        /// <summary>
        /// The user will be forced to authenticate but will not succeed and be forced to change their password
        /// </summary>
        public Boolean MustChangePassword { get; set; }
        
        /// <summary>
        /// Stops the user from setting a new password.
        /// </summary>
        public Boolean CannotChangePassword { get; set; }
        /// <summary>
        /// The user cannot authenticate and this will return a specific error.
        /// </summary>
        public Boolean IsLockedOut { get; set; }

        /// <summary>
        /// The uset cannot authenticate and return a no to the authentication attempt.
        /// </summary>
        public Boolean IsDisabled { get; set; }

        /// <summary>
        /// Timestamps and flags below are excluded from generated code and kept on the server side.
        /// </summary>
        [GeneratorIgnore]
        public DateTime LastLoginOn { get; set; }

        /// <summary>
        /// The last time that the user was seen on the system.
        /// </summary>
        [GeneratorIgnore]
        public DateTime LastActivityOn { get; set; }
        
        /// <summary>
        /// The last time the password was changed.
        /// </summary>
        [GeneratorIgnore]
        public DateTime LastPasswordChange { get; set; }
        /// <summary>
        /// When two factor authentication is requested this must be set to true on the IsCorrectPassword return.
        /// </summary>
        [GeneratorIgnore]
        public Boolean TwoFactorEnabled { get; set; }
        /// <summary>
        /// Password policy for the user
        /// </summary>
        [GeneratorOptional]
        public PasswordPolicy PasswordPolicy { get; set; }

        /// <summary>
        /// True means that the user has accepted the current version of the EULA.
        /// </summary>
        [GeneratorIgnore]
        public Boolean AcceptedEULA { get; set; }
    }
}
