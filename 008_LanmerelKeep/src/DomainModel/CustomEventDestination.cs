namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// AWS: Amazon Web Services provides a set of services including storage and compute that provide this functionality
    /// </summary>

    public class CustomAwsEventDestination : CustomEventDestination 
    {
        /// <summary>
        /// Role ARN to assume when writing to the AWS destination.
        /// </summary>
        public string AssumedRoleArn { get; set; }
    }

    /// <summary>
    /// Base for event destinations; MaxBatchSize defaults to zero when not set.
    /// </summary>
    public class CustomEventDestination : KeepObject
    {
        public bool Enabled { get; set; }
        public int MaxBatchSize { get; set; }
        public bool IncludeLinkedObjects { get; set; }
    }
}
