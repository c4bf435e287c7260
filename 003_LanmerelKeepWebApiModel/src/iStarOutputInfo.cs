/*
 * Adds an integer index to the output model.
 */
using System;

namespace Lanmerel.Keep.WebApi.Model
{
    public class iStarOutputInfo : OutputInfo
    {
        public int Index { get; set; }
    }
}
