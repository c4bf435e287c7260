using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class PersonInfo : BaseInfo
    {
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public AddressInfo[] Addresses { get; set; } = new AddressInfo[0];
        public CardAssignmentInfo[] CardAssignments { get; set; } = new CardAssignmentInfo[0];
        public ElevatorUserSettingsInfo[] ElevatorUserSettings { get; set; } = new ElevatorUserSettingsInfo[0];
    }
}
