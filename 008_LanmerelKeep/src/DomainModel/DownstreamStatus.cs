/*
 * Holds nullable online, powered and tampered flags and a communication message; a flag that was
 * never set stays null rather than false.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class DownstreamStatus
    {
        public bool? IsOnline { get; set; }
        public string CommunicationMessage { get; set; }
        public bool? IsPowered { get; set; }
        public bool? IsTampered { get; set; }
    }
}
