/*
 * Defines an alarm by priority, two message templates, an acknowledgement requirement and a filter
 * query, with nullable priority and flag.
 */
using MongoDB.Bson;

namespace Lanmerel.Keep.DomainModel
{
    public class AlarmDefinition : KeepObject
    {
        public int? Priority { get; set; }

        public string MessageTemplateLong { get; set; }

        public string MessageTemplateShort { get; set; }

        public bool? RequiresAcknowledgement { get; set; }

        public string FilterQuery { get; set; }
    }
}
