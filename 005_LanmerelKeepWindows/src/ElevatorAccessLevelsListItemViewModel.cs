/*
 * Wraps an elevator access level for a list row. ElevatorFloorEntries counts its object links with
 * relation Schedule, recounting on each read, and is zero when there are none.
 */
namespace Lanmerel.Keep.Windows
{
	using System;
	using System.Linq;
	using Lanmerel.Keep.WebApi.Model;

	public class ElevatorAccessLevelsListItemViewModel : InfoViewModel<ElevatorAccessLevelInfo>
	{
		public int ElevatorFloorEntries
		{
			get
			{
				return this.Item.ObjectLinks.Count(x => x.Relation == "Schedule");
			}
		}

		public ElevatorAccessLevelsListItemViewModel(ElevatorAccessLevelInfo elevatorAccessLevel)
            : base(elevatorAccessLevel)
        {
        }
	}
}
