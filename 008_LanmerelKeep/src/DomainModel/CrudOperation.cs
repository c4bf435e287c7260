namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The actions an operation right names, as the repository's action arguments take them.
    /// </summary>
    public static class CrudOperation
    {
        public const string Create = "Create";
        public const string Read = "Read";
        public const string Update = "Update";
        public const string Delete = "Delete";
    }

    /// <summary>
    /// The action a secure query checks; None checks no right.
    /// </summary>
    public static class Permission
    {
        public const string None = null;
        public const string Read = CrudOperation.Read;
        public const string Update = CrudOperation.Update;
        public const string Delete = CrudOperation.Delete;
    }
}
