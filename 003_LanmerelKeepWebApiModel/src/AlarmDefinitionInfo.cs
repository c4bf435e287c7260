/*
 * Stored alarm definition: an optional priority, long and short message templates, an optional
 * acknowledgement requirement and a filter query string.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class AlarmDefinitionInfo : BaseInfo
    {
        public int? Priority { get; set; }

        public string MessageTemplateLong { get; set; }
        public string MessageTemplateShort { get; set; }

        public bool? RequiresAcknowledgement { get; set; }
        public string FilterQuery { get; set; }
    }
}
