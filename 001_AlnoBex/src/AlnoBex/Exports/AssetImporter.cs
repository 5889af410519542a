using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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

        /// <summary>
        /// A file whose first bytes hold a NUL byte is taken as binary and not scanned.
        /// </summary>
        const int BinaryProbeLength = 8000;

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

            List<string> unreadableFiles = new List<string>();
            int foundIdCount = 0;
            int foundTextCount = 0;
            List<(EntryDescriptor Entry, string Text)> entriesToFill = new List<(EntryDescriptor Entry, string Text)>();

            foreach (PackageViewModel package in _Project.Packages.ToList())
            {
                Dictionary<string, string> foundStrings = FindPackageStrings(package, includeSourceCodeScan, unreadableFiles);
                foundIdCount += foundStrings.Count;
                foreach (KeyValuePair<string, string> foundString in foundStrings.OrderBy(kvp => kvp.Key, new NaturalStringComparer()))
                {
                    if (string.IsNullOrEmpty(foundString.Value))
                    {
                        continue;
                    }
                    foundTextCount++;

                    EntryDescriptor entry = package.GetEntryNamed(foundString.Key);
                    if (entry != null && EntryImportHelper.IsDefaultTextEmpty(entry))
                    {
                        entriesToFill.Add((entry, foundString.Value));
                    }
                }
            }

            string details = $"{foundIdCount} localization IDs found in the assets, {foundTextCount} of them with a text.";
            details += EntryImportHelper.DescribeUnreadableFiles(unreadableFiles);

            if (!entriesToFill.Any())
            {
                MessageBoxEx.Show(title, "No entry to convert: no entry with an empty default-language text has a text in the assets", details);
                return;
            }

            EntryImportHelper.Counts counts = new EntryImportHelper.Counts();
            using (var mergeContext = new UndoManager.MergeContext())
            {
                foreach ((EntryDescriptor entry, string text) in entriesToFill)
                {
                    counts.Add(EntryImportHelper.FillEmptyDefaultText(entry, text, mergeContext));
                }
            }

            details += $"\n{counts.Filled} entries filled with their text from the assets.";
            MessageBoxEx.Show(title, $"{counts.Filled} entries converted", details);
        }

        /// <summary>
        /// Finds the missing IDs of every package first, then asks one loc file for each package
        /// that has some, then creates all the entries in one undo step.
        /// </summary>
        private void ImportPackages(IList<PackageViewModel> packages, bool includeSourceCodeScan)
        {
            const string title = "Parse assets";
            UiServices.SetBusyState();

            List<string> unreadableFiles = new List<string>();
            List<string> invalidIds = new List<string>();
            int foundIdCount = 0;
            int existingIdCount = 0;
            List<(PackageViewModel Package, List<KeyValuePair<string, string>> MissingStrings)> packagesWithNewIds = new List<(PackageViewModel Package, List<KeyValuePair<string, string>> MissingStrings)>();

            foreach (PackageViewModel package in packages)
            {
                Dictionary<string, string> foundStrings = FindPackageStrings(package, includeSourceCodeScan, unreadableFiles);
                foundIdCount += foundStrings.Count;

                List<KeyValuePair<string, string>> missingStrings = new List<KeyValuePair<string, string>>();
                foreach (KeyValuePair<string, string> foundString in foundStrings.OrderBy(kvp => kvp.Key, new NaturalStringComparer()))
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
            details += EntryImportHelper.DescribeUnreadableFiles(unreadableFiles);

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

            EntryImportHelper.Counts counts = new EntryImportHelper.Counts();
            List<string> createdIn = new List<string>();
            using (var mergeContext = new UndoManager.MergeContext())
            {
                foreach ((LocFileViewModel locFile, List<KeyValuePair<string, string>> missingStrings) in targets)
                {
                    int createdBefore = counts.Created;
                    foreach (KeyValuePair<string, string> missingString in missingStrings)
                    {
                        // The picked file may belong to another package, which may already hold
                        // the name: that name is then left as it is.
                        counts.Add(EntryImportHelper.CreateEntry(locFile, missingString.Key, missingString.Value, mergeContext));
                    }
                    createdIn.Add($"{locFile.Package.Name} / {locFile.Name}: {counts.Created - createdBefore} entries");
                }
            }

            details += $"\n{counts.Created} entries created:" + EntryImportHelper.DescribeNames(createdIn);
            if (counts.Unchanged > 0)
            {
                details += $"\n{counts.Unchanged} IDs were already in the package of the selected file.";
            }
            MessageBoxEx.Show(title, $"{counts.Created} entries created", details);
        }

        /// <summary>
        /// The strings of one package's asset folders: each _locID with the text of its first
        /// element that has one ("" when none has). Files that cannot be read are added to
        /// unreadableFiles and skipped.
        /// </summary>
        private Dictionary<string, string> FindPackageStrings(PackageViewModel package, bool includeSourceCodeScan, List<string> unreadableFiles)
        {
            Dictionary<string, string> foundStrings = new Dictionary<string, string>();
            // Nested asset folders reach the same file more than once.
            HashSet<string> visitedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (KeyValuePair<string, string> assetGroup in package.AssetGroups)
            {
                if (Project.ExcludedAssetGroupTypes.Contains(assetGroup.Value))
                {
                    continue;
                }

                string folderPath = Path.Combine(_Project.ProjectFolder, assetGroup.Key);
                if (!Directory.Exists(folderPath))
                {
                    continue;
                }

                List<string> files;
                try
                {
                    string searchPattern = includeSourceCodeScan ? "*" : "*.xml";
                    files = Directory.EnumerateFiles(folderPath, searchPattern, SearchOption.AllDirectories).ToList();
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    unreadableFiles.Add($"{folderPath} ({ex.Message})");
                    continue;
                }

                foreach (string filePath in files)
                {
                    if (!visitedFiles.Add(Path.GetFullPath(filePath)))
                    {
                        continue;
                    }

                    // The extension is checked again: on Windows "*.xml" also matches longer
                    // extensions such as ".xmlx".
                    if (string.Equals(Path.GetExtension(filePath), ".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        ReadXmlFile(filePath, foundStrings, unreadableFiles);
                    }
                    else if (includeSourceCodeScan)
                    {
                        ReadSourceFile(filePath, foundStrings, unreadableFiles);
                    }
                }
            }

            return foundStrings;
        }

        /// <summary>
        /// Every element with a non-empty _locID gives that ID, with the element's own text (its
        /// text and CDATA children, trimmed) as its text.
        /// </summary>
        private static void ReadXmlFile(string filePath, Dictionary<string, string> foundStrings, List<string> unreadableFiles)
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
            catch (Exception ex) when (ex is XmlException || ex is IOException || ex is UnauthorizedAccessException)
            {
                unreadableFiles.Add($"{filePath} ({ex.Message})");
            }
        }

        /// <summary>
        /// Each _locID="..." of a text file gives an ID without text. Binary files are passed over.
        /// </summary>
        private static void ReadSourceFile(string filePath, Dictionary<string, string> foundStrings, List<string> unreadableFiles)
        {
            try
            {
                if (IsBinaryFile(filePath))
                {
                    return;
                }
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
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                unreadableFiles.Add($"{filePath} ({ex.Message})");
            }
        }

        private static bool IsBinaryFile(string filePath)
        {
            byte[] buffer = new byte[BinaryProbeLength];
            int readCount;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                readCount = stream.Read(buffer, 0, buffer.Length);
            }
            return Array.IndexOf(buffer, (byte)0, 0, readCount) != -1;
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
        internal enum EOutcome
        {
            Unchanged,
            Created,
            Filled,
            InvalidName,
        }

        internal class Counts
        {
            public int Created { get; private set; }
            public int Filled { get; private set; }
            public int Unchanged { get; private set; }
            public int InvalidName { get; private set; }

            public void Add(EOutcome outcome)
            {
                switch (outcome)
                {
                    case EOutcome.Created:
                        Created++;
                        break;
                    case EOutcome.Filled:
                        Filled++;
                        break;
                    case EOutcome.InvalidName:
                        InvalidName++;
                        break;
                    default:
                        Unchanged++;
                        break;
                }
            }
        }

        /// <summary>
        /// How many names a message lists before it only counts the others.
        /// </summary>
        const int MaxListedNames = 20;

        internal static bool IsDefaultTextEmpty(EntryDescriptor entry)
        {
            return entry.Languages[entry.Project.DefaultLanguage].IsEmpty;
        }

        /// <summary>
        /// Creates the entry in locFile with defaultText as its default-language text. Unchanged
        /// when the loc file's package already has the name.
        /// </summary>
        internal static EOutcome CreateEntry(LocFileViewModel locFile, string name, string defaultText, UndoManager.MergeContext mergeContext)
        {
            if (!EntryDescriptor.IsNameValid(name))
            {
                return EOutcome.InvalidName;
            }
            if (locFile.Package.ContainsEntryNamed(name))
            {
                return EOutcome.Unchanged;
            }

            Project project = locFile.Project;
            EntryDescriptor newEntry = new EntryDescriptor(locFile) { Name = name };
            newEntry.Languages[project.DefaultLanguage].Text = defaultText ?? string.Empty;
            project.UndoManager.AskFor(new CreateEntryAction(newEntry), mergeContext);
            return EOutcome.Created;
        }

        /// <summary>
        /// Gives the entry defaultText as default-language text when that text is empty and
        /// defaultText is not; Unchanged otherwise.
        /// </summary>
        internal static EOutcome FillEmptyDefaultText(EntryDescriptor entry, string defaultText, UndoManager.MergeContext mergeContext)
        {
            if (string.IsNullOrEmpty(defaultText) || !IsDefaultTextEmpty(entry))
            {
                return EOutcome.Unchanged;
            }

            Project project = entry.Project;
            // The edit goes to a clone, so ChangeEntryAction receives both the old and the new entry.
            EntryDescriptor changedEntry = entry.Clone();
            changedEntry.Languages[project.DefaultLanguage].Text = defaultText;
            project.UndoManager.AskFor(new ChangeEntryAction(entry, changedEntry), mergeContext);
            return EOutcome.Filled;
        }

        /// <summary>
        /// Fills the entry of that name when the loc file's package has it, creates it in locFile
        /// otherwise.
        /// </summary>
        internal static EOutcome CreateOrFillEntry(LocFileViewModel locFile, string name, string defaultText, UndoManager.MergeContext mergeContext)
        {
            EntryDescriptor existingEntry = locFile.Package.GetEntryNamed(name);
            if (existingEntry != null)
            {
                return FillEmptyDefaultText(existingEntry, defaultText, mergeContext);
            }
            return CreateEntry(locFile, name, defaultText, mergeContext);
        }

        /// <summary>
        /// One name a line, each indented, the list cut after MaxListedNames.
        /// </summary>
        internal static string DescribeNames(IEnumerable<string> names)
        {
            List<string> nameList = names.ToList();
            StringBuilder text = new StringBuilder();
            foreach (string name in nameList.Take(MaxListedNames))
            {
                text.Append("\n    ").Append(name);
            }
            if (nameList.Count > MaxListedNames)
            {
                text.Append($"\n    ... and {nameList.Count - MaxListedNames} more");
            }
            return text.ToString();
        }

        internal static string DescribeUnreadableFiles(List<string> unreadableFiles)
        {
            if (!unreadableFiles.Any())
            {
                return string.Empty;
            }
            return $"\n{unreadableFiles.Count} files could not be read and were skipped:" + DescribeNames(unreadableFiles);
        }
    }
}
