/*
 * Configuration listing the names of holiday types.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class HolidayTypesConfiguration
    {
        public String[] TypeNames { get; set; }
    }
}
