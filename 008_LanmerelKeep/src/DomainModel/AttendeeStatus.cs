/*
 * Attendee states, numbered from zero, so a default value is Unconfirmed.
 */
namespace Lanmerel.Keep.DomainModel
{
  public enum AttendeeStatus
  {
    Unconfirmed,
    Confirmed,
    CheckedIn,
    CheckedOut
  }
}
