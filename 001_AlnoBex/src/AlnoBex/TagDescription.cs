namespace AlnoBex
{
    /// <summary>
    /// A tag that entries may carry, listed in the project file.
    /// </summary>
    public class TagDescription
    {
        public string Name { get; set; }
        public ETagType TagType { get; set; }
    }
}
