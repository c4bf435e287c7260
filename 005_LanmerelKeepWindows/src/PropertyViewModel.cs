/*
 * A node in a tree of named values. Each node holds a path, a value and child nodes, and its flags
 * drive display: whether the value is an ExpandoObject, and whether the node has children.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class PropertyViewModel : ViewModelBase
    {
        public static PropertyViewModel Create() { return ViewModelSource.Create(() => new PropertyViewModel()); }

        public PropertyViewModel() { }

        public virtual string Property { get; set; }
        public virtual string Path { get; set; }
        public virtual object Value { get; set; }
        public ObservableCollection<PropertyViewModel> Properties { get; set; } = new ObservableCollection<PropertyViewModel>();

        public virtual bool IsExpandoObject { get { return Value is System.Dynamic.ExpandoObject; } }

        public virtual bool IsExpanded { get; set; } = true;

        public virtual bool IsColumnAdded { get; set; }

        public virtual string Background { get; set; } = "Transparent";

        /// <summary>
        /// AddColonToLabel and HasProperties are opposites. A new node has an empty Properties
        /// collection, so AddColonToLabel starts true and HasProperties starts false.
        /// </summary>
        public virtual bool AddColonToLabel { get { return !Properties.Any(); } }

        public virtual bool HasProperties { get { return Properties.Any(); } }
    }
}
