namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// A class used for test cases only. This shouldn't be used anywhere else.
    /// </summary>
    public class Person {
        /// <summary>
        /// Plain test data holder; no property has a default, so strings start null and
        /// ManagerLevel starts at zero.
        /// </summary>
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public int ManagerLevel { get; set; }

        // Home Information
        public string HomeAddress { get; set; }
        public string HomeEmail { get; set; }
        public string HomePhone { get; set; }

        // Office Information
        public string OfficeAddress { get; set; }
        public string OfficeEmail { get; set; }
        public string OfficePhone { get; set; }
    }
}
