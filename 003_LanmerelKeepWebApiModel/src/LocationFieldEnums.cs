namespace Lanmerel.Keep.WebApi.Model
{
  public enum AutoUnlockActions
  {
    Passage,
    Secure
  }

  /// <summary>
  /// None is zero and is the default when no alignment is set.
  /// </summary>
  public enum HorizontalAlignmentTypes
  {
    None,
    Left,
    Center,
    Right
  }
}
