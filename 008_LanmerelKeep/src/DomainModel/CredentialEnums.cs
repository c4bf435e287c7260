/*
 * Enumerations for credential and badge settings: assurance profiles, badge sides and
 * orientations, escort roles, and grant or deny outcomes.
 */
namespace Lanmerel.Keep.DomainModel
{
  /// <summary>
  /// None is the zero member, so an unset profile reads as None.
  /// </summary>
  public enum AssuranceProfile
  {
    None,
    CHUID_TWIC,
    CAK_TWIC,
    CHUID_BIO_TWIC,
    CHUID_CAK_BIO_TWIC,
    CHUID_PIV,
    CHUID_PIN_PIV,
    CHUID_PIN_BIO_PIV,
    CAK_PIV,
    CHUID_CAK_PIV,
    CAK_BIO_PIV,
    Card_ONLY_NoPKI,
    Card_PIN_NoPKI,
    Card_PIN_PACS_PIN_NoPKI,
    Card_PIN_BIO_NoPKI
  }

  public enum BadgeSides
  {
    Front,
    Back
  }

  public enum EscortTypes
  {
    None,
    IsEscort,
    RequiresEscort
  }

  public enum GrantTypes
  {
    Grant,
    Deny
  }

  public enum BadgeTypeOrientations
  {
    Landscape,
    Portrait
  }
}
