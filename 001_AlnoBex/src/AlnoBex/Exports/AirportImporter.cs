using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using AsoboMisc;
using AsoboMisc.Undo;
using AlnoBex.Models;
using AlnoBex.ViewModels;
using Ookii.Dialogs.Wpf;

namespace AlnoBex.Exports
{
    /// <summary>
    /// Turns the airports of a folder's .xml files into entries: every Airport element with ident
    /// and name attributes gives the entry "Airport.&lt;ident&gt;" with the name as its
    /// default-language text.
    /// </summary>
    public class AirportImporter
    {
        const string EntryNamePrefix = "Airport.";

        public AirportImporter()
        {
        }

        /// <summary>
        /// Runs under a progress dialog. Every file is read before anything changes, so a read
        /// error returns a failed result with the project untouched. A missing entry is created in
        /// locFile; an entry the package already has only gets the name when its default-language
        /// text is empty. Cancelling the folder choice returns an empty result.
        /// </summary>
        public IResult Import(TaskPerformer taskPerformer, LocFileViewModel locFile)
        {
            const string title = "Airport import";

            string folderPath = SelectFolder(locFile.Project.ProjectFolder);
            if (folderPath == null)
            {
                return Result.Empty;
            }

            string[] filePaths = Directory.GetFiles(folderPath, "*.xml", SearchOption.AllDirectories);

            // entry name -> airport name; the first airport read for an ident is kept
            Dictionary<string, string> airportNames = new Dictionary<string, string>();
            taskPerformer.ProgressSetMax(filePaths.Length, true);
            foreach (string filePath in filePaths)
            {
                taskPerformer.SetMessage("Reading " + Path.GetFileName(filePath));
                try
                {
                    XDocument document = XDocument.Load(filePath);
                    foreach (XElement airportElement in document.Descendants("Airport"))
                    {
                        string ident = airportElement.Attribute("ident")?.Value.Trim();
                        string name = airportElement.Attribute("name")?.Value;
                        if (string.IsNullOrEmpty(ident) || string.IsNullOrEmpty(name))
                        {
                            continue;
                        }
                        string entryName = EntryNamePrefix + ident;
                        if (!airportNames.ContainsKey(entryName))
                        {
                            airportNames.Add(entryName, name);
                        }
                    }
                }
                catch (Exception ex) when (ex is XmlException || ex is IOException || ex is UnauthorizedAccessException)
                {
                    return Result.Failed($"Could not read {filePath}: {ex.Message}");
                }
                taskPerformer.ProgressStep();
            }

            if (!airportNames.Any())
            {
                MessageBoxEx.Show(title, "No airport found", $"No Airport element with ident and name attributes in the .xml files of {folderPath}");
                return Result.Empty;
            }

            taskPerformer.SetMessage("Creating airport entries");
            taskPerformer.ProgressSetMax(airportNames.Count, true);
            int createdCount = 0;
            int filledCount = 0;
            using (var mergeContext = new UndoManager.MergeContext())
            {
                foreach (KeyValuePair<string, string> airportName in airportNames)
                {
                    // The entry of that name is filled when the loc file's package has it, created
                    // in locFile otherwise.
                    EntryDescriptor existingEntry = locFile.Package.GetEntryNamed(airportName.Key);
                    if (existingEntry == null)
                    {
                        EntryImportHelper.CreateEntry(locFile, airportName.Key, airportName.Value, mergeContext);
                        createdCount++;
                    }
                    else if (EntryImportHelper.FillEmptyDefaultText(existingEntry, airportName.Value, mergeContext))
                    {
                        filledCount++;
                    }
                    taskPerformer.ProgressStep();
                }
            }

            string details = $"{airportNames.Count} airports found in {filePaths.Length} files of {folderPath}.";
            details += $"\n{createdCount} entries created in {locFile.Name}.";
            details += $"\n{filledCount} existing entries given their airport name as default-language text.";
            details += $"\n{airportNames.Count - createdCount - filledCount} existing entries already had a default-language text and were left as they are.";
            MessageBoxEx.Show(title, $"{createdCount} entries created, {filledCount} filled", details);

            return Result.Empty;
        }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        private static string SelectFolder(string initialFolder)
        {
            var dialog = new VistaFolderBrowserDialog()
            {
                Description = "Select the folder of the airport files",
                UseDescriptionForTitle = true,
                SelectedPath = initialFolder
            };
            if (dialog.ShowDialog() == true)
            {
                return dialog.SelectedPath;
            }
            return null;
        }
    }
}
