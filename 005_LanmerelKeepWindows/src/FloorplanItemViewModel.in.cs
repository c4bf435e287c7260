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
			// Position and size are read from and written to the wrapped item, so edits go
			// straight into the info object that gets saved.
			get => GetItemProperty(() => X);
			set => SetItemProperty(() => X, value);
		}

		public int Y
		{
			get => GetItemProperty(() => Y);
			set => SetItemProperty(() => Y, value);
		}

		public int Width
		{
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
