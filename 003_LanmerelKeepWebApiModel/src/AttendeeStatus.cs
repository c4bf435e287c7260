namespace Lanmerel.Keep.WebApi.Model
{
  /// <summary>
  /// Unconfirmed is zero, so a new attendee starts unconfirmed.
  /// </summary>
  public enum AttendeeStatus
  {
    Unconfirmed,
    Confirmed,
    CheckedIn,
    CheckedOut
  }
}
