using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace AlnoBex.ViewModels.ProjectUserSettings
{
    /// <summary>
    /// The user's own settings for a project, kept beside the project file (.locProj.user) and
    /// written with XmlSerializer (Project.SerializeUserSettings).
    /// </summary>
    public class UserSettings
    {
        public UserConnectionData UserConnectionData { get; set; } = new UserConnectionData();

        /// <summary>
        /// Reads the file into userSettings. Returns false, leaving userSettings as it was, when
        /// the file is missing or cannot be read.
        /// </summary>
        public static bool LoadFromFile(string filePath, ref UserSettings userSettings)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return false;
            }

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(UserSettings));
                UserSettings loadedSettings;
                using (StreamReader sr = new StreamReader(filePath, Encoding.UTF8))
                {
                    loadedSettings = xmlSerializer.Deserialize(sr) as UserSettings;
                }
                if (loadedSettings == null)
                {
                    return false;
                }
                if (loadedSettings.UserConnectionData == null)
                {
                    loadedSettings.UserConnectionData = new UserConnectionData();
                }
                if (loadedSettings.UserConnectionData.PerforceData == null)
                {
                    loadedSettings.UserConnectionData.PerforceData = new PerforceConnectionData();
                }
                userSettings = loadedSettings;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
