/*
 * Carries a list of floor numbers that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows {
    public class PreviousScheduleObject {
        // Properties
        public List<int> FloorList { get; set; } = new List<int>();
    }
}
