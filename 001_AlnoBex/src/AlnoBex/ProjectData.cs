using System;
using System.Collections.Generic;
using AlnoBex.Models;

namespace AlnoBex
{
    /// <summary>
    /// The project file (.locProj), read with XmlSerializer: the project's languages, its tags and
    /// the folders of external loc files, relative to the project folder.
    /// </summary>
    public class ProjectData
    {
        /// <summary>
        /// The language texts are written in first; en-US when the file gives none.
        /// </summary>
        public LanguageDescription SourceLanguage { get; set; }

        public List<LanguageDescription> AvailableLanguages { get; set; } = new List<LanguageDescription>();

        public List<TagDescription> TagDescriptions { get; set; } = new List<TagDescription>();

        public List<string> ExternalLocalizationFolders { get; set; } = new List<string>();

        /// <summary>
        /// Last write time of the package list (the project's .xml) when the project was saved.
        /// </summary>
        public DateTime ProjectPackageRefDate { get; set; }
    }
}
