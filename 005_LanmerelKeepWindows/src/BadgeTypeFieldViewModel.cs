/*
 * Defines the shared editing surface for every badge field type. IDragResize lists the position,
 * size, look and selection members that any field exposes, and BadgeTypeFieldViewModel implements
 * them over a wrapped field item. Most properties go straight through the base item helpers. Some
 * stored values need conversion first: colours and opacity are stored in other forms and
 * translated on each get and set, and rotation is clamped. Width and Height call overridable hooks
 * after each change so derived fields can refresh values that depend on size.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.Windows.Properties;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Gives a field's placement, size and appearance as one type, whatever the concrete field
    /// kind.
    /// </summary>
    public interface IDragResize : INotifyPropertyChanged
    {
        int X { get; set; }
        int Y { get; set; }
        int ZIndex { get; set; }
        int Width { get; set; }
        int Height { get; set; }

        double Opacity { get; set; }
        double BorderThickness { get; set; }
        Color BorderBrush { get; set; }
        int Rotation { get; set; }

        BadgeSides BadgeSide { get; set; }

        BadgeTypeOrientations BadgeTypeOrientation { get; set; }
        bool IsSelected { get; set; }
        string Key { get; }
        string CommonName { get; }
    }

    /// <summary>
    /// T must be a field item with a parameterless constructor; Item is the wrapped instance each
    /// property reads and writes.
    /// </summary>
    public abstract class BadgeTypeFieldViewModel<T> : BaseViewModel<T>, IDragResize where T : BadgeTypeFieldInfo, new()
    {
        #region Shared view properties

        public virtual bool IsSelected { get; set; }
        public BadgeSides BadgeSide
        {
            get => GetItemProperty(() => BadgeSide);
            set => SetItemProperty(() => BadgeSide, value);
        }

        [System.ComponentModel.Category("Alias")]
        [Display(Name = nameof(Resources.Display_Name), ResourceType = typeof(Resources))]
        public string DisplayName
        {
            get => Item.CommonName;
            set
            {
                Item.CommonName = value;
                RaisePropertyChanged(() => DisplayName);
            }
        }

        [System.ComponentModel.Category("Position")]
        [Display(Name = nameof(Resources.X), ResourceType = typeof(Resources))]
        public int X
        {
            get => GetItemProperty(() => X);
            set => SetItemProperty(() => X, value);
        }

        [System.ComponentModel.Category("Position")]
        [Display(Name = nameof(Resources.Y), ResourceType = typeof(Resources))]
        public int Y
        {
            get => GetItemProperty(() => Y);
            set => SetItemProperty(() => Y, value);
        }

        [System.ComponentModel.Category("Position")]
        [Display(Name = nameof(Resources.Z_Index), ResourceType = typeof(Resources))]
        public int ZIndex
        {
            get => GetItemProperty(() => ZIndex);
            set => SetItemProperty(() => ZIndex, value);
        }

        [System.ComponentModel.Category("Position")]
        [Display(Name = nameof(Resources.Horizontal_Alignment), ResourceType = typeof(Resources))]
        public virtual HorizontalAlignmentType HorizontalAlignment { get; set; }

        [System.ComponentModel.Category("Position")]
        [Display(Name = nameof(Resources.Vertical_Alignment), ResourceType = typeof(Resources))]
        public virtual VerticalAlignmentType VerticalAlignment { get; set; }

        [System.ComponentModel.Category("Size")]
        [Display(Name = nameof(Resources.Width), ResourceType = typeof(Resources))]
        public int Width
        {
            get => GetItemProperty(() => Width);
            set
            {
                SetItemProperty(() => Width, value);
                OnWidthChanged();
            }
        }
        /// <summary>
        /// Runs after every Width set; the text field overrides it to refresh TextWidth.
        /// </summary>
        protected virtual void OnWidthChanged()
        {
        }

        [System.ComponentModel.Category("Size")]
        [Display(Name = nameof(Resources.Height), ResourceType = typeof(Resources))]
        public int Height
        {
            get => GetItemProperty(() => Height);
            set
            {
                SetItemProperty(() => Height, value);
                OnHeightChanged();
            }
        }
        protected virtual void OnHeightChanged()
        {
        }

        [System.ComponentModel.Category("Presentation")]
        [Display(Name = nameof(Resources.Opacity), ResourceType = typeof(Resources))]
        public string OpacityForBinding
        {
            get => String.Format("{0:P0}", Opacity);
            set
            {
                var trimmed = value?.TrimEnd(new[] { '%', ' ' });
                if (value != null && Double.TryParse(trimmed, out var newValue))
                {
                    // Written straight to the item, so both the text form and the numeric form are
                    // announced.
                    Item.Opacity = newValue <= 10 ? 0.1 : newValue >= 100 ? 1 : newValue / 100;
                    RaisePropertyChanged(() => OpacityForBinding);
                    RaisePropertyChanged(() => Opacity);
                }
            }
        }
        public double Opacity
        {
            get => GetItemProperty(() => Opacity);
            set => SetItemProperty(() => Opacity, value);
        }

        [System.ComponentModel.Category("Presentation")]
        [Display(Name = nameof(Resources.Border_Thickness), ResourceType = typeof(Resources))]
        public double BorderThickness
        {
            get => GetItemProperty(() => BorderThickness);
            set => SetItemProperty(() => BorderThickness, value);
        }

        [System.ComponentModel.Category("Presentation")]
        [Display(Name = nameof(Resources.Border_Brush), ResourceType = typeof(Resources))]
        public Color BorderBrush
        {
            get => Item.BorderBrush == null ? Colors.Black : (Color) ColorConverter.ConvertFromString(Item.BorderBrush);
            set
            {
                Item.BorderBrush = value.ToString();
                RaisePropertyChanged(() => BorderBrush);
            }
        }

        [System.ComponentModel.Category("Style")]
        [Display(Name = nameof(Resources.Rotation), ResourceType = typeof(Resources))]
        public int Rotation
        {
            get => GetItemProperty(() => Rotation);
            set
            {
                // Clamps to the range 0..360, so 400 is stored as 360 and -15 as 0.
                SetItemProperty(() => Rotation, value <= 360 && value >= 0 ? value : value > 360 ? 360 : 0);
                RaisePropertyChanged(() => Rotation);
            }
        }


        public virtual BadgeTypeOrientations BadgeTypeOrientation { get; set; } 

        #endregion

        /// <summary>
        /// Always false, so every field can be edited.
        /// </summary>
        public bool IsReadOnly { get => false; }

        #region Constructors and Factory Methods

        protected BadgeTypeFieldViewModel(T badgeTypeField) : base(badgeTypeField)
        {
        }

        #endregion
    }
}
