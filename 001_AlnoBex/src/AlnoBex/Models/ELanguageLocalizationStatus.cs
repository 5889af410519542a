namespace AlnoBex.Models
{
    /// <summary>
    /// Translation status of one language of an entry. TranslationOk (the loaders' fallback) comes
    /// first, so it is the default value.
    /// </summary>
    public enum ELanguageLocalizationStatus
    {
        TranslationOk,
        TranslationNeeded,
    }
}
