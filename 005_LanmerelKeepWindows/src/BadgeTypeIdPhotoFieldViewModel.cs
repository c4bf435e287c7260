/*
 * Edits an ID photo field, adding a photo category and an aspect-ratio setting to the shared field
 * behaviour. The category goes through the base item helpers. The aspect ratio is written to the
 * item directly and announced by hand. Image bytes and the WPF Image control are kept only on the
 * view model.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Windows.Controls;


namespace Lanmerel.Keep.Windows
{
    public class BadgeTypeIdPhotoFieldViewModel : BadgeTypeFieldViewModel<BadgeTypeIdPhotoFieldInfo>
    {
        #region View properties

        public virtual byte[] Image { get; set; }
        /// <summary>
        /// Not virtual, so the POCO proxy raises no notification when it is replaced.
        /// </summary>
        public Image VisualImage { get; set; }
        public string PhotoCategory
        {
            get => GetItemProperty(() => PhotoCategory);
            set => SetItemProperty(() => PhotoCategory, value);
        }

        #endregion

        #region Constructors and Factory Methods

        protected BadgeTypeIdPhotoFieldViewModel(BadgeTypeIdPhotoFieldInfo badgeTypeIdPhotoField) : base(badgeTypeIdPhotoField)
        {
        }

        public static BadgeTypeIdPhotoFieldViewModel Create(BadgeTypeIdPhotoFieldInfo badgeTypeIdPhotoField)
        {
            return ViewModelSource.Create(() => new BadgeTypeIdPhotoFieldViewModel(badgeTypeIdPhotoField));
        }

        #endregion

        /// <summary>
        /// Goes straight to the item's AspectRatioSetting, so the change notification is raised by
        /// hand.
        /// </summary>
        [System.ComponentModel.Category("Presentation")]
        [Display(Name = nameof(Resources.Aspect_Ratio), ResourceType = typeof(Resources))]
        public AspectRatioSettings AspectRatio
        {
            get => Item.AspectRatioSetting;
            set
            {
                Item.AspectRatioSetting = value;
                RaisePropertyChanged(() => AspectRatio);
            }
        }

    }
}
