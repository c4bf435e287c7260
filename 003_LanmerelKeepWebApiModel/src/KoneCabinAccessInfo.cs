/*
 * Indexed cabin access record with one allowed flag per elevator cabin.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class KoneCabinAccessInfo : BaseInfo
    {
        public Int32 Index { get; set; }
        public Boolean[] ElevatorCabinAllowed { get; set; }
    }
}
