// Stand-in for DevExpress.Data, DevExpress.Utils, DevExpress.Portable, DevExpress.XtraEditors.DXErrorProvider and DevExpress.XtraGrid enums
// (DevExpress.Data v22.2).
namespace DevExpress.Data {
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.Utils {
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Portable {
    public class PortablePadding {
        public PortablePadding(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left { get; }
        public int Right { get; }
        public int Top { get; }
        public int Bottom { get; }
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider {
    public enum ErrorType { None, Default, Information, Warning, Critical, User1, User2, User3, User4, User5, User6, User7, User8, User9 }
}

namespace DevExpress.XtraGrid {
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }
}
