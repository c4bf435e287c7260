using System;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// A report cell's date and time: shown in the chosen format, sorted by its value.
    /// </summary>
    public class BindableDateTime : IComparable
    {
        public BindableDateTime(DateTime value, DateTimeFormat format = DateTimeFormat.DefaultFormat)
        {
            Value = value;
            Format = format;
        }

        public DateTime Value { get; }

        public DateTimeFormat Format { get; }

        public string Text => Format == DateTimeFormat.EventReport ? Value.ToString("G") : Value.ToString("g");

        public int CompareTo(object obj) => obj is BindableDateTime other ? Value.CompareTo(other.Value) : 1;

        public override string ToString() => Text;
    }
}
