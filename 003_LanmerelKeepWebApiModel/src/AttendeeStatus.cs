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
    CheckedOut,
    // Values the client (005) uses that the server's enum lacks.
    NotInFacility,
    Removed,
    awaiting
  }
}
