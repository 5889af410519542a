using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using AsoboMisc;
using AsoboMisc.Undo;
using AlnoBex.Models;
using AlnoBex.ViewModels;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlnoBex.Exports
{
    /// <summary>
    /// Imports the entries of a JSON file { "Version": n, "Strings": { name: {...} } } whose entries
    /// are in the layout EntryDescriptor.WriteToJSon writes, into one loc file.
    /// </summary>
    public class JSonImporter
    {
        private Project _Project;

        public JSonImporter(Project project)
        {
            _Project = project;
        }

        /// <summary>
        /// Each entry of the picked file becomes an entry of locFile, built by the "via json"
        /// constructor and created through a CreateEntryAction, all in one undo step. Names the
        /// package already has, and invalid names, are reported and skipped. A file that cannot be
        /// read changes nothing.
        /// </summary>
        public void ImportFromJSonFile(LocFileViewModel locFile)
        {
            const string title = "JSon import";

            string filePath = SelectFile(locFile);
            if (filePath == null)
            {
                return;
            }

            JObject root;
            try
            {
                using (StreamReader streamReader = new StreamReader(filePath))
                {
                    // Dates stay strings, so texts are read exactly as written and the entry
                    // reads its dates itself.
                    using (JsonTextReader jsonReader = new JsonTextReader(streamReader) { DateParseHandling = DateParseHandling.None })
                    {
                        root = JObject.Load(jsonReader);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                MessageBoxEx.Show(title, "Could not read the file", $"{filePath}: {ex.Message}", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            JToken versionToken = root["Version"];
            JObject stringsObject = root["Strings"] as JObject;
            if (versionToken == null || versionToken.Type != JTokenType.Integer || stringsObject == null)
            {
                MessageBoxEx.Show(title, "Not a valid file", $"{filePath} has no integer \"Version\" and \"Strings\" object", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Older layouts are read as the loc files are: without their UUIDs before version 3.
            int versionNumber = (int)versionToken;

            PackageViewModel package = locFile.Package;
            HashSet<string> projectIsoCodes = new HashSet<string>(_Project.ProjectLanguages.Select(language => language.IsoCode));
            List<string> existingNames = new List<string>();
            List<string> invalidNames = new List<string>();
            SortedSet<string> discardedLanguages = new SortedSet<string>();
            List<EntryDescriptor> newEntries = new List<EntryDescriptor>();

            foreach (JProperty stringProperty in stringsObject.Properties())
            {
                string name = stringProperty.Name;
                if (package.ContainsEntryNamed(name))
                {
                    existingNames.Add(name);
                    continue;
                }
                if (!EntryDescriptor.IsNameValid(name))
                {
                    invalidNames.Add(name);
                    continue;
                }
                JObject entryObject = (JObject)stringProperty.Value;

                // Texts in languages the project lacks are left out here and reported once,
                // instead of one message per entry from the constructor.
                if (entryObject["Languages"] is JObject languagesObject)
                {
                    foreach (JProperty languageProperty in languagesObject.Properties().ToList())
                    {
                        if (!projectIsoCodes.Contains(languageProperty.Name))
                        {
                            discardedLanguages.Add(languageProperty.Name);
                            languageProperty.Remove();
                        }
                    }
                }

                newEntries.Add(new EntryDescriptor(locFile, name, versionNumber, entryObject));
            }

            int renewedIdCount = 0;
            if (newEntries.Any())
            {
                using (var mergeContext = new UndoManager.MergeContext())
                {
                    foreach (EntryDescriptor newEntry in newEntries)
                    {
                        // An id the project already holds (a file exported from this project) gets
                        // replaced, since the package keys its entries by id too.
                        if (_Project.GetEntryDescriptorFromId(newEntry.EntryId) != null)
                        {
                            newEntry.UUID = Guid.NewGuid();
                            renewedIdCount++;
                        }
                        _Project.UndoManager.AskFor(new CreateEntryAction(newEntry), mergeContext);
                    }
                }
            }

            string details = $"{newEntries.Count} entries imported into {locFile.Name} from {filePath}.";
            if (existingNames.Any())
            {
                details += $"\n{existingNames.Count} entries already in package {package.Name} were skipped:" + EntryImportHelper.DescribeNames(existingNames);
            }
            if (invalidNames.Any())
            {
                details += $"\n{invalidNames.Count} invalid entry names were skipped:" + EntryImportHelper.DescribeNames(invalidNames);
            }
            if (discardedLanguages.Any())
            {
                details += $"\nTexts in languages that are not project languages were left out: {string.Join(", ", discardedLanguages)}";
            }
            if (renewedIdCount > 0)
            {
                details += $"\n{renewedIdCount} entries got a new UUID, their UUID being already used in the project.";
            }
            MessageBoxEx.Show(title, $"{newEntries.Count} entries imported", details);
        }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        private static string SelectFile(LocFileViewModel locFile)
        {
            var dialog = new OpenFileDialog();
            dialog.Title = "Select the JSON file to import into " + locFile.Name;
            dialog.Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            string locFileFolder = Path.GetDirectoryName(locFile.FilePath);
            if (Directory.Exists(locFileFolder))
            {
                dialog.InitialDirectory = locFileFolder;
            }

            if (dialog.ShowDialog() != true)
            {
                return null;
            }
            return dialog.FileName;
        }
    }
}
