/*
 * Pairs a display name and a selection flag with a generator that builds a HolidayInfo from a
 * folder and an integer.
 */
using Lanmerel.Keep.WebApi.Model;
using System;

namespace Lanmerel.Keep.Windows
{
    public class HolidayGeneratorItemViewModel
    {
        public virtual string CommonName { get; set; }
        public Func<FolderInfo, int, HolidayInfo> Generator { get; set; }

        public virtual bool IsSelected { get; set; }
    }
}
