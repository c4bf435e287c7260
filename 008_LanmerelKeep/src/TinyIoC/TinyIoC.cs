namespace TinyIoC
{
    #region Public Enumerations
    /// <summary>
    /// Determines what happens when a type that was never registered is requested.
    /// </summary>
    public enum UnregisteredResolutionActions
    {
        /// <summary>
        /// Attempt to resolve type, even if the type isn't registered.
        /// 
        /// Registered types/options will always take precedence.
        /// </summary>
        AttemptResolve,

        /// <summary>
        /// Fail resolution if type not explicitly registered
        /// </summary>
        Fail,

        /// <summary>
        /// Attempt to resolve unregistered type if requested type is generic
        /// and either no registration exists for the specific generic parameters used, or
        /// registrations exist for ALL the generic parameters used.
        /// 
        /// Registered types/options will always take precedence over the generic resolution.
        /// </summary>
        GenericsOnly
    }

    /// <summary>
    /// Determines how to handle named resolution failure.
    /// </summary>
    public enum NamedResolutionFailureActions
    {
        /// <summary>
        /// Attempt to resolve the unnamed type.
        /// </summary>
        AttemptUnnamedResolution,

        /// <summary>
        /// Fail resolution if type and name combination not explicitly registered.
        /// </summary>
        Fail
    }

    /// <summary>
    /// Determines behaviour if an attempt is made to register a duplicate type/name implementation.
    /// </summary>
    public enum DuplicateImplementationActions
    {
        /// <summary>
        /// Replace existing registration
        /// </summary>
        RegisterSingle,

        /// <summary>
        /// Attempt to register new type, but throw an exception of
        /// old and new LifetimeManager types are different.
        /// </summary>
        RegisterMultiple,

        /// <summary>
        /// Fail, throw an exception.  Safest option if unsure as
        /// it doesn't assume anything about lifespan of registrations.
        /// </summary>
        Fail
    }

    #endregion
}
