/*
 * A badge field for an ID photo, naming its photo category and aspect ratio setting.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class BadgeTypeIdPhotoField : BadgeTypeField
    {
        public string PhotoCategory { get; set; }
        public AspectRatioSettings AspectRatioSetting { get; set; }
    }
}
