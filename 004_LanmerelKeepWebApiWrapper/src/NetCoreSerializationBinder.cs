using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Serialization;

namespace Lanmerel.Keep.WebApi.Wrapper
{
    //This class is needed when the WebApi is called from a coreclr runtime rather than the Windows .NET Framework runtime
    //Note that this class should only be used with Newtonsoft.Json serialization, not MS's default DCS AND  TypeNameHandling needs to be set to TypeNameHandling.All
    public class NetCoreSerializationBinder : DefaultSerializationBinder
    {
        //This is the assemblyname when compiled for .net core
        private static readonly Regex regex = new Regex("System\\.Private\\.CoreLib");

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Both names are rewritten, including generic arguments inside typeName. For example,
            // "System.String, System.Private.CoreLib" becomes "System.String, mscorlib" before
            // resolving.
            assemblyName = regex.Replace(assemblyName, "mscorlib");
            typeName = regex.Replace(typeName, "mscorlib");
            return base.BindToType(assemblyName, typeName);
        }
    }
}
