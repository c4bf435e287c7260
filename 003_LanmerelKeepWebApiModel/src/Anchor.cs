namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// A single message or message action.
    /// </summary>
    public class Anchor
    {
        /// <summary>
        /// The message or message action.
        /// </summary>
        public string Href { get; set; }

        /// <summary>
        /// Description of what the action does.
        /// </summary>
        public string Text { get; set; }

        
    }
}
