/*
 * Contract for objects exposing a nullable, settable last-update timestamp.
 */
namespace Lanmerel.Keep.DomainModel
{
  public interface ILastUpdatedOn
  {
    System.DateTime? LastUpdatedOn { get; set; }
  }
}
