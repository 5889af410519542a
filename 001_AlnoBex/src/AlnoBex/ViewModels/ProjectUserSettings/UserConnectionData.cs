namespace AlnoBex.ViewModels.ProjectUserSettings
{
    /// <summary>
    /// The user's connections; the Perforce one exists from construction.
    /// </summary>
    public class UserConnectionData
    {
        public PerforceConnectionData PerforceData { get; set; } = new PerforceConnectionData();
    }
}
