using System;
using System.Collections.Generic;
using System.Windows.Controls;
using AlnoBex.Models;
using AlnoBex.Views;
using AsoboMisc;
using AsoboMisc.WpfForms;
using Ookii.Dialogs.Wpf;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using System.Text.RegularExpressions;
using AlnoBex.ViewModels;

namespace AlnoBex.Exports
{
    public class NotFoundEntry
    {
        public string FilePath { get; set; }
        public string UUID { get; set; }
        public string EntryName { get; set; }
        public string PackageName { get; set; }
        public Dictionary<LanguageDescription, string> LanguageTexts = new();
    }

	class ImportXmlFileEntry
	{
		public string FilePath { get; set; }
		public LanguageDescription LanguageDescription { get; set; }
		public string PackageName { get; set; }
	}
	/// <summary>
	/// Collects the XML files under a root laid out as package\language\...\*.xml, tagging each
	/// file with its package and language.
	/// </summary>
	class ImportXmlFileEntryList
	{
		readonly Project project;

		public List<ImportXmlFileEntry> Entries
		{
			get => entries;
		}

		readonly List<ImportXmlFileEntry> entries = new List<ImportXmlFileEntry>();

		public ImportXmlFileEntryList(Project project)
		{
			this.project = project;
		}

		/// <summary>
		/// Entries are never cleared, so a second call appends to the list, including any
		/// duplicates.
		/// </summary>
		public void BuildListFromFolder(string folderPath)
		{
			// Accepts codes like "fr-FR" and rejects "fr-fr", "fra" or "fr_FR".
			Regex languageRegex = new Regex(@"^[a-z]{2}-[A-Z]{2}$");
					   
			// enumerate subfolders of folderPath, directories should represent packages names
			foreach (string packageFolderPath in Directory.EnumerateDirectories(folderPath))
			{
				DirectoryInfo packageDirectoryInfo = new DirectoryInfo(packageFolderPath);
				string packageName = packageDirectoryInfo.Name;

				// enumerate directories, should match language
				foreach (string languageFolderPath in Directory.EnumerateDirectories(packageFolderPath))
				{
					DirectoryInfo languageDirectoryInfo = new DirectoryInfo(languageFolderPath);
					string isoLanguageCode = languageDirectoryInfo.Name;

					// Throwing ends the whole build, and files already added stay in the list.
					if (!languageRegex.IsMatch(isoLanguageCode))
					{
						// throw so that import stops
						throw new Exception(isoLanguageCode + " not an ISO language code");
					}

					if (!project.AddLanguageIfNecessary(isoLanguageCode)) 
					{ 
						// same reason as above
						throw new Exception(isoLanguageCode + " not recognized");
					}

					LanguageDescription languageDescription;
					if (!project.RegisteredLanguages.TryGetValue(isoLanguageCode, out languageDescription))
						continue; // should not happen, but who knows ?

					// this one is xml files list
					string[] fileEntries = Directory.GetFiles(languageFolderPath, "*.xml", SearchOption.AllDirectories);

					foreach (string fileName in fileEntries)
					{
						ImportXmlFileEntry entry = new ImportXmlFileEntry();
						entry.LanguageDescription = languageDescription;
						entry.PackageName = packageName;
						entry.FilePath = fileName;
						entries.Add(entry);
					}
				}
			}
		}
	}
}
