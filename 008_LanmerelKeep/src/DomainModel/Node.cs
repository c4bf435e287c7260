namespace Lanmerel.Keep.DomainModel
{
    /// <summary>
    /// A Node to be used as the model result for EF to MPTT
    /// tree search. 
    /// </summary>
    public class Node
    {
        /// <summary>
        /// Parent and child are stored as names, not ids.
        /// </summary>
        public string ParentNode { get; set; }
        public string NodeName{ get; set; }
    }
}
