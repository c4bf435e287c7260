// Stand-in for DevExpress.Mvvm.Native (DevExpress.Mvvm v22.2): the enumerable helper the client calls.
using System;
using System.Collections.Generic;

namespace DevExpress.Mvvm.Native {
    public static class EnumerableExtensions {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) {
            foreach (var item in source) action(item);
        }
    }
}
