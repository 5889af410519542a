using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using AsoboMisc;
using AsoboMisc.Undo;
using AsoboMisc.WPF;
using AlnoBex.Models;
using AlnoBex.ViewModels;

namespace AlnoBex.Exports
{
    /// <summary>
    /// Finds the localizable strings of the packages' assets: the XML elements carrying a _locID
    /// attribute (the entry name, as the XML export writes it) in the .xml files of each package's
    /// asset folders, excluded group types aside. With a source scan, the _locID="..." occurrences
    /// of the other text files of those folders give IDs without text.
    /// </summary>
    public class AssetImporter
    {
        /// <summary>
        /// The attribute the XML export writes and the XML import reads: its value is the entry name.
        /// </summary>
        const string LocIdAttributeName = "_locID";

        /// <summary>
        /// _locID="some.entry.name" in any text, with optional spaces around the '='.
        /// </summary>
        static readonly Regex SourceLocIdRegex = new Regex("_locID\\s*=\\s*\"(?<id>[^\"\\r\\n]+)\"");

        private Project _Project;

        public AssetImporter(Project project)
        {
            _Project = project;
        }

        /// <summary>
        /// Creates, in a loc file the user picks, an entry for each _locID of the package's asset
        /// .xml files that the package lacks.
        /// </summary>
        public void ImportForPackage(PackageViewModel package)
        {
            ImportPackages(new PackageViewModel[] { package }, false);
        }

        /// <summary>
        /// Same as ImportForPackage for every package, a loc file being asked for each package that
        /// has new IDs; with includeSourceCodeScan the other text files are scanned too.
        /// </summary>
        public void ImportForAllPackages(bool includeSourceCodeScan)
        {
            ImportPackages(_Project.Packages.ToList(), includeSourceCodeScan);
        }

        /// <summary>
        /// Writes the texts found in each package's assets into the package's entries of the same
        /// name whose default-language text is empty.
        /// </summary>
        public void ConvertALMStrings(bool includeSourceCodeScan)
        {
            const string title = "Convert ALM strings";
            UiServices.SetBusyState();

            int foundIdCount = 0;
            int foundTextCount = 0;
            int filledCount = 0;
            using (var mergeContext = new UndoManager.MergeContext())
            {
                foreach (PackageViewModel package in _Project.Packages.ToList())
                {
                    Dictionary<string, string> foundStrings = FindPackageStrings(package, includeSourceCodeScan);
                    foundIdCount += foundStrings.Count;
                    foreach (KeyValuePair<string, string> foundString in foundStrings.Where(kvp => !string.IsNullOrEmpty(kvp.Value)))
                    {
                        foundTextCount++;
                        EntryDescriptor entry = package.GetEntryNamed(foundString.Key);
                        if (entry != null && EntryImportHelper.FillEmptyDefaultText(entry, foundString.Value, mergeContext))
                        {
                            filledCount++;
                        }
                    }
                }
            }

            string details = $"{foundIdCount} localization IDs found in the assets, {foundTextCount} of them with a text.";
            if (filledCount == 0)
            {
                MessageBoxEx.Show(title, "No entry to convert: no entry with an empty default-language text has a text in the assets", details);
                return;
            }

            details += $"\n{filledCount} entries filled with their text from the assets.";
            MessageBoxEx.Show(title, $"{filledCount} entries converted", details);
        }

