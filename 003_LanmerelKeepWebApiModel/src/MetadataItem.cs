/*
 * Application-keyed metadata values, where ShouldPublishUpdateEvents starts as false rather than
 * null.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class MetadataItem:Item
    {
        public string Application { get; set; }
        public string Values {get;set;}

        public bool? ShouldPublishUpdateEvents { get; set; } = false;
    }
}
