namespace Lanmerel.Keep.Dorvevia.Actions
{
    /// <summary>
    /// One step of a procedure, stored as JSON with its CLR type ("$type") so that it comes back as
    /// its own subclass. ActionType and SubActionType pick the branch that builds command 118.
    /// </summary>
    public abstract class Action
    {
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
