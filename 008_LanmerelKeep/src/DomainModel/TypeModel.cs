/*
 * Builds one flat list of the KeepObject type hierarchy, run once by the static constructor. Each
 * entry names a type, its base type and its derived types. The recursion adds children's
 * descendant lists to their parents, so each entry ends up naming all its descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmerel.Keep.DomainModel
{
    internal class TypeModel
    {
        public static List<TypeModel> Store { get; } = new List<TypeModel>();

        static TypeModel() { BuildStore(typeof(KeepObject)); }

        public string TypeName { get; set; }
        public string BaseTypeName { get; set; }
        public string[] DerivedTypeNames { get; set; }

        public static void BuildStore(Type type)
        {
            var baseType = type.BaseType;
            // Takes only direct subclasses that are defined in the same assembly as type, sorted
            // by name.
            var derivedTypes = type.Assembly.GetTypes().Where(x => x.BaseType == type).OrderBy(x => x.Name);
            var thisTypeModel = new TypeModel
            {
                BaseTypeName = baseType.Name,
                TypeName = type.Name,
                DerivedTypeNames = derivedTypes.Select(c => c.Name).ToArray()
            };
            Store.Add(thisTypeModel);
            foreach (var derivedType in derivedTypes)
            {
                BuildStore(derivedType);
            }
            // This runs after the recursion, so this type's list already holds its deeper
            // descendants. For example, a Credential entry that lists Group and User has those
            // names appended to KeepObject's entry after its direct subclasses.
            var baseTypeModel = Store.SingleOrDefault(m => m.TypeName == thisTypeModel.BaseTypeName);
            if (baseTypeModel != null)
            {
                baseTypeModel.DerivedTypeNames = baseTypeModel.DerivedTypeNames.Concat(thisTypeModel.DerivedTypeNames).ToArray();
            }
        }

    }
}
