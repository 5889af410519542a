namespace AlnoBex.Models
{
    /// <summary>
    /// Voice recording status of one language of an entry.
    /// </summary>
    public enum EVoiceStatus
    {
        NoWave,
    }
}
