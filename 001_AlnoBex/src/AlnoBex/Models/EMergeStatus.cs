namespace AlnoBex.Models
{
    /// <summary>
    /// What happened to an entry on one side (in the editor, or in the file outside of it) since
    /// the file was loaded.
    /// </summary>
    public enum EMergeStatus
    {
        EntryAdded,
        EntryDeleted,
        EntryExists,
        EntryModified,
        EntryRenamed,
    }
}
