using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The part of a dialog that lists the objects linked to the one being edited (its DataContext).
    /// </summary>
    public class LinkAssociations : ContentControl
    {
    }
}
