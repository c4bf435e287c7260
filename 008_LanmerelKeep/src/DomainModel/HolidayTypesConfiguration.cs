/*
 * Configuration setting that holds holiday type names; Default supplies eight names, "Holiday
 * Group 1" to "Holiday Group 8".
 */
namespace Lanmerel.Keep.DomainModel {
    public class HolidayTypesConfiguration : ConfigurationSetting {
        public string[] TypeNames { get; set; }

        public static HolidayTypesConfiguration Default {
            get {
                // Built fresh on every read, so changing the returned object or its array leaves
                // later defaults untouched.
                return new HolidayTypesConfiguration {
                    TypeNames = new string[] {
                        "Holiday Group 1",
                        "Holiday Group 2",
                        "Holiday Group 3",
                        "Holiday Group 4",
                        "Holiday Group 5",
                        "Holiday Group 6",
                        "Holiday Group 7",
                        "Holiday Group 8"
                    },
                };
            }
        }
    }    
}
