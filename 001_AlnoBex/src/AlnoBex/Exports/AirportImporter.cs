using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using AsoboMisc;
using AsoboMisc.Undo;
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

            string[] filePaths;
            try
            {
                filePaths = Directory.GetFiles(folderPath, "*.xml", SearchOption.AllDirectories);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return Result.Failed($"Could not list the files of {folderPath}: {ex.Message}");
            }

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
            EntryImportHelper.Counts counts = new EntryImportHelper.Counts();
            List<string> invalidNames = new List<string>();
            using (var mergeContext = new UndoManager.MergeContext())
            {
                foreach (KeyValuePair<string, string> airportName in airportNames.OrderBy(kvp => kvp.Key, new NaturalStringComparer()))
                {
                    EntryImportHelper.EOutcome outcome = EntryImportHelper.CreateOrFillEntry(locFile, airportName.Key, airportName.Value, mergeContext);
                    counts.Add(outcome);
                    if (outcome == EntryImportHelper.EOutcome.InvalidName)
                    {
                        invalidNames.Add(airportName.Key);
                    }
                    taskPerformer.ProgressStep();
                }
            }

            string details = $"{airportNames.Count} airports found in {filePaths.Length} files of {folderPath}.";
            details += $"\n{counts.Created} entries created in {locFile.Name}.";
            details += $"\n{counts.Filled} existing entries given their airport name as default-language text.";
            details += $"\n{counts.Unchanged} existing entries already had a default-language text and were left as they are.";
            if (invalidNames.Any())
            {
                details += $"\n{invalidNames.Count} airports give invalid entry names and were skipped:" + EntryImportHelper.DescribeNames(invalidNames);
            }
            MessageBoxEx.Show(title, $"{counts.Created} entries created, {counts.Filled} filled", details);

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
