using System;

namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// When used, prevents C# code generation from including an Info class field.
    /// </summary>
    public class GeneratorIgnoreAttribute : Attribute
    {
    }

    /// <summary>
    /// When used, instructs code generation to allow an Info class field to be missing from
    /// its intended JSON response.
    /// </summary>
    /// <remarks>
    /// C# code generation asserts that all fields should be present on an Info object, except
    /// those fields that use a nullable type (i.e. "field_name?") or have this attribute.
    /// </remarks>
    public class GeneratorOptionalAttribute : Attribute
    {
    }
}
