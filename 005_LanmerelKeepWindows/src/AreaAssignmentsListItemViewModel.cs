/*
 * Wraps an area assignment as a list row. AreaAuthorities counts its object links whose Relation
 * is AreaAuthority, giving 0 when there are none.
 */
using System;
using System.Linq;
using Lanmerel.Keep.WebApi.Model;

namespace Lanmerel.Keep.Windows
{
    public class AreaAssignmentsListItemViewModel : InfoViewModel<AreaAssignmentInfo>
    {
        public int AreaAuthorities => Item.ObjectLinks.Count(x => x.Relation == "AreaAuthority");

        public AreaAssignmentsListItemViewModel(AreaAssignmentInfo areaAssignment) : base(areaAssignment) 
        {
        }
    }
}
