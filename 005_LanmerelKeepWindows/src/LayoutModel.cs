/*
 * Grid layouts shaped for XML serialization. A layout holds a selected item name and its items,
 * and each item holds settings that pair a field name with a type. Scalar strings marked
 * XmlAttribute are written as XML attributes, not child elements.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Lanmerel.Keep.Windows
{
    public class GridLayout
    {
        [XmlAttribute]
        public string SelectedItem { get; set; }
        /// <summary>
        /// Starts as an empty collection, so a new layout always has somewhere to add items.
        /// </summary>
        public ObservableCollection<GridLayoutItem> Items { get; set; } = new ObservableCollection<GridLayoutItem>();
    }

    public class GridLayoutItem
    {
        [XmlAttribute]
        public string CommonName { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
        public IEnumerable<GridLayoutItemSettings> Settings { get; set; }
    }

    public class GridLayoutItemSettings
    {
        [XmlAttribute]
        public string FieldName { get; set; }
        [XmlAttribute]
        public string Type { get; set; }
    }
}
