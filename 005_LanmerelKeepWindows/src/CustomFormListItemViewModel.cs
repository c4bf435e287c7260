/*
 * Presents a stored generic record of a custom form as a list row. Its settings are read and
 * written through the base class's generic property accessors. It also counts the fields laid out
 * in the form's XML.
 */
using Lanmerel.Keep.Windows.Properties;
using Lanmerel.Keep.WebApi.Model;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Lanmerel.Keep.Windows
{
    public class CustomFormListItemViewModel : GenericInfoViewModel<GenericInfo, CustomFormModel>
    {
        public Editor Editor
        {
            get => GetGenericProperty(() => Editor);
            set => SetGenericProperty(() => Editor, value);
        }

        public string ApplicationName
        {
            get => GetGenericProperty(() => ApplicationName);
            set => SetGenericProperty(() => ApplicationName, value);
        }

        public NamingConvention NamingConvention
        {
            get => GetGenericProperty(() => NamingConvention);
            set => SetGenericProperty(() => NamingConvention, value);
        }

        public string XmlLayout
        {
            get => GetGenericProperty(() => XmlLayout);
            set => SetGenericProperty(() => XmlLayout, value);
        }

        /// <summary>
        /// The layout is parsed again on each read. Example: a layout with three Element nodes
        /// inside a group, one Element directly under AvailableItems and one LayoutGroupEx whose ID
        /// is "GroupBox1" gives 4. A null or malformed layout makes the getter throw.
        /// </summary>
        public int CustomFormFields => XDocument.Parse(GlobalContext.RemoveByteOrderMark(XmlLayout)).Descendants().Where(x => (x.Name == "Element" || (x.Name == "LayoutGroupEx" && (x.Attribute("ID")?.Value.StartsWith("GroupBox") ?? false))) && x.Parent?.Name != "AvailableItems").Count();

        public CustomFormListItemViewModel(GenericInfo item) : base(item)
        {
        }
    }
}
