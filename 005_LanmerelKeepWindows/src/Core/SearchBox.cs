using DevExpress.Xpf.Editors;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The screens' search-as-you-type picker: a combo box whose list comes from SearchBoxItemsSourceConverter.
    /// </summary>
    public class SearchBox : ComboBoxEdit
    {
    }
}
