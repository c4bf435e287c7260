/*
 * Region entry pairing an integer code with a common name.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class Region
    {
        public Int32 Code { get; set; }
        public string CommonName {  get; set; }
    }
}
