namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// Procedure that is run by a class inside the service rather than defined by actions.
    /// </summary>
    public class HgSystemProcedure : KeepObject
    {
        // full class name of internal procedure
        public string ProcedureClass { get; set; }
    }
}
