/*
 * Turns an alarm definition's object links into display text, selecting links by their Relation
 * value.
 */
using System;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class AlarmDefinitionsListItemViewModel : InfoViewModel<AlarmDefinitionInfo>
    {
        /// <summary>
        /// SingleOrDefault gives null when there is no SoundEffect link and throws when there are
        /// two or more.
        /// </summary>
        public string SoundEffect => Item.ObjectLinks.SingleOrDefault(x => x.Relation == "SoundEffect")?.CommonName;
        /// <summary>
        /// Several links are joined as "A, B", and no links gives an empty string.
        /// </summary>
        public string EventTypes => String.Join(", ", Item.ObjectLinks.Where(x => x.Relation == "EventTypes").Select(x => x.CommonName));
        public string EventSources => String.Join(", ", Item.ObjectLinks.Where(x => x.Relation == "EventSources").Select(x => x.CommonName));

        public AlarmDefinitionsListItemViewModel(AlarmDefinitionInfo alarmDefinition) : base(alarmDefinition) 
        {
        }
    }
}
