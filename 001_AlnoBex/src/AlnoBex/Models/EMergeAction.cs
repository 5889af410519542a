namespace AlnoBex.Models
{
    /// <summary>
    /// The user's choice for one merge conflict. NoAction means no choice yet.
    /// </summary>
    public enum EMergeAction
    {
        NoAction,
        KeepLocalEntry,
        KeepOutsideEntry,
    }
}
