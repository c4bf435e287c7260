using System;
using System.Collections.Generic;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// Cards and elevator settings are sequences: callers fill them with arrays or lists alike.
    /// </summary>
    public class PersonInfo : BaseInfo
    {
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public AddressInfo[] Addresses { get; set; } = new AddressInfo[0];
        public IEnumerable<CardAssignmentInfo> CardAssignments { get; set; } = new CardAssignmentInfo[0];
        public IEnumerable<ElevatorUserSettingsInfo> ElevatorUserSettings { get; set; } = new ElevatorUserSettingsInfo[0];
        /// <summary>
        /// Set by the client's person screen; the server's Person has no such member, so it is not stored.
        /// </summary>
        public string SecurePin { get; set; }
    }
}
