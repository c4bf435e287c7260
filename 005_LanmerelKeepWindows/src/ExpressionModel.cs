/*
 * Pairs an expression string with a value string, with no evaluation here.
 */
using System;

namespace Lanmerel.Keep.Windows
{
    public class ExpressionModel
    {
        public string Expression { get; set; }
        public String Value { get; set; }
    }
}
