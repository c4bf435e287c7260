using DevExpress.Data.Filtering;

namespace Lanmerel.Keep.Windows {
    /// <summary>
    /// Contains the information about a single parenthesis in a query.
    /// <para>A query can have more than one.</para>
    /// <para>They can be nested.</para>
    /// </summary>
    public class ParenthesesGroup {

        /// <summary>
        /// Indicates the level of nesting of this group. (The higher, the deeper inside parentheses in the query.)
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// The operator for the parenthesis ("AND" or "OR")
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Indicates if the parenthesis is opening or closing the group
        /// </summary>
        /// <value>true if the parenthesis closes the group "()", false if it opens the group "("</value>
        public bool IsClosed { get; set; }

        /// <summary>
        /// Indicates if the parenthesis group has a "NOT" address
        /// </summary>
        public bool IsNot { get; set; }

        /// <summary>
        /// If this ParenthesesGroup is closed (<code>IsClosed = true</code>), this is the criteria that is wrapped by the parenthesis.
        /// </summary>
        public CriteriaOperator CriteriaOperator { get; set; }
    }
}
