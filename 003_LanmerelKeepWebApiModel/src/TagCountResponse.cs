namespace Lanmerel.Keep.WebApi.Model
{
    /// <summary>
    /// The distinct tags of a folder and how often each is used.
    /// </summary>
    public class TagCountResponse
    {
        public TagCount[] Counts { get; set; } = new TagCount[0];

        public class TagCount
        {
            public string Tag { get; set; }
            public int Count { get; set; }
        }
    }
}
