/*
 * Describes a custom form by its editor, application name, naming convention and a layout held as
 * an XML string.
 */
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class CustomFormModel
    {
        public Editor Editor { get; set; }
        public string ApplicationName { get; set; }
        public NamingConvention NamingConvention { get; set; }
        public string XmlLayout { get; set; }
    }
}
