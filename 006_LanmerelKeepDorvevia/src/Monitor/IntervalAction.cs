/*
 * Pairs an action with a string key so a scheduler can look it up and run it once.
 */
using System;

namespace Lanmerel.Keep.Dorvevia.Monitor
{
    /// <summary>
    /// Provides common interface for interval actions.
    /// </summary>
    public class IntervalAction : IIntervalAction
    {
        public IntervalAction(Action action, string key)
        {
            Key = key;
            Action = action;
        }

        private Action Action { get; set; }

        public void Invoke()
        {
            // A null action given to the constructor surfaces here as a NullReferenceException.
            Action.Invoke();
        }

        public string Key { get; set; }
    }
}
