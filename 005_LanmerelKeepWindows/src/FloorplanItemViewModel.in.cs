/*
 * Abstract base for items placed on a floorplan. Badge side and orientation, position, rotation
 * and size are read and written through GetItemProperty and SetItemProperty, keyed by each
 * property's own expression. Selection, z-order, opacity and border are plain virtual properties
 * on the view model.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.Internal;

namespace Lanmerel.Keep.Windows
{
	/// <summary>
	/// Represents a site item on the floorplan
	/// </summary>
	public abstract class FloorplanItemViewModel<T> : BaseViewModel<T>, IDragResize
		where T: FloorplanItemInfo, new()
	{
		public virtual bool IsSelected { get; set; }

		public string Instance => Item.ObjectLinks.SingleOrDefault(x=>x.Relation == "InInstance")?.CommonName;

		public BadgeSides BadgeSide
		{
			get => GetItemProperty(() => BadgeSide);
			set => SetItemProperty(() => BadgeSide, value);
		}

		public BadgeTypeOrientations BadgeTypeOrientation
		{
			get => GetItemProperty(() => BadgeTypeOrientation);
			set => SetItemProperty(() => BadgeTypeOrientation, value);
		}

		public int X
		{
			// Integer coordinates; nothing here bounds them to the floorplan.
			get => GetItemProperty(() => X);
			set => SetItemProperty(() => X, value);
		}

		public int Y
		{
			get => GetItemProperty(() => Y);
			set => SetItemProperty(() => Y, value);
		}

		public int Rotation
		{
			// Any integer is accepted; no range is enforced here.
			get => GetItemProperty(() => Rotation);
			set => SetItemProperty(() => Rotation, value);
		}

		// IDragResize members that a floorplan item does not store: they live on the view model only.
		public virtual int ZIndex { get; set; }
		public virtual double Opacity { get; set; } = 1;
		public virtual double BorderThickness { get; set; }
		public virtual System.Windows.Media.Color BorderBrush { get; set; }

		public int Width
		{
			// Width and Height are passed through unchecked, so zero or negative values reach the
			// item as they are.
			get => GetItemProperty(() => Width);
			set => SetItemProperty(() => Width, value);
		}

		public int Height
		{
			get => GetItemProperty(() => Height);
			set => SetItemProperty(() => Height, value);
		}
		public GenericInfo IconContainer { get; set; }
		protected FloorplanItemViewModel(T badgeTypeField) : base(badgeTypeField)
		{
		}
	}
}
