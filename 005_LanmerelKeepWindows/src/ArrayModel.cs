/*
 * Generic wrapper around a list that starts empty, so Items is never null until someone replaces
 * it.
 */
using System.Collections.Generic;

namespace Lanmerel.Keep.Windows
{
    public class ArrayModel<T>
    {
        public List<T> Items { get; set; } = new List<T>();
    }
}
