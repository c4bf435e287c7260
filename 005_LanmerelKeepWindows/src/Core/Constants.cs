namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Names of object-link relations and generic business object types.
    /// </summary>
    public static class Constants
    {
        public static class Relations
        {
            public const string Contact = "Contact";
            public const string AlternateContact = "AlternateContact";
            public const string Employee = "Employee";
        }

        public static class BusinessObjects
        {
            public const string Company = "Company";
            public const string ConfigurationTemplate = "ConfigurationTemplate";
        }
    }
}
