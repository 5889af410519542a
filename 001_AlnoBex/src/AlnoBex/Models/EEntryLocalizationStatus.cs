namespace AlnoBex.Models
{
    /// <summary>
    /// Production status of an entry. Active (the loaders' fallback) comes first, so it is the
    /// default value.
    /// </summary>
    public enum EEntryLocalizationStatus
    {
        Active,
        PlaceHolder,
    }
}
