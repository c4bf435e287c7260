/*
 * Restricts which filter operators a grid filter column offers according to the column's data
 * type, so the filter editor lists only comparisons that fit the kind of value.
 */
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Grid;

namespace Lanmerel.Keep.Windows {

	internal class CustomGridFilterColumn : GridFilterColumn {

		public CustomGridFilterColumn() : base(new GridColumn(), false, false) {
		}

		public override bool IsValidClause(ClauseType clause) {
			if (ColumnType == typeof(string)) {
				return clause switch {
					ClauseType.Equals => true,
					ClauseType.DoesNotEqual => true,
					ClauseType.BeginsWith => true,
					ClauseType.Like => true,
					ClauseType.NotLike => true,
					_ => false,
				};
			}
			if (ColumnType == typeof(int) || 
				ColumnType == typeof(long)|| 
				ColumnType == typeof(System.DateTime)) {
				return clause switch {
					ClauseType.Equals => true,
					ClauseType.DoesNotEqual => true,
					ClauseType.Greater => true,
					ClauseType.GreaterOrEqual => true,
					ClauseType.Less => true,
					ClauseType.LessOrEqual => true,
					_ => false,
				};
			}
			if (ColumnType == typeof(bool)) {
				if (clause == ClauseType.Equals || clause == ClauseType.DoesNotEqual) {
					return true;
				}
				return false;
			}
			// Types not matched above, such as double or decimal, keep every clause; only string,
			// int, long, DateTime and bool columns are narrowed.
			return true;
		}
	}
}
