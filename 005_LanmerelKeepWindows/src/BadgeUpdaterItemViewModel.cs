/*
 * Compares one person's links whose relation is "AccessLevel" with those of a badge type, counting
 * what applying the badge would add or remove.
 */
using Lanmerel.Keep.WebApi.Model;
using Lanmerel.Keep.WebApi.Wrapper;
using System;
using System.Linq;
using System.Windows;

namespace Lanmerel.Keep.Windows
{
    public class BadgeUpdaterItemViewModel : BaseViewModel<PersonInfo>
    {
        public virtual int NumberOfAccessLevels { get; set; }
        public virtual int AccessLevelsToBeRemoved { get; set; }
        public virtual int AccessLevelsToBeAdded { get; set; }

        public BadgeUpdaterItemViewModel(PersonInfo item, BadgeTypeInfo badge) : base(item)
        {
            var accessLevels = item.ObjectLinks.Where(x => x.Relation == "AccessLevel");
            var badgeAccessLevels = badge.ObjectLinks.Where(x => x.Relation == "AccessLevel");

            NumberOfAccessLevels = accessLevels.Count();
            // Matching is by LinkedObjectKey only. For example, person keys {A,B} and badge keys
            // {B,C} give 2 current, 1 to add (C) and 1 to remove (A); repeated keys are counted
            // once per link.
            AccessLevelsToBeAdded = badgeAccessLevels.Where(x => !accessLevels.Any(y => y.LinkedObjectKey == x.LinkedObjectKey)).Count();
            AccessLevelsToBeRemoved = accessLevels.Where(x => !badgeAccessLevels.Any(y => y.LinkedObjectKey == x.LinkedObjectKey)).Count();
        }
    }
}
