/*
 * Describes one custom form field, whose Type is derived from the start of its Id.
 */
namespace Lanmerel.Keep.Windows
{
    public class CustomFormPropertyModel
    {
        public string Id { get; set; }
        /// <summary>
        /// Prefixes are checked in the order TextBox, ComboBox, DateTime, CheckBox, using
        /// culture-sensitive StartsWith; for example, "ComboBox3" gives "ComboBox", while a null or
        /// unmatched Id gives null.
        /// </summary>
        public string Type => Id?.StartsWith("TextBox") ?? false ? "TextBox" : Id?.StartsWith("ComboBox") ?? false ? "ComboBox" : Id?.StartsWith("DateTime") ?? false ? "DateTime" : Id?.StartsWith("CheckBox") ?? false ? "CheckBox" : null;
        public string Property { get; set; }
        public string[] Items { get; set; }
        public bool IsDateTime { get; set; }
    }
}
