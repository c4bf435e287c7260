namespace Lanmerel.Keep.DomainModel {
    using System.Threading.Tasks;

    /// <summary>
    /// BeforeAdd and BeforeUpdate both require exactly eight reporting priorities, one for each
    /// priority level from 1 to 8.
    /// </summary>
    public class InputScanner : KeepObject, IVerifyInstance {
        /// <summary>When an HIDGlobal.OK.Wiegand.HardConnect is offline, this numbers is reported at the Input Scanner Error Level.</summary>
        public int NonSettlingErrorPriority { get; set; }

        /// <summary>When an HIDGlobal.OK.Wiegand.HardConnect is offline, this status is reported at the Input Scanner Error Level.</summary>
        public InputScannerStatusCodes NonSettlingErrorStatus { get; set; }

        /// <summary>Defines the reporting of resistance readings by priority</summary>
        [AllowUpdate]
        public InputScannerReportingPriority[] InputScannerReportingPriorities { get; set; }

        public Task AfterDelete(Repository repository) {
            return Task.CompletedTask;
        }

        public Task BeforeAdd(Repository repository) {
            // A null array gives a null length, which is not equal to 8, so null is rejected as
            // well as any other size.
            if (InputScannerReportingPriorities?.Length != 8) {
                throw new KeepException(KeepExceptionMessages.InputScannerReportingPrioritiesIncorrect, "The InputScannerReportingPriorities array must have 8 and only 8 members");
            }
            return Task.CompletedTask;
        }
        public Task BeforeUpdate(Repository repository) {
            if (InputScannerReportingPriorities?.Length != 8) {
                throw new KeepException(KeepExceptionMessages.InputScannerReportingPrioritiesIncorrect, "The InputScannerReportingPriorities array must have 8 and only 8 members");
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Maps a range of resistance readings to a status code. Min is inclusive and Max exclusive, so
    /// Min 100 and Max 200 cover 100 through 199.
    /// </summary>
    public class InputScannerReportingPriority {
        /// <summary>Common name for this input</summary>
        public string CommonName { get; set; }

        /// <summary>Where in the priority order should this item be reported?  1 is highest, 8 is lowest.</summary>
        public int Priority { get; set; }

        /// <summary>Which TI status code should this resistance be reported as?</summary>
        public InputScannerStatusCodes StatusCode { get; set; }

        /// <summary>Defines the lowest ohm reading that will count towards this status code.  Reporting inclusive of this number</summary>
        public int MinResistanceCode { get; set; }

        /// <summary>Defines the highest ohm reading that will count towards this status code.  Reporting exclusive of this number</summary>
        public int MaxResistanceCode { get; set; }

    }
}