        /// <summary>
        /// Finds the missing IDs of every package first, then asks one loc file for each package
        /// that has some, then creates all the entries in one undo step.
        /// </summary>
        private void ImportPackages(IList<PackageViewModel> packages, bool includeSourceCodeScan)
        {
            const string title = "Parse assets";
            UiServices.SetBusyState();

            List<string> invalidIds = new List<string>();
            int foundIdCount = 0;
            int existingIdCount = 0;
            List<(PackageViewModel Package, List<KeyValuePair<string, string>> MissingStrings)> packagesWithNewIds = new List<(PackageViewModel Package, List<KeyValuePair<string, string>> MissingStrings)>();

            foreach (PackageViewModel package in packages)
            {
                Dictionary<string, string> foundStrings = FindPackageStrings(package, includeSourceCodeScan);
                foundIdCount += foundStrings.Count;

                List<KeyValuePair<string, string>> missingStrings = new List<KeyValuePair<string, string>>();
                foreach (KeyValuePair<string, string> foundString in foundStrings)
                {
                    if (package.ContainsEntryNamed(foundString.Key))
                    {
                        existingIdCount++;
                    }
                    else if (!EntryDescriptor.IsNameValid(foundString.Key))
                    {
                        invalidIds.Add(foundString.Key);
                    }
                    else
                    {
                        missingStrings.Add(foundString);
                    }
                }
                if (missingStrings.Any())
                {
                    packagesWithNewIds.Add((package, missingStrings));
                }
            }

            string packagesText = packages.Count == 1 ? $"package {packages[0].Name}" : $"{packages.Count} packages";
            string details = $"{foundIdCount} localization IDs found in the assets of {packagesText}, {existingIdCount} of them already in their package.";
            if (invalidIds.Any())
            {
                details += $"\n{invalidIds.Count} IDs are not valid entry names and were skipped:" + EntryImportHelper.DescribeNames(invalidIds);
            }

            if (!packagesWithNewIds.Any())
            {
                MessageBoxEx.Show(title, "No new localization ID found", details);
                return;
            }

            // The loc files are all asked before anything changes, so the run stays one undo step.
            List<(LocFileViewModel LocFile, List<KeyValuePair<string, string>> MissingStrings)> targets = new List<(LocFileViewModel LocFile, List<KeyValuePair<string, string>> MissingStrings)>();
            List<string> skippedPackages = new List<string>();
            foreach ((PackageViewModel package, List<KeyValuePair<string, string>> missingStrings) in packagesWithNewIds)
            {
                LocFileViewModel locFile = package.SelectALocalizationFile();
                if (locFile == null)
                {
                    skippedPackages.Add($"{package.Name} ({missingStrings.Count} new IDs)");
                }
                else
                {
                    targets.Add((locFile, missingStrings));
                }
            }
            if (skippedPackages.Any())
            {
                details += "\nNo localization file selected, nothing imported for:" + EntryImportHelper.DescribeNames(skippedPackages);
            }

            if (!targets.Any())
            {
                MessageBoxEx.Show(title, "Nothing imported", details);
                return;
            }

            int createdCount = 0;
            using (var mergeContext = new UndoManager.MergeContext())
            {
                foreach ((LocFileViewModel locFile, List<KeyValuePair<string, string>> missingStrings) in targets)
                {
                    foreach (KeyValuePair<string, string> missingString in missingStrings)
                    {
                        EntryImportHelper.CreateEntry(locFile, missingString.Key, missingString.Value, mergeContext);
                        createdCount++;
                    }
                }
            }

            details += $"\n{createdCount} entries created.";
            MessageBoxEx.Show(title, $"{createdCount} entries created", details);
        }

        /// <summary>
        /// The strings of one package's asset folders: each _locID with the text of its first
        /// element that has one ("" when none has).
        /// </summary>
        private Dictionary<string, string> FindPackageStrings(PackageViewModel package, bool includeSourceCodeScan)
        {
            Dictionary<string, string> foundStrings = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> assetGroup in package.AssetGroups)
            {
                if (Project.ExcludedAssetGroupTypes.Contains(assetGroup.Value))
                {
                    continue;
                }

                string folderPath = Path.Combine(_Project.ProjectFolder, assetGroup.Key);
                string searchPattern = includeSourceCodeScan ? "*" : "*.xml";
                foreach (string filePath in Directory.EnumerateFiles(folderPath, searchPattern, SearchOption.AllDirectories))
                {
                    // The extension is checked again: on Windows "*.xml" also matches longer
                    // extensions such as ".xmlx".
                    if (string.Equals(Path.GetExtension(filePath), ".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        ReadXmlFile(filePath, foundStrings);
                    }
                    else if (includeSourceCodeScan)
                    {
                        ReadSourceFile(filePath, foundStrings);
                    }
                }
            }

            return foundStrings;
        }

