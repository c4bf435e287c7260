/*
 * Access right pairing a schedule with a door group, each given by id and common name.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class CardholderGroupAccessRightItem : Item
    {
        public String ScheduleId { get; set; }
        public String ScheduleCommonName { get; set; }
        public String DoorGroupId { get; set; }
        public String DoorGroupCommonName { get; set; }
    }
}
