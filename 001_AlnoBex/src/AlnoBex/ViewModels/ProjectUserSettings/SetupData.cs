using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using AlnoBex.Models;

namespace AlnoBex.ViewModels.ProjectUserSettings
{
    /// <summary>
    /// The application's setup, AlnoBex.Setup.xml beside the executable, read with XmlSerializer:
    /// the languages the application knows (en-US among them, which Project requires) and whether
    /// every change is saved at once (ForceSync).
    /// </summary>
    public class SetupData
    {
        public const string FileName = "AlnoBex.Setup.xml";

        public List<LanguageDescription> Languages { get; set; } = new List<LanguageDescription>();

        public bool ForceSync { get; set; }

        /// <summary>
        /// AlnoBex.Setup.xml in the application folder.
        /// </summary>
        public static string DefaultFilePath => Path.Combine(AppContext.BaseDirectory, FileName);

        /// <summary>
        /// Reads AlnoBex.Setup.xml from the application folder. Throws InvalidOperationException,
        /// naming the file, when it is missing or cannot be read.
        /// </summary>
        public static SetupData Load()
        {
            return LoadFromFile(DefaultFilePath);
        }

        /// <summary>
        /// Throws InvalidOperationException, naming the file, when it is missing or cannot be read.
        /// </summary>
        public static SetupData LoadFromFile(string filePath)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SetupData));
                SetupData setupData;
                using (StreamReader sr = new StreamReader(filePath, Encoding.UTF8))
                {
                    setupData = xmlSerializer.Deserialize(sr) as SetupData;
                }
                if (setupData == null)
                {
                    throw new InvalidDataException("the file holds no setup");
                }
                return setupData;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"The application setup {filePath} cannot be read: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// The registered languages keyed by ISO code (a code listed twice keeps its first
        /// description). Each call returns a new dictionary over the same descriptions.
        /// </summary>
        public Dictionary<string, LanguageDescription> GetRegisteredLanguages()
        {
            Dictionary<string, LanguageDescription> registeredLanguages = new Dictionary<string, LanguageDescription>();
            foreach (LanguageDescription language in Languages)
            {
                if (language != null && !string.IsNullOrEmpty(language.IsoCode))
                {
                    registeredLanguages.TryAdd(language.IsoCode, language);
                }
            }
            return registeredLanguages;
        }
    }
}
