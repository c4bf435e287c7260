namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Operation rights define what access an account has to the Keep API on a given Keep instance.
    /// These rights include access to objects in the system, permissions to perform certain tasks, and restrictions to perform or view certain activities.
    /// The permissions available to a account depend on the services and access controllers that make up the Keep system, and the person's access to these services and access controllers."
    /// </summary>
    public class OperationRight : KeepObject
    {
        /// <summary>
        /// Names the system that the listed actions apply to.
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// Marked so that the list of actions may be changed on update.
        /// </summary>
        [AllowUpdate]
        public string[] Actions { get; set; }

        /// <summary>
        /// Decides how the actions are applied, according to GrantTypes.
        /// </summary>
        public GrantTypes GrantType { get; set; }

        public bool Enabled { get; set; }
    }
}
