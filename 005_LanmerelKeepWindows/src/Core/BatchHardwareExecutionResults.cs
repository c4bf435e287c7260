namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// The outcome of one command sent to a batch of hardware: how many were asked, how many took it.
    /// </summary>
    public class BatchHardwareExecutionResults
    {
        public string Action { get; set; }

        public string HardwareType { get; set; }

        public int RequestedCount { get; set; }

        public int Successes { get; set; }

        public int Failures { get; set; }
    }
}
