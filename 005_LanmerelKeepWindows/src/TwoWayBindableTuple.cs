namespace Lanmerel.Keep.Windows {
    // This is a TWO-WAY Tuple, which means you can change the VALUES around in the UI and the CODE-BEHIND.
    public class TwoWayBindableTuple<T1, T2> {

        // Properties
        public T1 Item { get; set; }
        /// <summary>
        /// Both members are settable so a binding can write back to either one.
        /// </summary>
        public T2 Label { get; set; }
    }
}
