/*
 * A badge field kind with no settings beyond those inherited from BadgeTypeField.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BadgeTypeImageField : BadgeTypeField
    {
    }
}
