using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Display texts of a reader's settings, for the reader lists and reports.
    /// </summary>
    public static partial class GlobalContext
    {
        /// <summary>
        /// An enum value's name as its [Display] or [Description] attribute gives it, else the value's name.
        /// </summary>
        public static string GetDisplayName(this Enum value)
        {
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            var display = member?.GetCustomAttributes(typeof(DisplayAttribute), false).OfType<DisplayAttribute>().FirstOrDefault();
            if (display != null)
                return display.GetName();
            var description = member?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return description?.Description ?? AddSpacesToSentence(value.ToString(), true);
        }

        public static string GetDorveviaReaderType(DorveviaReaderInfo reader) => reader.DorveviaReaderType.GetDisplayName();

        public static string GetDorveviaKeypadType(DorveviaReaderInfo reader) => reader.DorveviaKeypadType.GetDisplayName();

        public static string GetDorveviaAntiPassbackType(DorveviaReaderInfo reader) => reader.DorveviaAntiPassbackType.GetDisplayName();

        public static string GetOnlineAccessMethod(DorveviaReaderInfo reader) => reader?.DorveviaReaderAccessMethod.GetDisplayName();

        public static string GetOfflineAccessMethod(DorveviaReaderInfo reader) => reader.OfflineAccessMethod.GetDisplayName();

        public static string GetElevatorType(DorveviaReaderInfo reader) => reader.ElevatorType.GetDisplayName();

        public static string GetOSDPVersionNumber(OsdpReaderInfo reader) => reader.VersionNumber;
    }
}
