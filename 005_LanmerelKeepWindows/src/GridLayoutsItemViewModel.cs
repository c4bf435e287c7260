/*
 * Wraps a GridLayoutItem for editing, exposing its name and Value through the item accessors and a
 * separate Columns string.
 */
using DevExpress.Mvvm.DataAnnotations;
using System.Linq.Expressions;

namespace Lanmerel.Keep.Windows
{
    public class GridLayoutsItemViewModel : BaseViewModel<GridLayoutItem>, IInfoViewModel
    {
        #region Construction

        public GridLayoutsItemViewModel(GridLayoutItem item) : base(item) { }
        #endregion
        #region Validation Properties & Methods

        public override string CommonName
        {
            get { return GetItemProperty(() => CommonName); }
            set { SetItemProperty(() => CommonName, value); }
        }

        public string Value
        {
            get { return GetItemProperty(() => Value); }
            set { SetItemProperty(() => Value, value); }
        }

        /// <summary>
        /// Columns goes through GetProperty/SetProperty instead of the item accessors that
        /// CommonName and Value use.
        /// </summary>
        public string Columns
        {
            get { return GetProperty(() => Columns); }
            set { SetProperty(() => Columns, value); }
        }
        #endregion
    }
}
