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

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The rights levels Repository.SearchAndInstances.cs names, as action arguments.
    /// </summary>
    public static class RightsLevels
    {
        public const string Read = CrudOperation.Read;
        public const string Update = CrudOperation.Update;
        public const string Delete = CrudOperation.Delete;
        public const string Configure = "Configure";
    }

    /// <summary>
    /// Type names of stored objects, as their "_t" discriminators hold them.
    /// </summary>
    public static class KeepObjectTypes
    {
        public const string Folder = nameof(DomainModel.Folder);
        public const string Instance = nameof(DomainModel.Instance);
        public const string InstanceSettings = nameof(DomainModel.InstanceSettings);
        public const string License = nameof(DomainModel.License);
    }
}

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The authorization levels Repository.CoreOperations.cs names, as action arguments.
    /// </summary>
    public static class AuthorizationLevels
    {
        public const string Read = CrudOperation.Read;
        public const string Update = CrudOperation.Update;
    }
}

namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// The actions Repository.OrigoAndPersonCards.cs names, as action arguments.
    /// </summary>
    public static class Actions
    {
        public const string Read = CrudOperation.Read;
        public const string Update = CrudOperation.Update;
    }
}
