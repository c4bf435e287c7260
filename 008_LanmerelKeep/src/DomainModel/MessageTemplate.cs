/*
 * Holds a body template, a subject-line template and whether the body is HTML.
 */
namespace Lanmerel.Keep.DomainModel
{
    public class MessageTemplate : KeepObject
    {
        public string Template { get; set; }
        public bool IsHtml { get; set; }
        public string SubjectLineTemplate { get; set; }
    }
}
