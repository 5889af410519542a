/*
 * Exports one package's entries to per-language JSON files. The constructor keeps the project and
 * the package. Export sorts the package's entries once, then for each project language builds the
 * whole JSON text with Serialize and writes it to the export folder. When every file has been
 * written, it lists their paths in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using AsoboMisc;
using AlnoBex.Models;
using AlnoBex.ViewModels;
using Newtonsoft.Json;

namespace AlnoBex.Exports
{
    /// <summary>
    /// Writes one "&lt;package name&gt;.&lt;iso&gt;.locPak" file per project language:
    /// { "Language": iso, "Strings": { entry name: text } }, entries in natural order of their
    /// names, empty texts left out.
    /// </summary>
    public class LocPakExporter
    {
        private Project _Project;
        private PackageViewModel _Package;

        public LocPakExporter(Project project, PackageViewModel package)
        {
            _Project = project;
            _Package = package;
        }

        /// <summary>
        /// Stops at the first file that cannot be written; the files written before it stay.
        /// </summary>
        public void Export(string exportPath)
        {
            const string title = "LocPak export";

            // Sorted once outside the loop, so every language file lists its entries in the same
            // order.
            List<EntryDescriptor> entries = _Package.EntryDescriptors.Values.OrderBy(entry => entry.Name, new NaturalStringComparer()).ToList();
            List<string> writtenFiles = new List<string>();

            foreach (LanguageDescription language in _Project.ProjectLanguages)
            {
                // For example, package "Base" and iso code "fr" give "Base.fr.locPak" directly in
                // exportPath.
                string filePath = Path.Combine(exportPath, $"{_Package.Name}.{language.IsoCode}.locPak");

                // A failure here is only reported; writing is still attempted, as for loc files.
                FileHelper.PrepareForFileSave(filePath).ReportIfFailed();

                try
                {
                    // Serialize runs before WriteAllText is called, so the file is only opened
                    // once the complete text exists.
                    File.WriteAllText(filePath, Serialize(language, entries));
                    writtenFiles.Add(filePath);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // Returning here also skips the summary message, so a failed export shows only
                    // this error.
                    MessageBoxEx.Show(title, "LocPak export failed", $"{filePath}: {ex.Message}", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            MessageBoxEx.Show(title, $"{writtenFiles.Count} locPak files written for package {_Package.Name}", string.Join("\n", writtenFiles));
        }

        private static string Serialize(LanguageDescription language, List<EntryDescriptor> entries)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                // Indented formatting changes only whitespace; readers of the file see the same
                // keys and values either way.
                using (JsonTextWriter jsonWriter = new JsonTextWriter(stringWriter) { Formatting = Formatting.Indented })
                {
                    jsonWriter.WriteStartObject();

                    jsonWriter.WritePropertyName("Language");
                    jsonWriter.WriteValue(language.IsoCode);

                    jsonWriter.WritePropertyName("Strings");
                    jsonWriter.WriteStartObject();
                    foreach (EntryDescriptor entry in entries)
                    {
                        // TryGetValue lets an entry with no info for this language be skipped
                        // instead of throwing. Such an entry is left out just like one whose text
                        // is empty, so the "Strings" object can hold fewer names than the package
                        // has entries.
                        if (entry.Languages.TryGetValue(language, out EntryLanguageInfo languageInfo) && !string.IsNullOrEmpty(languageInfo.Text))
                        {
                            jsonWriter.WritePropertyName(entry.Name);
                            jsonWriter.WriteValue(languageInfo.Text);
                        }
                    }
                    jsonWriter.WriteEndObject();

                    jsonWriter.WriteEndObject();
                }
                return stringWriter.ToString();
            }
        }
    }
}