        /// <summary>
        /// Every element with a non-empty _locID gives that ID, with the element's own text (its
        /// text and CDATA children, trimmed) as its text. A file that does not parse is skipped.
        /// </summary>
        private static void ReadXmlFile(string filePath, Dictionary<string, string> foundStrings)
        {
            try
            {
                XDocument document = XDocument.Load(filePath);
                foreach (XElement element in document.Descendants())
                {
                    string locId = element.Attribute(LocIdAttributeName)?.Value.Trim();
                    if (string.IsNullOrEmpty(locId))
                    {
                        continue;
                    }
                    string text = string.Concat(element.Nodes().OfType<XText>().Select(textNode => textNode.Value)).Trim();
                    AddFoundString(foundStrings, locId, text);
                }
            }
            catch (XmlException)
            {
            }
        }

        /// <summary>
        /// Each _locID="..." of a text file gives an ID without text.
        /// </summary>
        private static void ReadSourceFile(string filePath, Dictionary<string, string> foundStrings)
        {
            string content = File.ReadAllText(filePath);
            foreach (Match match in SourceLocIdRegex.Matches(content))
            {
                string locId = match.Groups["id"].Value.Trim();
                if (!string.IsNullOrEmpty(locId))
                {
                    AddFoundString(foundStrings, locId, string.Empty);
                }
            }
        }

        /// <summary>
        /// The first text found for an ID is kept; an ID seen so far without text takes the next
        /// text found.
        /// </summary>
        private static void AddFoundString(Dictionary<string, string> foundStrings, string locId, string text)
        {
            if (!foundStrings.TryGetValue(locId, out string knownText) || (string.IsNullOrEmpty(knownText) && !string.IsNullOrEmpty(text)))
            {
                foundStrings[locId] = text ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// What the importers share to write imported default-language texts: every change goes
    /// through the undo actions, in the merge context of the run.
    /// </summary>
    internal static class EntryImportHelper
    {
        /// <summary>
        /// Creates the entry in locFile with defaultText as its default-language text.
        /// </summary>
        internal static void CreateEntry(LocFileViewModel locFile, string name, string defaultText, UndoManager.MergeContext mergeContext)
        {
            Project project = locFile.Project;
            EntryDescriptor newEntry = new EntryDescriptor(locFile) { Name = name };
            newEntry.Languages[project.DefaultLanguage].Text = defaultText ?? string.Empty;
            project.UndoManager.AskFor(new CreateEntryAction(newEntry), mergeContext);
        }

        /// <summary>
        /// Gives the entry defaultText as default-language text when that text is empty; false when
        /// nothing changed.
        /// </summary>
        internal static bool FillEmptyDefaultText(EntryDescriptor entry, string defaultText, UndoManager.MergeContext mergeContext)
        {
            Project project = entry.Project;
            if (!entry.Languages[project.DefaultLanguage].IsEmpty)
            {
                return false;
            }

            // The edit goes to a clone, so ChangeEntryAction receives both the old and the new entry.
            EntryDescriptor changedEntry = entry.Clone();
            changedEntry.Languages[project.DefaultLanguage].Text = defaultText;
            project.UndoManager.AskFor(new ChangeEntryAction(entry, changedEntry), mergeContext);
            return true;
        }

        /// <summary>
        /// One name a line, each indented.
        /// </summary>
        internal static string DescribeNames(IEnumerable<string> names)
        {
            return string.Concat(names.Select(name => "\n    " + name));
        }
    }
}
