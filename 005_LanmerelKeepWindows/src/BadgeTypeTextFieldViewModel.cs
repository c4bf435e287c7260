/*
 * Edits a text field on a badge. Text style and alignment are kept as strings on the wrapped item
 * and turned into WPF types when read: TextAlignment, FontFamily, FontStyle, FontWeight and Color.
 * Null stored values fall back to defaults. TextAlignment and ContainerAlignment read one shared
 * string, so a setter for either announces both. AutoSize and Width drive the derived values the
 * view binds to. AutoSizeForBinding and TextWidth are recomputed on each read and announced from
 * the AutoSize and Width hooks.
 */
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    public class BadgeTypeTextFieldViewModel : BadgeTypeFieldViewModel<BadgeTypeTextFieldInfo>
    {
        #region View properties

        [System.ComponentModel.Category("Content")]
        public string Text
        {
            get => GetItemProperty(() => Text);
            set => SetItemProperty(() => Text, value);
        }

        [System.ComponentModel.Category("Style")]
        [Display(Name = nameof(Resources.Font_Size), ResourceType = typeof(Resources))]
        public int FontSize 
        {
            get => GetItemProperty(() => FontSize);
            set => SetItemProperty(() => FontSize, value);
        }

        [System.ComponentModel.Category("Position")]
        [Display(Name = nameof(Resources.Text_Alignment), ResourceType = typeof(Resources))]
        public TextAlignment TextAlignment
        {
            // Parses the stored name with Enum.Parse; null reads as Left.
            get =>  Item.TextAlignment == null ? TextAlignment.Left : (TextAlignment)Enum.Parse(typeof(TextAlignment), Item.TextAlignment);
            set
            {
                Item.TextAlignment = value.ToString();
                RaisePropertyChanged(() => TextAlignment);
                RaisePropertyChanged(() => ContainerAlignment);
            }
        }

        /// <summary>
        /// Maps the same stored string onto HorizontalAlignment. "Justify" reads as Stretch, and
        /// other names such as Left, Center or Right parse directly because both enums use those
        /// names.
        /// </summary>
        [System.ComponentModel.Category("Position")]
        [Display(Name = nameof(Resources.Text_Alignment), ResourceType = typeof(Resources))]
        public virtual System.Windows.HorizontalAlignment ContainerAlignment
        {
            get => Item.TextAlignment == null
                ? System.Windows.HorizontalAlignment.Left
                : Item.TextAlignment.Equals(nameof(TextAlignment.Justify))
                    ? System.Windows.HorizontalAlignment.Stretch
                    : (System.Windows.HorizontalAlignment)Enum.Parse(typeof(System.Windows.HorizontalAlignment), Item.TextAlignment);
            set
            {
                // Stretch is stored as "Justify" so that TextAlignment can read it back; other
                // values are stored by name.
                Item.TextAlignment = value == System.Windows.HorizontalAlignment.Stretch ? TextAlignment.Justify.ToString() : value.ToString();
                RaisePropertyChanged(() => TextAlignment);
                RaisePropertyChanged(() => ContainerAlignment);
            }
        }

        [System.ComponentModel.Category("Style")]
        [Display(Name = nameof(Resources.Font_Family), ResourceType = typeof(Resources))]
        public System.Windows.Media.FontFamily FontFamily
        {
            // Null reads as Segoe UI. The setter stores the family's string form, which is later
            // passed back to the FontFamily constructor.
            get => Item.FontFamily == null ? new System.Windows.Media.FontFamily("Segoe UI") : new System.Windows.Media.FontFamily(Item.FontFamily);
            set
            {
                Item.FontFamily = value.ToString();
                RaisePropertyChanged(() => FontFamily);
            }
        }

        [System.ComponentModel.Category("Style")]
        [Display(Name = nameof(Resources.Font_Style), ResourceType = typeof(Resources))]
        public FontStyle FontStyle
        {
            // The stored string is parsed with the FontStyle struct's type converter.
            get => Item.FontStyle == null ? FontStyles.Normal : (FontStyle)new FontStyleConverter().ConvertFromString(Item.FontStyle);
            set
            {
                Item.FontStyle = value.ToString();
                RaisePropertyChanged(() => FontStyle);
                RaisePropertyChanged(() => FontStyleForBinding);
            }
        }
        /// <summary>
        /// String form of the current style, announced whenever FontStyle is set.
        /// </summary>
        public string FontStyleForBinding => FontStyle.ToString();

        [System.ComponentModel.Category("Style")]
        [Display(Name = nameof(Resources.Font_Weight), ResourceType = typeof(Resources))]
        public FontWeight FontWeight
        {
            // The stored string is parsed with the FontWeight struct's type converter.
            get => Item.FontWeight == null ? FontWeights.Normal : (FontWeight)new FontWeightConverter().ConvertFromString(Item.FontWeight);
            set
            {
                Item.FontWeight = value.ToString();
                RaisePropertyChanged(() => FontWeight);
                RaisePropertyChanged(() => FontWeightForBinding);
            }
        }
        /// <summary>
        /// String form of the current weight, announced whenever FontWeight is set.
        /// </summary>
        public string FontWeightForBinding => FontWeight.ToString();

        [System.ComponentModel.Category("Style")]
        [Display(Name = nameof(Resources.Color), ResourceType = typeof(Resources))]
        public Color Color
        {
            // Stored as colour text like BorderBrush; null reads as black.
            get => Item.Color == null ? Colors.Black : (Color)ColorConverter.ConvertFromString(Item.Color);
            set
            {
                Item.Color = value.ToString();
                RaisePropertyChanged(() => Color);
            }
        }

        [System.ComponentModel.Category("Style")]
        [Display(Name = nameof(Resources.Auto_Size), ResourceType = typeof(Resources))]
        public bool AutoSize
        {
            get => GetItemProperty(() => AutoSize);
            set
            {
                SetItemProperty(() => AutoSize, value);
                OnAutoSizeChanged();
            }
        }

        /// <summary>
        /// AutoSize affects the stretch mode and the text width, and the two alignment properties
        /// are re-announced with them.
        /// </summary>
        protected void OnAutoSizeChanged()
        {
            RaisePropertyChanged(() => AutoSizeForBinding);
            RaisePropertyChanged(() => TextWidth);
            RaisePropertyChanged(() => TextAlignment);
            RaisePropertyChanged(() => ContainerAlignment);
        }

        /// <summary>
        /// Uniform stretch scales the text when AutoSize is on; None keeps it at its natural size.
        /// </summary>
        public Stretch AutoSizeForBinding => AutoSize ? Stretch.Uniform : Stretch.None;

        [System.ComponentModel.Category("Style")]
        [Display(Name = nameof(Resources.Upper_Case), ResourceType = typeof(Resources))]
        public bool UpperCase
        {
            get => GetItemProperty(() => UpperCase);
            set => SetItemProperty(() => UpperCase, value);
        }
        /// <summary>
        /// TextWidth follows Width unless AutoSize is on.
        /// </summary>
        protected override void OnWidthChanged()
        {
            RaisePropertyChanged(() => TextWidth);
        }
        /// <summary>
        /// NaN means an automatic width in WPF, so with AutoSize on the stored Width is ignored.
        /// For example, Width 120 gives 120 with AutoSize off and NaN with it on.
        /// </summary>
        public double TextWidth => AutoSize ? Double.NaN : Width;


        #endregion

        #region Constuctors and Factory Methods

        protected BadgeTypeTextFieldViewModel(BadgeTypeTextFieldInfo badgeTypeTextField) : base(badgeTypeTextField)
        {
        }

        /// <summary>
        /// Builds the POCO proxy around a new instance that wraps the given item.
        /// </summary>
        public static BadgeTypeTextFieldViewModel Create(BadgeTypeTextFieldInfo badgeTypeTextField)
        {
            return ViewModelSource.Create(() => new BadgeTypeTextFieldViewModel(badgeTypeTextField));
        }

        #endregion
    }
}
