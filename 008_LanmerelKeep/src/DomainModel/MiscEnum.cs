/*
 * Aspect ratio choices and database state; a default DatabaseState is Unverified.
 */
namespace Lanmerel.Keep.DomainModel
{
  public enum AspectRatioSettings
  {
    Uniform,
    Fill,
    UniformFill,
    None
  }

  public enum DatabaseState
  {
    Unverified,
    Verified,
    Failed
  }
}
