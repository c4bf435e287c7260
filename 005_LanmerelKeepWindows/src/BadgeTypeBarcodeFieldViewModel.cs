/*
 * Edits a barcode field on a badge layout, adding its symbology and encoded value to the shared
 * field behaviour. Both are read and written through the base item helpers, while the image bytes
 * live only on the view model. Instances come from Create, which wraps the constructor in a
 * DevExpress POCO proxy.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;


namespace Lanmerel.Keep.Windows
{
    public class BadgeTypeBarcodeFieldViewModel : BadgeTypeFieldViewModel<BadgeTypeBarcodeFieldInfo>
    {
        #region View properties

        public string BarcodeSymbology
        {
            get => GetItemProperty(() => BarcodeSymbology);
            set => SetItemProperty(() => BarcodeSymbology, value);
        }

        [System.ComponentModel.Category("Content")]
        [Display(Name = nameof(Resources.Value), ResourceType = typeof(Resources))]
        public string Value
        {
            get => GetItemProperty(() => Value);
            set => SetItemProperty(() => Value, value);
        }

        /// <summary>
        /// Virtual so the POCO proxy raises change notification; it is kept on the view model, not
        /// on the wrapped item.
        /// </summary>
        public virtual byte[] Image { get; set; }

        #endregion

        #region Constuctors and Factory Methods

        protected BadgeTypeBarcodeFieldViewModel(BadgeTypeBarcodeFieldInfo badgeTypeBarcodeField) : base(badgeTypeBarcodeField)
        {
        }

        /// <summary>
        /// The proxy is what turns virtual auto-properties such as Image into notifying ones.
        /// </summary>
        public static BadgeTypeBarcodeFieldViewModel Create(BadgeTypeBarcodeFieldInfo badgeTypeBarcodeField)
        {
            return ViewModelSource.Create(() => new BadgeTypeBarcodeFieldViewModel(badgeTypeBarcodeField));
        }

        #endregion
    }
}
