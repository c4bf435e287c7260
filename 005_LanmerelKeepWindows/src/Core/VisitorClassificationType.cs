namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// How a visitor is classified; kept in the person's "Visitor" metadata.
    /// </summary>
    public enum VisitorClassificationType
    {
        Visitor,
        Contractor,
        Foreign,
        EscortRequired,
        RestrictedAccess,
        Normal
    }
}
