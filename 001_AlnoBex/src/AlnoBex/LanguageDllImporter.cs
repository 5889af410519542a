/*
 * Imports the string resources of a chosen language.dll into the project as localisation entries.
 * ParseLanguageDll drives the steps in order: a file dialog sets the DLL path, every string id is
 * read into LocalizedStrings, and a form asks for a loc file of the default package and a target
 * language. Each read string then becomes an entry named "LanguageDll.<id>". It is created when
 * absent and changed only when its text in that language is empty. Every action goes to the
 * project's undo manager under one merge context.
 */
using AsoboMisc;
using AsoboMisc.Undo;
using AsoboMisc.WpfForms;
using AsoboMisc.WpfForms.Fields;
using AlnoBex.Models;
using AlnoBex.ViewModels;
using Microsoft.Win32;
using Shared;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlnoBex
{
    public class LanguageDllImporter : TaskPerformer
    {
        private string _LanguageDllPath;
        public Project Project { get; private set; }
        /// <summary>
        /// Maps a string resource id to its non-empty text; it is never cleared, so on a second
        /// read, ids already present keep their first text.
        /// </summary>
        private Dictionary<uint,string> LocalizedStrings = new Dictionary<uint, string>();

        public LanguageDllImporter(Project project)
        {
            this.Project = project;
        }

        /// <summary>
        /// Returns false only when no file is chosen or the DLL cannot be read; a missing default
        /// package or a cancelled form still returns true with nothing imported.
        /// </summary>
        public bool ParseLanguageDll()
        {
            if(!SelectLanguageDllFile()) return false;

            if(!ReadStringsFromLanguageDllFile()) return false;

            // show a form
            var defaultPackage = this.Project.Packages.SingleOrDefault(p => p.IsDefaultPackage);
            if(defaultPackage is not null)
            {
                GenericForm form = new GenericForm("Select Loc File", "Select Loc File", "Select Loc File");
                UniqueChoiceField locFileField = new UniqueChoiceField("Loc File");
                locFileField.DisplayMemberPath = (nameof(LocFileViewModel.Name));
                foreach(LocFileViewModel locFile in defaultPackage.LocFiles)
                {
                    locFileField.AvailableChoices.Add(locFile);
                }
                // First throws when the default package has no loc files; the same holds just
                // below when the project has no registered languages.
                locFileField.SelectedChoice = locFileField.AvailableChoices.First();
                form.AddField(locFileField);

                UniqueChoiceField langField = new UniqueChoiceField("Selected language");
                langField.DisplayMemberPath = nameof(LanguageDescription.Name);
                foreach(LanguageDescription langDesc in Project.RegisteredLanguages.Values)
                {
                    langField.AvailableChoices.Add(langDesc);
                }
                langField.SelectedChoice = langField.AvailableChoices.First();
                form.AddField(langField);

                form.AddValidationCommand(new FormSimpleCommand() { Text = "Ok", IsDefault = true });
                form.AddValidationCommand(new FormSimpleCommand() { Text = "Cancel", IsCancel = true });

                var resultForm = form.ShowDialog();
                if(!resultForm.Canceled)
                {
                    LocFileViewModel chosenLocFile = locFileField.SelectedChoice as LocFileViewModel;
                    LanguageDescription chosenLang = langField.SelectedChoice as LanguageDescription;
                    // The language is added to the project before any entry gets text in it.
                    if(!Project.ProjectLanguages.Contains(chosenLang))
                    {
                        Project.AddLanguage(chosenLang);
                    }
                    using(var mc = new UndoManager.MergeContext())
                    {
                        foreach (var kp in LocalizedStrings)
                        {
                            // Example: string id 42 gives the entry name "LanguageDll.42", which
                            // is also how a later import finds the same entry again.
                            var entryName= $"LanguageDll.{kp.Key}";
                            EntryDescriptor ed = null;
                            if (defaultPackage.EntryDescriptors.TryGetValue(entryName, out var existingEntry))
                            {
                                // An existing entry is only overwritten when it has no text in the
                                // chosen language and the DLL has some; the original stays
                                // untouched and the clone carries the new text into
                                // ChangeEntryAction.
                                if(string.IsNullOrEmpty(existingEntry.Languages[chosenLang].Text) && !string.IsNullOrEmpty(kp.Value))
                                {
                                    ed = existingEntry.Clone();
                                }
                            }
                            else
                            {
                                ed = new EntryDescriptor(chosenLocFile) { Name = entryName };
                            }
                            if (ed is not null)
                            {
                                ed.Languages[chosenLang].Text = kp.Value;
                                // existingEntry is null only when the lookup failed, which tells a change
                                // apart from a create.
                                if (existingEntry is not null)
                                {
                                    Project.UndoManager.AskFor(new ChangeEntryAction(existingEntry, ed), mc);
                                }
                                else
                                {
                                    Project.UndoManager.AskFor(new CreateEntryAction(ed), mc);
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        public bool ReadStringsFromLanguageDllFile()
        {
            // Read the strings from the selected language.dll
            try
            {
                // A zero handle means the library could not be loaded, which is reported as false.
                var hLibrary = LibraryUtils.LoadLibraryForResources(_LanguageDllPath);
                if (hLibrary == System.IntPtr.Zero) return false;
                // Ids 0 to 65535 are tried one by one, the full 16-bit range of Win32 string
                // resource ids; ids already in LocalizedStrings are skipped.
                for (uint id = 0; id < 65536; id++)
                {
                    if (LocalizedStrings.ContainsKey(id)) continue;
                    var text = LibraryUtils.LoadStringFromDLL(hLibrary, id);
                    if (!string.IsNullOrEmpty(text))
                    {
                        LocalizedStrings.Add(id, text);
                    }
                }
                LibraryUtils.FreeLibrary(hLibrary);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public bool SelectLanguageDllFile()
        {
            // Configure open file dialog box
            var dialog = new OpenFileDialog();
            dialog.Title = "Select the language.dll file";
            // The filter only matches files named exactly language.dll.
            dialog.Filter = "Language dll files (language.dll)|language.dll";
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;

            // The initial folder is resolved against Project.ProjectFolder: two levels up, then
            // down a fixed subpath under SRC.
            var srcDir = "..\\..\\SRC";
           
            var languageDllFolder = Path.Combine(srcDir, "KittyHawk\\FlightSim\\private\\fs\\src\\language\\language\\Win32\\Debug\\");
            dialog.InitialDirectory = Path.GetFullPath(Path.Combine(Project.ProjectFolder, languageDllFolder));

            var wasLanguageDllFileSet = dialog.ShowDialog();
            // Only an explicit false cancels; the chosen path is kept for
            // ReadStringsFromLanguageDllFile, which must run after this.
            if (wasLanguageDllFileSet == false) return false;

            _LanguageDllPath = dialog.FileName;
            return true;
        }

    }
}
