/*
 * Wraps a FloorplanLabelItemInfo so a floorplan text label can be edited in a property grid. Each
 * property is grouped by Category, takes its display name from Resources, reads the stored item,
 * and supplies a default when the stored field is null. Style and alignment values are stored as
 * strings. Setters write value.ToString(), and getters turn the text back into a value with WPF
 * converters or Enum.Parse. Setters raise change notifications, including for the paired
 * ...ForBinding string properties when the setter updates them. Instances come from Create.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm.POCO;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using Media = System.Windows.Media;
using ComponentModel = System.ComponentModel;
using DisplayAttribute = System.ComponentModel.DataAnnotations.DisplayAttribute;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public class FloorplanLabelItemViewModel : FloorplanItemViewModel<FloorplanLabelItemInfo>
    {
        #region Category: Content

        [ComponentModel.Category("Content")]
        [Display( Name = "Text",    ResourceType = typeof( Resources ) )]
        public string Text
        {
            // The label text is read and written through the CommonName item property rather than
            // a field of its own.
            get => this.GetItemProperty(() => CommonName);
            set => this.SetItemProperty(() => CommonName, value);
        }

        #endregion

        #region Category: Style

        [ComponentModel.Category("Style")]
        [Display( Name = "Font_Size",   ResourceType = typeof( Resources ) )]
        public int FontSize
        {
            // A stored size of 0 counts as unset and reads as 12.
            get { return Item.FontSize == 0 ? 12 : Item.FontSize; }
            set { SetItemProperty(() => FontSize, value); }
        }

        [ComponentModel.Category("Style")]
        [Display( Name = "Font_Family", ResourceType = typeof( Resources ) )]
        public FontFamily FontFamily
        {
            // A new FontFamily is built on each read from the stored family name; a null name
            // reads as Segoe UI.
            get { return Item.FontFamily == null ? new FontFamily( "Segoe UI" ) : new FontFamily( Item.FontFamily ); }
            set
            {
                Item.FontFamily = value.ToString();
                RaisePropertyChanged( () => FontFamily );
            }
        }

        [ComponentModel.Category("Style")]
        [Display( Name = "Font_Style",  ResourceType = typeof( Resources ) )]
        public FontStyle FontStyle
        {
            // The converter throws on text it cannot match, so a stored value that is not a FontStyle
            // name breaks this getter.
            get { return Item.FontStyle == null ? FontStyles.Normal : ( FontStyle ) new FontStyleConverter().ConvertFromString( Item.FontStyle ); }
            set
            {
                Item.FontStyle = value.ToString();
                RaisePropertyChanged( () => FontStyle );
                // FontStyleForBinding is derived from FontStyle, so it is notified too; otherwise
                // its bound text would keep the old style name.
                RaisePropertyChanged( () => FontStyleForBinding );
            }
        }

        public string FontStyleForBinding { get { return FontStyle.ToString(); } }

        [ComponentModel.Category("Style")]
        [Display( Name = "Font_Weight", ResourceType = typeof( Resources ) )]
        public FontWeight FontWeight
        {
            // Like FontStyle, this relies on the stored text being a name the converter
            // recognises, and a null value reads as Normal.
            get { return Item.FontWeight == null ? FontWeights.Normal : ( FontWeight ) new FontWeightConverter().ConvertFromString( Item.FontWeight ); }
            set
            {
                Item.FontWeight = value.ToString();
                RaisePropertyChanged( () => FontWeight );
                RaisePropertyChanged( () => FontWeightForBinding );
            }
        }

        public string FontWeightForBinding { get { return FontWeight.ToString(); } }

        [ComponentModel.Category("Style")]
        [Display( Name = "Color", ResourceType = typeof( Resources ) )]
        public Media::Color Color
        {
            // Color.ToString() stores hex text such as #FF000000, which ColorConverter parses
            // back; a null value reads as black.
            get { return Item.Color == null ? Colors.Black : ( Media::Color ) ColorConverter.ConvertFromString( Item.Color ); }
            set
            {
                Item.Color = value.ToString();
                RaisePropertyChanged( () => Color );
            }
        }

        #endregion

        #region Category: Presentation

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Background_Color", ResourceType = typeof( Resources ) )]
        public Media::Color BackgroundColor
        {
            // A null background reads as Transparent, so an unstyled label shows no fill.
            get { return Item.BackgroundColor == null ? Colors.Transparent : ( Media::Color ) ColorConverter.ConvertFromString( Item.BackgroundColor ); }
            set
            {
                Item.BackgroundColor = value.ToString();
                RaisePropertyChanged( () => BackgroundColor );
            }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_Alignment", ResourceType = typeof( Resources ) )]
        public TextAlignment TextAlignment
        {
            // Enum.Parse reads back the enum name the setter stored; it is case-sensitive and
            // throws on a name it does not know.
            get { return Item.TextAlignment == null ? TextAlignment.Left : (TextAlignment) Enum.Parse(typeof(TextAlignment), Item.TextAlignment); }
            set
            {
                Item.TextAlignment = value.ToString();
                RaisePropertyChanged( () => TextAlignment );
            }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_VerticalAlignment", ResourceType = typeof( Resources ) )]
        public VerticalAlignment TextVerticalAlignment
        {
            get { return Item.TextVerticalAlignment == null ? VerticalAlignment.Top : ( VerticalAlignment ) Enum.Parse( typeof( VerticalAlignment ), Item.TextVerticalAlignment ); }
            set
            {
                Item.TextVerticalAlignment = value.ToString();
                RaisePropertyChanged( () => TextVerticalAlignment );
            }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_Wrapping", ResourceType = typeof( Resources ) )]
        public System.Windows.TextWrapping TextWrapping
        {
            get { return Item.TextWrapping == null ? System.Windows.TextWrapping.NoWrap : ( System.Windows.TextWrapping ) Enum.Parse(typeof(System.Windows.TextWrapping), Item.TextWrapping); }
            set
            {
                Item.TextWrapping = value.ToString();
                RaisePropertyChanged( () => TextWrapping );
            }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_Strikethrough", ResourceType = typeof( Resources ) )]
        public bool? TextStrikethrough
        {
            // A null stored flag reads as false, but the setter passes null through to the item
            // unchanged.
            get { return Item.TextStrikethrough ?? false; }
            set
            {
                SetItemProperty( () => TextStrikethrough, value );
                RaisePropertyChanged( () => TextStrikethrough );
            }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_Underline", ResourceType = typeof( Resources ) )]
        public bool? TextUnderline
        {
            get { return Item.TextUnderline ?? false; }
            set
            {
                SetItemProperty( () => TextUnderline, value );
                RaisePropertyChanged( () => TextUnderline );
            }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_Overline", ResourceType = typeof( Resources ) )]
        public bool? TextOverline
        {
            get { return Item.TextOverline ?? false; }
            set
            {
                SetItemProperty( () => TextOverline, value );
                RaisePropertyChanged( () => TextOverline );
            }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_Uppercase", ResourceType = typeof( Resources ) )]
        public bool? TextUppercase
        {
            get { return Item.TextUpperCase ?? false; }
            set
            {
                // Writes the item field directly instead of using SetItemProperty as the
                // neighbouring flags do.
                Item.TextUpperCase = value;
                RaisePropertyChanged( () => TextUppercase );
            }
        }

        public double? TextOpacity
        {
            // A null stored opacity reads as 100 here.
            get { return Item.TextOpacity ?? 100d; }
            set { SetItemProperty( () => TextOpacity, value ); }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_Opacity", ResourceType = typeof( Resources ) )]
        public string TextOpacityForBinding
        {
            get
            {
                // P0 multiplies by 100, so a stored 0.45 shows as 45 % (the spacing depends on
                // culture), and a null value shows as 100 %.
                return string.Format( "{0:P0}", Item.TextOpacity ?? 1 );
            }
            set
            {
                // Trailing '%' signs and spaces are trimmed before parsing; null or unparseable
                // text is ignored, and no notification is raised.
                if (value != null && double.TryParse( value.TrimEnd( '%', ' ' ), out var doubleValue ))
                {
                    // The input is a percentage and the stored value is a fraction clamped to
                    // 0.1–1: "5" stores 0.1, "150" stores 1, and "45 %" stores 0.45.
                    Item.TextOpacity = doubleValue <= 10 ? .1 : ( doubleValue >= 100 ? 1 : ( doubleValue / 100 ) );

                    RaisePropertyChanged( () => TextOpacityForBinding );
                    RaisePropertyChanged( () => TextOpacity );
                }
            }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_Width", ResourceType = typeof( Resources ) )]
        public int? TextWidth
        {
            get { return Item.TextWidth ?? 0; }
            set
            {
                // TextWidthForBinding is notified as well, because its text depends on the width.
                SetItemProperty( () => TextWidth, value );
                RaisePropertyChanged( () => TextWidth );
                RaisePropertyChanged( () => TextWidthForBinding );
            }
        }

        public string TextWidthForBinding
        {
            get
            {
                // Only a positive width is returned as digits; a null, zero or negative width
                // gives the text form of NaN, which WPF treats as automatic size when used as a
                // length.
                return Item.TextWidth.HasValue && int.TryParse( Item.TextWidth.ToString(), out var i ) && Item.TextWidth > 0
                        ? i.ToString()
                        : double.NaN.ToString();
            }
            set
            {
                // Null or non-integer text such as "12.5" stores null and clears the width, while
                // "120" stores 120; only TextWidth is notified.
                var intValue = default( int? );
                if (value != null && int.TryParse( value.ToString(), out var i ))
                    intValue = i;

                SetItemProperty( () => TextWidth, intValue );
                RaisePropertyChanged( () => TextWidth );
            }
        }

        [ComponentModel.Category("Presentation")]
        [Display( Name = "Text_Height", ResourceType = typeof( Resources ) )]
        public int? TextHeight
        {
            get { return Item.TextHeight ?? 0; }
            set
            {
                SetItemProperty( () => TextHeight, value );
                RaisePropertyChanged( () => TextHeight );
                RaisePropertyChanged( () => TextHeightForBinding );
            }
        }

        public string TextHeightForBinding
        {
            get
            {
                // Mirrors TextWidthForBinding: a positive height is returned as digits, and
                // anything else as NaN text.
                return Item.TextHeight.HasValue && int.TryParse( Item.TextHeight.ToString(), out var i ) && i > 0
                        ? i.ToString()
                        : double.NaN.ToString();
            }
            set
            {
                // As with the width, text that is not an integer clears the stored height.
                var intValue = default( int? );
                if (value != null && int.TryParse( value.ToString(), out var i ))
                    intValue = i;

                SetItemProperty( () => TextHeight, intValue );
                RaisePropertyChanged( () => TextHeight );
            }
        }

        #endregion
        protected FloorplanLabelItemViewModel(FloorplanLabelItemInfo floorplanLabelItem) : base(floorplanLabelItem) { }
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO subclass, which supplies change
        /// notification for the virtual properties; this is why the constructor is protected.
        /// </summary>
        public static FloorplanLabelItemViewModel Create(FloorplanLabelItemInfo floorplanLabelItem) => ViewModelSource.Create(() => new FloorplanLabelItemViewModel(floorplanLabelItem));
    }
}
