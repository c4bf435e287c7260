/*
 * Four constant action names for create, read, update and delete, each equal to its field name.
 */
namespace Lanmerel.Keep.DomainModel
{
    public static class ActionTypes
    {
        public const string Create = "Create";
        public const string Read = "Read";
        public const string Update = "Update";
        public const string Delete = "Delete";
    }
}
