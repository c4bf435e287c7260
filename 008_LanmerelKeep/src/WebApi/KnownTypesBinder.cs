/*
 * Limits Json.NET type-name binding to a whitelist: anything from one named assembly, a few
 * mscorlib string and int types, and mscorlib generics whose type argument is a type from the
 * BaseInfo assembly. Any other name is logged and rejected with a JsonSerializationException.
 */
using Lanmerel.Keep.WebApi.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Lanmerel.Keep.WebApi
{
    public class KnownTypesBinder : DefaultSerializationBinder
    {
        /// <summary>
        /// Captures the type name between "[[" and the comma, e.g. "List`1[[A.B, C]]" gives "A.B";
        /// two-argument generics such as "[[X, m],[Y, m]]" do not match.
        /// </summary>
        private Regex GenericCollectionPattern = new Regex(@"\[\[(?<typename>[\w\.]*),\s[\w\.]*\]\]");
        public IList<Type> KnownTypes { get; set; }

        public KnownTypesBinder()
        {
            // Defaults to every type in the assembly that holds BaseInfo; the property can be
            // replaced.
            KnownTypes = typeof(BaseInfo).Assembly.GetTypes();
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName == "Lanmerel.Keep.WebApi.Model") return base.BindToType(assemblyName, typeName);

            if (assemblyName == "mscorlib")
            {
                switch (typeName)
                {
                    case "System.String":
                    case "System.String[]":
                        return base.BindToType(assemblyName, typeName);
                    case "System.Int32":
                    case "System.Int32[]":
                    case "System.Collections.Generic.Dictionary`2[[System.String, mscorlib],[System.String, mscorlib]]":
                        return base.BindToType(assemblyName, typeName);
                    default:
                        var match = GenericCollectionPattern.Match(typeName);
                        if (match.Success)
                        {
                            var tname = match.Groups["typename"].Value;
                            // Compares against the full name, including the namespace, of each
                            // known type.
                            var knownType = KnownTypes.SingleOrDefault(t => t.FullName == tname);
                            // An unknown argument type yields null here instead of reaching the
                            // throw below.
                            return knownType == null ? null : base.BindToType(assemblyName, typeName);
                        }

                        // Falls through to the log-and-throw, as do all assemblies not handled
                        // above.
                        break;
                }
            }

            Log.Error("BindToType encountered unknown type. {assemblyName} {typeName}", assemblyName, typeName);
            throw new JsonSerializationException($"Type '{typeName}' from assembly '{assemblyName}' is not a known type.");
        }
    }
}
