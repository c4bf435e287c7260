/*
 * Event type definition: long and short message templates, a priority, and acknowledgement and
 * non-logging flags.
 */
namespace Lanmerel.Keep.WebApi.Model
{
    public class EventTypeInfo : BaseInfo
    {
        public string MessageTemplateLong { get; set; }
        public string MessageTemplateShort { get; set; }

        public int Priority { get; set; }
        public bool RequiresAcknowledgement { get; set; }
        public bool NonLogging { get; set; }
    }
}
