using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Lanmerel.Keep.Dorvevia.Actions
{
    /// <summary>
    /// One step of a procedure, stored as JSON with its CLR type ("$type") so that it comes back as
    /// its own subclass. ActionType and SubActionType pick the branch that builds command 118.
    /// A plain Action is a step whose type is not chosen yet (the client's procedure editor).
    /// </summary>
    public class Action : INotifyPropertyChanged
    {
        private Type type;
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The concrete action type chosen for the step: a subclass is of its own type, a plain
        /// Action of none (null) until one is set. Not stored; "$type" carries it.
        /// </summary>
        [JsonIgnore]
        public Type Type
        {
            get { return type ?? (GetType() == typeof(Action) ? null : GetType()); }
            set { type = value; OnPropertyChanged(nameof(Type)); }
        }

        /// <summary>
        /// Whether the editor has the step open for configuring.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int ActionType { get; set; }

        public int SubActionType { get; set; }

        /// <summary>
        /// The text an editor shows for the step.
        /// </summary>
        public string DisplayText { get; set; }
    }

    /// <summary>
    /// The steps of one procedure, in order (a procedure's Actions JSON).
    /// </summary>
    public class ActionList
    {
        public Action[] Actions { get; set; }
    }
}
