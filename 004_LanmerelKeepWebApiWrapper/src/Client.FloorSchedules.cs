/*
 * Sets or clears the floors an elevator access level grants under one schedule, using a URL built
 * from the access level's Href, its "FloorSchedules" link and the schedule key.
 */
using System.Linq;
using System.Threading.Tasks;
using Lanmerel.Keep.WebApi.Model;
using Flurl;
using Flurl.Http;

namespace Lanmerel.Keep.WebApi.Wrapper
{    
    public partial class Client
    {
        /// <summary>
        /// Sets the floors of an elevator access level for a schedule
        /// </summary>
        /// <param name="elevatorAccessLevel"></param>
        /// <param name="schedule"></param>
        /// <param name="floors"></param>
        /// <returns></returns>
        public async Task AddFloorScheduleAsync(ElevatorAccessLevelInfo elevatorAccessLevel, ScheduleInfo schedule, ElevatorFloorsMeta floors)
        {
            // The ElevatorFloorsMeta is sent as JSON by PUT to that per-schedule URL, so a second
            // call for the same schedule targets the same resource.
            await BaseAddress.AppendPathSegment(elevatorAccessLevel.Href).AppendPathSegment(
                    elevatorAccessLevel.Links.Single(x => x.Relation == "FloorSchedules")).
                AppendPathSegment(schedule.Key).WithClient(FlurlClient).PutJsonAsync(floors);
        }        
        
        public async Task RemoveFloorScheduleAsync(ElevatorAccessLevelInfo elevatorAccessLevel, ScheduleInfo schedule)
        {
            // Deletes at the same URL the add method writes to; neither method catches
            // FlurlHttpException, so HTTP errors reach the caller unwrapped.
            await BaseAddress.AppendPathSegment(elevatorAccessLevel.Href).AppendPathSegment(
                    elevatorAccessLevel.Links.Single(x => x.Relation == "FloorSchedules")).
                AppendPathSegment(schedule.Key).WithClient(FlurlClient).DeleteAsync();
        }
    }
}
