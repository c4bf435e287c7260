/*
 * Edits an image field on a badge, adding only an image holder to the shared field behaviour.
 * Create builds the notifying POCO proxy.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class BadgeTypeImageFieldViewModel : BadgeTypeFieldViewModel<BadgeTypeImageFieldInfo>
    {

        #region View properties

        /// <summary>
        /// Starts as an empty ImageInfo so it is not null before an image is assigned.
        /// </summary>
        public virtual ImageInfo Image { get; set; } = new ImageInfo();

        #endregion

        #region Constructors and Factory Methods

        protected BadgeTypeImageFieldViewModel(BadgeTypeImageFieldInfo badgeTypeImageField) : base(badgeTypeImageField)
        {
        }

        public static BadgeTypeImageFieldViewModel Create(BadgeTypeImageFieldInfo badgeTypeImageField)
        {
            return ViewModelSource.Create(() => new BadgeTypeImageFieldViewModel(badgeTypeImageField));
        }

        #endregion
    }
}
