/*
 * Wraps a badge type for one row of the badge types list and exposes counts of its object links
 * whose Relation is "AccessLevel".
 */
using Lanmerel.Keep.WebApi.Model;
using System.Linq;

namespace Lanmerel.Keep.Windows
{
    public class BadgeTypesListItemViewModel : InfoViewModel<BadgeTypeInfo>
    {
        public BadgeTypesListItemViewModel(BadgeTypeInfo badgeType)
            : base(badgeType) { }

        /// <summary>
        /// Counts with an exact, case-sensitive string match, so an empty ObjectLinks gives 0.
        /// </summary>
        public int DefaultAccessLevels
        {
            get
            {
                return Item.ObjectLinks.Count(x => x.Relation == "AccessLevel" );
            }
        }

        public int BadgeTypeFields
        {
            get
            {
                return Item.ObjectLinks.Count(x => x.Relation == "AccessLevel");
            }
        }
    }
}
