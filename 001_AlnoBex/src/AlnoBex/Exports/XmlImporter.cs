/*
 * Reads translated XML string tables back into the project. The user picks a translations folder
 * laid out as package\language\*.xml and a folder of default-language source files. Each String
 * element is matched to a project entry by the UUID in its comment, or by name when exactly one
 * entry has that name, and its text is collected per entry in EntriesLanguageImports. After
 * parsing, replaced and unmatched entries are shown for confirmation, entries whose source changed
 * since the batch are shown for review, and a word-count report is shown. The changes are then
 * applied as one merged undo step; every failure or cancellation returns false before any entry is
 * changed.
 */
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
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using AsoboMisc.Undo;
using AsoboMisc.WPF;

namespace AlnoBex.Exports
{
    /// <summary>
    /// One record per file UUID that matched no entry, collecting the raw text seen for it in each
    /// language.
    /// </summary>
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
	/// Lists every translation file together with the language and package taken from its folder
	/// path.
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
		/// Expects folderPath\Package\xx-YY\ with XML files at any depth below. All files under one
		/// language folder get that package and language. A folder name that fails the pattern, or
		/// that the project rejects, throws and stops the whole listing; the caller shows the
		/// message and abandons the import.
		/// </summary>
		public void BuildListFromFolder(string folderPath)
		{
			// Accepts names such as "fr-FR"; rejects "fr", "FR-fr" and "fr_FR".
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

    public class XmlImporter
    {
        AsyncProgressView _ProgressView;
        Project Project { get; set; }
        string _LocBatchFolder { get; set; }
        string _SourceBatchFolder { get; set; }

        /// <summary>
        /// Holds per-entry state. SrcText comes from the source files and LanguageTexts from the
        /// translation files; the flags are set during the check pass and the review dialog.
        /// </summary>
        class EntryImport
        {
            public string SrcText { get; set; }
            public bool SourceTextModified { get; set; }
            public bool ForceImport { get; set; }
            /// <summary>
            /// True when every batch translation equals the batch source text.
            /// </summary>
            public bool AllTextsAsSource { get; set; }
            public bool TranslationModified { get; set; }
            /// <summary>
            /// Set only from the review dialog. Otherwise it stays false, and entries on the
            /// source-text path are then marked TranslationNeeded.
            /// </summary>
            public bool TranslationValid { get; set; }
            public Dictionary<LanguageDescription, string> LanguageTexts = new Dictionary<LanguageDescription, string>();
        }

        /// <summary>
        /// Keyed by project entry, so UUIDs that resolve to the same entry share one record. A
        /// later file overwrites an earlier text for the same language.
        /// </summary>
        Dictionary<EntryDescriptor, EntryImport> EntriesLanguageImports = new Dictionary<EntryDescriptor, EntryImport>();
        /// <summary>
        /// Keyed by the UUID string read from the file.
        /// </summary>
        Dictionary<string, NotFoundEntry> EntriesNotFound = new Dictionary<string, NotFoundEntry>();
        /// <summary>
        /// Maps a file UUID to the entry found by name, so the name lookup runs once per UUID and
        /// the report lists each UUID once.
        /// </summary>
        Dictionary<string, EntryDescriptor> EntriesReplaced = new Dictionary<string, EntryDescriptor>();

        public XmlImporter(Project project)
        {
            Project = project;
        }

        /// <summary>
        /// Runs the whole import asynchronously inside a modal progress dialog.
        /// </summary>
        public void ImportFiles()
        {
            _ProgressView = new AsyncProgressView(async t => await ImportXmlFilesAsync(t), "Importing Assets", "Importing Assets from Xml Files");
            _ProgressView.ShowDialog();
        }

        /// <summary>
        /// Gathers the distinct loc files of the entries to import (the dictionary keyed by path
        /// drops duplicates) and asks each one whether it can be edited. It shows a single message
        /// listing every refusing file with its reason, and returns false if there is any. It
        /// relies on EntriesLanguageImports already being filled.
        /// </summary>
        bool CheckFileCanBeEdited()
        {
            // verify all files are writeable before starting
            Dictionary<string, LocFileViewModel> viewsToEdit = new Dictionary<string, LocFileViewModel>();
            foreach (var kvp in EntriesLanguageImports)
                viewsToEdit[kvp.Key.LocFile.FilePath] = kvp.Key.LocFile;
            List<string> viewModelsCannotEdit = new List<string>();
            foreach (var kvp in viewsToEdit)
            {
                if (!kvp.Value.CanBeginEditEx(out string reason))
                    viewModelsCannotEdit.Add(kvp.Key + " (reason: " + reason + ")");
            }

            if (viewModelsCannotEdit.Count > 0)
            {
                string message = "The following files cannot be edited. -> find who is editing the file in p4v";
                message += "\n - The file may be opened by another user on p4 -> talk";
                message += "\n - The file might be outdated -> get latest";
                message += "\n - The file has changed on disk since your started KLM -> reopen KLM";
                message += "\n\n";
                message += string.Join("\n", viewModelsCannotEdit);
                MessageBoxEx.Show("Cannot import translation", message);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Steps in order: both folder dialogs, listing the translation files, parsing the source
        /// files, parsing the translation files, the replaced and missing reports, the change
        /// check, the review and the report, then applying. Dialogs shown after parsing go through
        /// Dispatcher.Invoke.
        /// </summary>
        public async Task<bool> ImportXmlFilesAsync(TaskPerformer taskPerformer)
        {
            // browse to loc batch path
            if (!BrowseBatchFolder())
                return false;

            if (!BrowseBatchSourceFolder())
                return false;

            var importXmlFileEntries = new ImportXmlFileEntryList(Project);
            // build eligible list from root folder
            try
            {
                importXmlFileEntries.BuildListFromFolder(_LocBatchFolder);
            }
            catch (Exception e)
            {
                MessageBoxEx.Show("Import Failed", e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            int totalNbFiles = importXmlFileEntries.Entries.Count;
            // The progress maximum counts the translation files only.
            taskPerformer.ProgressSetMax(totalNbFiles, true);

            // first import source files
            var defaultLanguage = Project.DefaultLanguage;
            // Source files are parsed first, in the default language, so they fill SrcText. The
            // package name is the folder that directly holds each file.
            foreach (string xmlFilePath in Directory.GetFiles(_SourceBatchFolder, "*.xml", SearchOption.AllDirectories))
            {
                var fileInfo = new FileInfo(xmlFilePath);
                string packageName = fileInfo.Directory.Name;
                // A false result means an entry had an invalid comment or the file was not valid XML,
                // and it ends the import.
                if (!await ImportXmlFileForLanguageAsync(taskPerformer, xmlFilePath, packageName, defaultLanguage))
                    return false;
            }

            foreach (var importXmlFileEntry in importXmlFileEntries.Entries)
            {
                var language = importXmlFileEntry.LanguageDescription;
                taskPerformer.SetMessage($"Parsing files {Path.GetFileName(importXmlFileEntry.FilePath)} from package {importXmlFileEntry.PackageName} in language {language.Name}");
                if (!await ImportXmlFileForLanguageAsync(taskPerformer, importXmlFileEntry.FilePath, importXmlFileEntry.PackageName, language))
                    return false;
            }

            if (EntriesReplaced.Any())
            {
                // If the user cancels the replaced-entries report, the import ends without
                // changes.
                bool ok = Application.Current.Dispatcher.Invoke(() => ReportReplacedEntries());
                if (!ok)
                    return false;
            }
            if (EntriesNotFound.Any())
            {
                // Missing entries are grouped by package name for the report.
                var perPackageNameMissingEntries = EntriesNotFound.Values.GroupBy(e => e.PackageName).ToDictionary(g => g.First().PackageName, g => g.ToList());
                bool ok = Application.Current.Dispatcher.Invoke(() => ReportMissingEntries(perPackageNameMissingEntries));
                if (!ok)
                    return false;
            }

            // check if some texts modified by programmers since we have batches
            foreach (KeyValuePair<EntryDescriptor, EntryImport> kvp in EntriesLanguageImports)
            {
                var correspondingEntry = kvp.Key;   // entry in project corresponding to xml import
                var importEntry = kvp.Value;
                var languagesInBatch = importEntry.LanguageTexts;   // languages in batch for corresponding entry
                // default language hasn't changed since we started the batch

                var defaultLanguageTextInBatch = importEntry.SrcText;
                // Compares the batch source with the current project text. For example, batch
                // "Start" against project "Start game" marks the source as modified.
                var defaultLanguageTextInKLM = correspondingEntry.Languages[Project.DefaultLanguage].Text;
                if (!string.Equals(defaultLanguageTextInBatch, defaultLanguageTextInKLM))
                    importEntry.SourceTextModified = true;

                // If the batch has no translations for an entry, All returns true, so that entry
                // also counts as all-as-source.
                if (languagesInBatch.All(languageText => languageText.Value.Equals(defaultLanguageTextInBatch)))
                {
                    importEntry.AllTextsAsSource = true;
                }

                // check that all languages in batch are the same as the entry corresponding in project
                bool anyModified = languagesInBatch.Keys.Any(language => !string.Equals(languagesInBatch[language], correspondingEntry.Languages[language]?.Text));
                if (anyModified)
                    importEntry.TranslationModified = true;
            }

            int nbEntriesAllTextsAsSource = EntriesLanguageImports.Where(kvp => kvp.Value.AllTextsAsSource).Count();
            int nbEntriesNoTranslationModified = EntriesLanguageImports.Where(kvp => !kvp.Value.TranslationModified).Count();

            AlnoBex.Views.CheckModifiedTextsWindow modifiedDefaultLanguageWindow = null;
            // One review item per entry whose source changed, pairing the batch source with the
            // current project text.
            List<ModifiedTextViewModel> modifiedTextViewModels = EntriesLanguageImports.Where(kvp => kvp.Value.SourceTextModified).Select(kvp =>
                new ModifiedTextViewModel(kvp.Key, kvp.Value.SrcText, kvp.Key.Languages[Project.DefaultLanguage].Text)).ToList();

            if (modifiedTextViewModels.Count != 0)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    modifiedDefaultLanguageWindow = new CheckModifiedTextsWindow(modifiedTextViewModels);
                });

                // Returning false cancels the import. Otherwise each item's TranslationValid, as
                // set by the user, is copied back to its import record.
                var dr = Application.Current.Dispatcher.Invoke(() => modifiedDefaultLanguageWindow.ShowDialog());
                if (dr == false)
                    return false;

                // import
                foreach (var modifiedTextViewModel in modifiedTextViewModels)
                {
                    EntriesLanguageImports.TryGetValue(modifiedTextViewModel.EntryDescriptor, out var entryImport);
                    entryImport.TranslationValid = modifiedTextViewModel.TranslationValid;
                }
            }

            // create report:
            int nbEntriesModifiedSinceBatch = modifiedTextViewModels.Count;
            int nbWordsModifiedSinceBatch = 0;
            int nbEntriesModifiedButValidSinceBatch = 0;
            int nbWordsModifiedButValidSinceBatch = 0;

            // Words are counted in the current project default text using Split() on whitespace:
            // "Start new game" counts 3, and a double space adds an empty piece.
            foreach (var entry in modifiedTextViewModels)
            {
                if (entry == null) continue;

                if (entry.TranslationValid)
                    nbEntriesModifiedButValidSinceBatch++;

                if (entry.EntryDescriptor?.Languages != null &&
                    entry.EntryDescriptor.Languages.TryGetValue(Project.DefaultLanguage, out var language) &&
                    language.Text != null)
                {
                    int wordCount = language.Text.Split().Length;

                    nbWordsModifiedSinceBatch += wordCount;
                    if (entry.TranslationValid)
                        nbWordsModifiedButValidSinceBatch += wordCount;
                }
            }

            int nbImportedEntries = 0;
            int nbImportedSrcWords = 0;
            Dictionary<LanguageDescription, int> nbImportedTranslatedWords = new Dictionary<LanguageDescription, int>();

            // Only entries with a real translation change that is not a copy of the source count
            // toward the imported totals.
            foreach (var kvp in EntriesLanguageImports.Where(kvp => !kvp.Value.AllTextsAsSource && kvp.Value.TranslationModified))
            {
                var importEntry = kvp.Value;
                nbImportedEntries++;
                nbImportedSrcWords += importEntry.SrcText?.Split().Length ?? 0;

                foreach (var language in importEntry.LanguageTexts.Keys)
                {
                    // On a language's first appearance, TryGetValue leaves the count at 0.
                    nbImportedTranslatedWords.TryGetValue(language, out int nbWordsForLanguage);
                    nbWordsForLanguage += importEntry.LanguageTexts[language].Split().Length;
                    nbImportedTranslatedWords[language] = nbWordsForLanguage;
                }
            }

            string report = "Translation report:";
            if(modifiedTextViewModels.Count != 0)
            {
                report += $"\n nbEntriesModifiedSinceBatch = {nbEntriesModifiedSinceBatch} ({nbEntriesModifiedButValidSinceBatch} valid, {nbEntriesModifiedSinceBatch - nbEntriesModifiedButValidSinceBatch} invalid )";
                report += $"\n nbWordsModifiedSinceBatch = {nbWordsModifiedSinceBatch}  ({nbWordsModifiedButValidSinceBatch} valid, {nbWordsModifiedSinceBatch - nbWordsModifiedButValidSinceBatch} invalid )";
            }

            report += $"\n nbImportedEntries = {nbImportedEntries}";
            report += $"\n nbEntriesAllTextsAsSource = {nbEntriesAllTextsAsSource}";
            report += $"\n nbEntriesNoTranslationModified = {nbEntriesNoTranslationModified}";
            report += $"\n nbImportedSrcWords = {nbImportedSrcWords}";
            report += "\n nbImportedTranslatedWords:";
            foreach (var kvp in nbImportedTranslatedWords)
            {
                report += $"\n\t {kvp.Key.Name}: {kvp.Value}";
            }

            // The report is for information only; the import continues after it is closed.
            MessageBoxEx.Show("Translation report", report);


            // report ok, let's import entries
            taskPerformer.SetMessage("Importing entries");
            // All entry changes below form one merged undo step.
            using (new UndoManager.MergeContext())
            {
                foreach (KeyValuePair<EntryDescriptor, EntryImport> kvp in EntriesLanguageImports)
                {
                    var entryDescriptor = kvp.Key;   // entry in project corresponding to xml import
                    var importEntry = kvp.Value;
                    var languagesInBatch = importEntry.LanguageTexts;   // languages in batch for corresponding entry

                    // The clone is edited and compared with the original at the end, so only
                    // entries that really differ become ChangeEntryAction steps.
                    var newEntry = entryDescriptor.Clone();
                    bool entryModified = false;

                    // When the source changed, or every translation equals the source, texts are
                    // written only if the entry was marked valid in the review. Otherwise the
                    // languages are flagged TranslationNeeded and keep their old text.
                    if (importEntry.AllTextsAsSource || importEntry.SourceTextModified)
                    {
                        foreach (var languageKvp in kvp.Value.LanguageTexts)
                        {
                            // Languages that the entry does not already have are skipped, not
                            // added.
                            if (newEntry.Languages.TryGetValue(languageKvp.Key, out var newLanguageInfo))
                            {
                                if(importEntry.TranslationValid)
                                {
                                    newLanguageInfo.Text = languageKvp.Value;
                                    newLanguageInfo.LastModifiedDate = DateTime.Now;
                                    newLanguageInfo.LocalizationStatus = ELanguageLocalizationStatus.TranslationOk;
                                }
                                else
                                    newLanguageInfo.LocalizationStatus = ELanguageLocalizationStatus.TranslationNeeded;
                            }
                        }
                    }
                    else if (importEntry.TranslationModified)
                    {
                        // Otherwise, changed translations are written and marked OK. Entries with
                        // no change fall through and equal the original.
                        foreach (var languageKvp in kvp.Value.LanguageTexts)
                        {
                            if (newEntry.Languages.TryGetValue(languageKvp.Key, out var newLanguageInfo))
                            {
                                newLanguageInfo.Text = languageKvp.Value;
                                newLanguageInfo.LastModifiedDate = DateTime.Now;
                                newLanguageInfo.LocalizationStatus = ELanguageLocalizationStatus.TranslationOk;
                            }
                        }
                    }

                    entryModified = !newEntry.Equals(entryDescriptor);
                    if (entryModified)
                    {
                        // The undo action is queued on the UI thread.
                        Application.Current.Dispatcher.Invoke(() => Project.UndoManager.AskFor(new ChangeEntryAction(entryDescriptor, newEntry), false));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when the file is missing or has been parsed. Returns false after a message
        /// when an element's comment does not match or the file is not well-formed XML. Each String
        /// element is matched by the UUID in its first comment, then by the cached replacement,
        /// then by a name search across packages.
        /// </summary>
        public async Task<bool> ImportXmlFileForLanguageAsync(TaskPerformer taskPerformer, string filePath, string packageName, LanguageDescription language)
        {
            // Captures hex digits and hyphens right after "[CDATA[", then any brace groups, then
            // "]]", the form the exporter writes.
            Regex cDataUUIDRegex = new Regex(@"\[CDATA\[(?<UUID>([0-9a-fA-F]|\-)+)({(.+)})*\]\]");

            if (File.Exists(filePath))
            {
                taskPerformer.SetStatus("Parsing " + filePath);
                taskPerformer.ProgressStep();
                // A file that is not well-formed XML aborts the import, like an invalid comment.
                try
                {
                    var xmlDocument = XElement.Load(filePath);
                    // DescendantsAndSelf also finds StringTable when it is the root element
                    // itself.
                    var stringElements = xmlDocument.DescendantsAndSelf("StringTable")
                                                        ?.Elements("String");
                    foreach (var stringElement in stringElements)
                    {
                        string locId = stringElement.Attribute("_locID")?.Value; // locId
                                                                                 // entry has a width and height attribute as well
                        XComment xComment = stringElement.Nodes().OfType<XComment>().FirstOrDefault();
                        // An element with no comment is matched against an empty string, fails,
                        // and aborts the import.
                        Match xmlMatch = cDataUUIDRegex.Match(xComment?.Value ?? string.Empty);
                        if (xmlMatch.Success)
                        {
                            Group UUIDGroup = xmlMatch.Groups["UUID"];
                            if (UUIDGroup.Success)
                            {
                                string entryUUID = UUIDGroup.Value;
                                var correspondingEntry = Project.GetEntryDescriptorFromId(entryUUID);
                                if (correspondingEntry == null)
                                {
                                    // entry not found. find the one with same entry name, if found then replace
                                    if (!EntriesReplaced.TryGetValue(entryUUID, out correspondingEntry))
                                    {
                                        // Searches every package by _locID. Only a single hit is
                                        // accepted; zero or several hits record the UUID as not
                                        // found.
                                        var entriesWithSameName = Project.Packages.Select(p => p.GetEntryNamed(locId)).Where(entry => entry != null).ToList();
                                        if (entriesWithSameName.Count() == 1)
                                        {
                                            correspondingEntry = EntriesReplaced[entryUUID] = entriesWithSameName.First();
                                        }
                                        else
                                        {
                                            if (correspondingEntry == null)
                                            {
                                                // log entry not found
                                                if (!EntriesNotFound.TryGetValue(entryUUID, out var notFoundEntry))
                                                {
                                                    notFoundEntry = new NotFoundEntry()
                                                    {
                                                        EntryName = locId,
                                                        FilePath = filePath,
                                                        UUID = entryUUID,
                                                        PackageName = packageName
                                                    };
                                                    EntriesNotFound.Add(entryUUID, notFoundEntry);
                                                }
                                                // log language and translation
                                                notFoundEntry.LanguageTexts[language] = stringElement.Value;
                                            }
                                        }
                                    }
                                }
                                if (correspondingEntry != null)
                                {
                                    // Literal backslash sequences become real line breaks before
                                    // HTML decoding: "A\nB" becomes two lines, and "&amp;" becomes
                                    // "&".
                                    string cleantext = stringElement.Value.Replace(@"\r", "\r").Replace(@"\n", "\n");
                                    AddTextForLanguage(language, System.Web.HttpUtility.HtmlDecode(cleantext), correspondingEntry);
                                }
                            }
                        }
                        else
                        {
                            // invalid xml
                            string message = $"In file {filePath}, found an entry, locId: {locId} with an invalid comment." +
                                "Aborting import";
                            MessageBoxEx.Show("Aborting import", message, MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                    }
                }
                catch (XmlException e)
                {
                    MessageBoxEx.Show("Aborting import", $"File {filePath} is not valid XML ({e.Message}). Aborting import", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates the import record on first use. Default-language text goes to SrcText and other
        /// languages into LanguageTexts, so a later file for the same language overwrites the
        /// earlier text.
        /// </summary>
        private void AddTextForLanguage(LanguageDescription language, string translationText, EntryDescriptor correspondingEntry)
        {
            if (!EntriesLanguageImports.TryGetValue(correspondingEntry, out var importEntry))
            {
                importEntry = new EntryImport();
                EntriesLanguageImports.Add(correspondingEntry, importEntry);
            }

            if (language == Project.DefaultLanguage)
            {
                importEntry.SrcText = translationText;
            }
            else
            {
                importEntry.LanguageTexts[language] = translationText;
            }
        }

        /// <summary>
        /// Each entry line sits under a heading that gives the package and its number of distinct
        /// UUIDs. Returns false when the user chooses Cancel.
        /// </summary>
        private bool ReportMissingEntries(Dictionary<string, List<NotFoundEntry>> perPackageNameEntries)
        {
            int nbMissingEntriesTotal = perPackageNameEntries.Sum(kvp => kvp.Value.Count);
            string message = $"{nbMissingEntriesTotal} entries were not found in the project";

            ReportForm reportForm = new ReportForm("Entries not found in the project",
                                                    "Entries not found (Ctrl+V to copy all text)", message);
            foreach (var kvp in perPackageNameEntries)
            {
                var packageName = kvp.Key;
                int nbDifferentUUIDs = kvp.Value.GroupBy(v => v.UUID).Count();
                string text = $"Package '{packageName}' contains ";
                text += $" {nbDifferentUUIDs} entries with invalid uuid";

                foreach (var entry in kvp.Value)
                {
                    string infoText = $" {entry.EntryName} {entry.UUID}";
                    reportForm.AddMessage(infoText, text);
                }
            }

            reportForm.AddValidationCommand(new FormSimpleCommand()
            {
                Text = "Ok",
                IsDefault = true
            });
            reportForm.AddValidationCommand(new FormSimpleCommand()
            {
                Text = "Cancel",
                IsCancel = true
            });

            bool proceed = !reportForm.ShowDialog().Canceled;
            return proceed;
        }

        /// <summary>
        /// Lists each file UUID next to the project entry found by name. Choosing "Replace all"
        /// returns true, and Cancel returns false.
        /// </summary>
        private bool ReportReplacedEntries()
        {
            string message = "The following entries were not found using their UUID, but an entry with the same entry name was found in the project:";

            ReportForm reportForm = new ReportForm("Entries replaced in the project",
                                                    "Replaced entries (Ctrl+V to copy all text)", message);

            foreach (var kvp in EntriesReplaced)
            {
                string infoText = $"Entry {kvp.Value.Name} of package '{kvp.Value.Package.Name}'";
                string messageText = $"Id (HB): {kvp.Key}";
                messageText += $"\nId (project): {kvp.Value.EntryId}";

                reportForm.AddMessage(messageText, infoText);
            }

            reportForm.AddValidationCommand(new FormSimpleCommand()
            {
                Text = "Replace all",
                IsDefault = true
            });
            reportForm.AddValidationCommand(new FormSimpleCommand()
            {
                Text = "Cancel",
                IsCancel = true
            });

            bool proceed = !reportForm.ShowDialog().Canceled;

            return proceed;
        }

        /// <summary>
        /// The dialog opens at the previously chosen folder. Returns false on cancel and leaves the
        /// field unchanged.
        /// </summary>
        bool BrowseBatchFolder()
        {
            var dialog = new VistaFolderBrowserDialog()
            {
                Description = "Select the localization batches Folder (HB)",
                UseDescriptionForTitle = true,
                SelectedPath = _LocBatchFolder
            };
            if (dialog.ShowDialog() == true)
            {
                _LocBatchFolder = dialog.SelectedPath;
                return true;
            }
            return false;

        }

        bool BrowseBatchSourceFolder()
        {
            var dialog = new VistaFolderBrowserDialog()
            {
                Description = "Select the localization source batches Folder (HO)",
                UseDescriptionForTitle = true,
                SelectedPath = _SourceBatchFolder
            };
            if (dialog.ShowDialog() == true)
            {
                _SourceBatchFolder = dialog.SelectedPath;
                return true;
            }
            return false;
        }
    }
}
