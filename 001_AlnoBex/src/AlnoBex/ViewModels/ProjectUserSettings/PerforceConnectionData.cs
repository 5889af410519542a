namespace AlnoBex.ViewModels.ProjectUserSettings
{
    /// <summary>
    /// The user's Perforce connection.
    /// </summary>
    public class PerforceConnectionData
    {
        /// <summary>
        /// Work without Perforce.
        /// </summary>
        public bool IsOffline { get; set; }
    }
}
