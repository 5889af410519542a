/*
 * Opens a localization project and wires the main window's commands to it. Init loads the setup,
 * resolves the project path from the command line or a file dialog, and loads the project in three
 * steps that must all succeed; any failure raises RequestClose. The command bindings built in the
 * constructor read Project and the selection at run time, so their can-execute checks must guard
 * every handler that dereferences them. Entry commands receive the selected items as their
 * parameter and filter them down to EntryDescriptor instances through Entries. Every change to
 * entries is sent through the project's UndoManager.
 */
using AsoboMisc;
using AsoboMisc.WpfForms;
using AsoboMisc.WpfForms.Fields;
using AlnoBex.Exports;
using AlnoBex.Models;
using AlnoBex.ViewModels;
using AlnoBex.ViewModels.ProjectUserSettings;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AlnoBex
{
    /// <summary>
    /// The start of the tool: opens the project given on the command line (or picked by the user)
    /// and holds the commands of the main menu and of the entries' context menu. Entry commands
    /// take the selected entries as their parameter.
    /// </summary>
    public class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Null until Init succeeds; every handler that uses it is disabled by a Project != null or
        /// selection check.
        /// </summary>
        private Project _Project;
        /// <summary>
        /// Loaded in Init and used both to build the project and to open the project settings.
        /// </summary>
        private SetupData _SetupData;

        /// <summary>
        /// Raised by Init on each failure path, so the window closes instead of showing without a
        /// project.
        /// </summary>
        public event EventHandler RequestClose;

        public Project Project
        {
            get => _Project;
            private set => SetProperty(ref _Project, value);
        }

        /// <summary>
        /// The window's title: the application name, then the project's name with "*" while it has
        /// unsaved changes.
        /// </summary>
        public string Title => MainWindow.AppName + Project?.Title;

        /// <summary>
        /// The main menu: one binding per sub-menu. The window attaches them all, so the entry
        /// commands shown in the entries' context menu are handled here too.
        /// </summary>
        public ObservableCollection<AppCommandBinding> CommandBindings { get; } = new ObservableCollection<AppCommandBinding>();

        /// <summary>
        /// These same instances are also added as children of EntriesMenu below, so the menu and
        /// the context menu share one enabled state.
        /// </summary>
        public ObservableCollection<AppCommandBinding> EntryCommandBindings { get; } = new ObservableCollection<AppCommandBinding>();

        public MainWindowViewModel()
        {
            // NewEntry needs a loc file to create the entry in, which is why this checks the
            // selection rather than the parameter.
            EntryCommandBindings.Add(new AppCommandBinding("NewEntry", (s, e) => NewEntry(), p => SelectedLocFile != null));
            // HasEntries runs the same filtering as Entries, so a parameter with no
            // EntryDescriptor in it disables the command.
            EntryCommandBindings.Add(new AppCommandBinding("DeleteEntries", (s, e) => DeleteEntries(Entries(e.Parameter)), HasEntries));
            EntryCommandBindings.Add(new AppCommandBinding("MoveEntries", (s, e) => MoveOrDuplicateEntries(Entries(e.Parameter), true), HasEntries));
            EntryCommandBindings.Add(new AppCommandBinding("DuplicateEntries", (s, e) => MoveOrDuplicateEntries(Entries(e.Parameter), false), HasEntries));
            EntryCommandBindings.Add(new AppCommandBinding("SetEntryStatus", (s, e) => SetEntryStatus(Entries(e.Parameter)), HasEntries));
            EntryCommandBindings.Add(new AppCommandBinding("SetEntryTag", (s, e) => SetEntryTag(Entries(e.Parameter)), HasEntries));
            // The handler reads Project.SelectedLanguage for its prompt and for the language
            // infos, so the command also waits for a selected language.
            EntryCommandBindings.Add(new AppCommandBinding("SetTranslationStatus", (s, e) => SetTranslationStatus(Entries(e.Parameter)), p => HasEntries(p) && Project.SelectedLanguage != null));
            // Only the first selected entry is shown in the tree.
            EntryCommandBindings.Add(new AppCommandBinding("FindInTree", (s, e) => Entries(e.Parameter).First().FindInTreeView(), HasEntries));
            EntryCommandBindings.Add(new AppCommandBinding("ExportSelectionToXml", (s, e) => new XmlExporter(Project).Export(Entries(e.Parameter)), HasEntries));
            EntryCommandBindings.Add(new AppCommandBinding("ExportSelectionToExcel", (s, e) => new ExcelExporter(Project).Export(Entries(e.Parameter)), HasEntries));

            var fileMenu = new AppCommandBinding("FileMenu");
            fileMenu.Children.Add(new AppCommandBinding("Save", (s, e) => Project.Save(), p => Project != null));
            fileMenu.Children.Add(new AppCommandBinding("ProjectSettings", (s, e) => Project.UserEditRequested(_SetupData), p => Project != null));
            // Deletion goes through the undo manager, so it can be undone like entry changes.
            fileMenu.Children.Add(new AppCommandBinding("DeleteLocFile", (s, e) => Project.UndoManager.AskFor(new DeleteLocFileAction(SelectedLocFile)), p => SelectedLocFile != null));
            CommandBindings.Add(fileMenu);

            var editMenu = new AppCommandBinding("EditMenu");
            editMenu.Children.Add(new AppCommandBinding("Undo", (s, e) => Project.UndoManager.Undo(), p => Project != null && Project.UndoManager.CanUndo));
            editMenu.Children.Add(new AppCommandBinding("Redo", (s, e) => Project.UndoManager.Redo(), p => Project != null && Project.UndoManager.CanRedo));
            CommandBindings.Add(editMenu);

            var entriesMenu = new AppCommandBinding("EntriesMenu");
            // Added after all entry bindings exist, so the entries menu lists every entry command.
            foreach (AppCommandBinding entryCommand in EntryCommandBindings)
            {
                entriesMenu.Children.Add(entryCommand);
            }
            CommandBindings.Add(entriesMenu);

            var importMenu = new AppCommandBinding("ImportMenu");
            importMenu.Children.Add(new AppCommandBinding("ImportXml", (s, e) => new XmlImporter(Project).ImportFiles(), p => Project != null));
            importMenu.Children.Add(new AppCommandBinding("ImportLanguageDll", (s, e) => Project.ParseLanguageDll(), p => Project != null));
            // AskScanSource asks first; on Cancel ParseAssets is not called at all.
            importMenu.Children.Add(new AppCommandBinding("ParseAssets", (s, e) => AskScanSource(scanSource => Project.ParseAssets(scanSource)), p => Project != null));
            importMenu.Children.Add(new AppCommandBinding("ConvertALMStrings", (s, e) => Project.ConvertALMStrings(), p => Project != null));
            CommandBindings.Add(importMenu);

            var exportMenu = new AppCommandBinding("ExportMenu");
            exportMenu.Children.Add(new AppCommandBinding("ExportAllToXml", (s, e) => new XmlExporter(Project).ExportAllEntries(Project.AllEntries), p => Project != null));
            // A package without asset groups cannot be exported, so the command stays disabled for
            // it.
            exportMenu.Children.Add(new AppCommandBinding("ExportLocPak", (s, e) => SelectedPackage.ExportToLocPak(), p => SelectedPackage != null && SelectedPackage.AssetGroups.Any()));
            CommandBindings.Add(exportMenu);
        }

        /// <summary>
        /// Loads the setup, then the project named by the first command-line argument or picked by
        /// the user. Any failure is reported and the window is asked to close.
        /// </summary>
        public void Init()
        {
            try
            {
                // Only InvalidOperationException is turned into the setup error message here.
                _SetupData = SetupData.Load();
            }
            catch (InvalidOperationException ex)
            {
                MessageBoxEx.Show("Error", "Setup load error", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                RequestClose?.Invoke(this, EventArgs.Empty);
                return;
            }

            // GetCommandLineArgs returns the program path first, so Skip(1) gives the first real
            // argument, or null when none was given.
            string projectFilePath = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault();
            if (string.IsNullOrEmpty(projectFilePath))
            {
                var dialog = new OpenFileDialog { Filter = "Localization projects (*.locProj)|*.locProj|All files (*.*)|*.*", Title = "Open a localization project" };
                if (dialog.ShowDialog() != true)
                {
                    RequestClose?.Invoke(this, EventArgs.Empty);
                    return;
                }
                projectFilePath = dialog.FileName;
            }
            // Makes a relative argument absolute against the current directory, so
            // GetDirectoryName below gives a usable ProjectFolder.
            projectFilePath = Path.GetFullPath(projectFilePath);

            var project = new Project(_SetupData.GetRegisteredLanguages(), _SetupData.ForceSync)
            {
                ProjectFilePath = projectFilePath,
                ProjectFolder = Path.GetDirectoryName(projectFilePath),
            };

            // The || chain short-circuits: user settings are loaded only if the project data
            // loaded, and the project file is read only if both succeeded. Any false stops there
            // and reports one generic error.
            if (!project.LoadProjectData()
                || !project.LoadUserSettings(project.UserDataFilePath, _SetupData)
                || !project.InitFromProjectFilename(project.KittyHawkProjectFilePath))
            {
                MessageBoxEx.Show("Error", "Project load error", "Failed to open the project " + projectFilePath, MessageBoxButton.OK, MessageBoxImage.Error);
                RequestClose?.Invoke(this, EventArgs.Empty);
                return;
            }

            // The handler is attached before Project is assigned, so every later dirty-state
            // change refreshes the title. Title is computed from Project and has no setter, so its
            // change is raised by hand.
            project.SelectedLanguage = project.DefaultLanguage;
            project.DirtyStateChanged += (s, e) => RaisePropertyChanged(nameof(Title));
            Project = project;
            RaisePropertyChanged(nameof(Title));
        }

        public void Closing(object sender, CancelEventArgs e)
        {
            // TryClose returning false, for instance when the user backs out of closing, cancels
            // the window closing.
            if (Project != null && !Project.TryClose())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each call walks every package, its loc files and its child nodes in that order.
        /// SelectedNode therefore returns the first selected node found in this order.
        /// </summary>
        private IEnumerable<NodeBase> AllNodes => Project == null
            ? Enumerable.Empty<NodeBase>()
            : Project.Packages.SelectMany(package => new NodeBase[] { package }.Concat(package.LocFiles).Concat(package.RecursChildNodes()));

        private NodeBase SelectedNode => AllNodes.FirstOrDefault(node => node.IsSelected);

        /// <summary>
        /// Any selected node kind maps to its package, so package commands work whether a package,
        /// a loc file or an entry is selected.
        /// </summary>
        private PackageViewModel SelectedPackage => SelectedNode switch
        {
            PackageViewModel package => package,
            LocFileViewModel locFile => locFile.Package,
            EntryNode entryNode => entryNode.Package,
            _ => null,
        };

        /// <summary>
        /// A selected package gives null here: it has no single loc file.
        /// </summary>
        private LocFileViewModel SelectedLocFile => SelectedNode switch
        {
            LocFileViewModel locFile => locFile,
            EntryNode entryNode => entryNode.LocFile,
            _ => null,
        };

        private static List<EntryDescriptor> Entries(object parameter)
        {
            // A null or non-enumerable parameter gives an empty list rather than null. Items of
            // other types are dropped, so a selection of two entries and one folder node yields
            // two entries.
            return (parameter as IEnumerable)?.OfType<EntryDescriptor>().ToList() ?? new List<EntryDescriptor>();
        }

        private static bool HasEntries(object parameter) => Entries(parameter).Any();

        /// <summary>
        /// The temp name comes from the package, so it does not clash with existing entries.
        /// EndEdit can throw ValidationException; CancelEdit then reverts the edit begun here and
        /// the error is shown.
        /// </summary>
        private void NewEntry()
        {
            LocFileViewModel locFile = SelectedLocFile;
            var entry = new EntryDescriptor(locFile);
            entry.Name = locFile.Package.GetValidTempName("NewEntry");
            entry.SetCreating();
            entry.BeginEdit();
            try
            {
                entry.EndEdit();
                entry.FindInTreeView();
            }
            catch (ValidationException ex)
            {
                entry.CancelEdit();
                MessageBoxEx.Show("New entry", "The entry could not be created", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DeleteEntries(List<EntryDescriptor> entries)
        {
            // Anything but OK leaves the entries untouched.
            if (MessageBoxEx.Show("Delete entries", $"Delete {entries.Count} entries?", "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;

            // All deletions are asked inside one batch context of the project.
            using (var batch = new Project.UndoBatchContext(Project))
            {
                foreach (EntryDescriptor entry in entries)
                {
                    Project.UndoManager.AskFor(new DeleteEntryAction(entry), batch);
                }
            }
        }

        private void MoveOrDuplicateEntries(List<EntryDescriptor> entries, bool move)
        {
            // entries[0] exists because HasEntries guards these commands. The picker starts from
            // the first entry's package and loc file, even when the selection spans several.
            LocFileViewModel destination = Project.SelectALocalizationFile(entries[0].Package, entries[0].LocFile);
            if (destination == null)
                return;

            if (move)
                Project.UndoManager.AskFor(new MoveEntriesToLocFileAction(destination, entries));
            else
                Project.UndoManager.AskFor(new DuplicateEntriesToLocFileAction(destination, entries));
        }

        private void SetEntryStatus(List<EntryDescriptor> entries)
        {
            // The boxed choice is cast back to the enum below; AskForChoice only offers values of
            // that enum.
            if (AskForChoice("Entry Status", "Set the status of the selected entries", Enum.GetValues(typeof(EEntryLocalizationStatus)), out object status))
            {
                Project.UndoManager.AskFor(new ChangeEntriesValueAction<EEntryLocalizationStatus>(
                    (EntryDescriptor entry, EEntryLocalizationStatus newValue, out EEntryLocalizationStatus oldValue) =>
                    {
                        oldValue = entry.ProductionStatus;
                        entry.ProductionStatus = newValue;
                    },
                    entries, (EEntryLocalizationStatus)status));
            }
        }

        private void SetTranslationStatus(List<EntryDescriptor> entries)
        {
            LanguageDescription language = Project.SelectedLanguage;
            if (AskForChoice("Translation Status", $"Set the {language.Name} translation status of the selected entries", Enum.GetValues(typeof(ELanguageLocalizationStatus)), out object status))
            {
                // Entries with no info for the selected language are skipped; when none has it, no
                // action is created.
                var languageInfos = entries.Where(entry => entry.Languages.ContainsKey(language)).Select(entry => entry.Languages[language]).ToList();
                if (!languageInfos.Any())
                    return;

                Project.UndoManager.AskFor(new ChangeEntriesLanguageValueAction<ELanguageLocalizationStatus>(
                    (EntryLanguageInfo languageInfo, ELanguageLocalizationStatus newValue, out ELanguageLocalizationStatus oldValue) =>
                    {
                        oldValue = languageInfo.LocalizationStatus;
                        languageInfo.LocalizationStatus = newValue;
                    },
                    languageInfos, (ELanguageLocalizationStatus)status));
            }
        }

        /// <summary>
        /// An empty value removes the tag from the entries.
        /// </summary>
        private void SetEntryTag(List<EntryDescriptor> entries)
        {
            var form = new GenericForm("Entry Tag", "Set a tag on the selected entries", "An empty value removes the tag.");
            var tagNameField = new StringField("Tag");
            var tagValueField = new StringField("Value");
            var okCommand = new FormSimpleCommand { Text = "Ok", IsDefault = true, IsEnabled = false };
            // The OK button starts disabled and is enabled only once the tag name is not blank, so
            // the form cannot be confirmed with an empty tag.
            tagNameField.OnValidateName = name =>
            {
                string validationMessage = string.IsNullOrWhiteSpace(name) ? "Tag cannot be empty" : string.Empty;
                okCommand.IsEnabled = string.IsNullOrEmpty(validationMessage);
                return validationMessage;
            };
            form.AddField(tagNameField);
            form.AddField(tagValueField);
            form.AddValidationCommand(okCommand);
            form.AddValidationCommand(new FormSimpleCommand { Text = "Cancel", IsCancel = true });
            if (form.ShowDialog().Canceled)
                return;

            // The name is trimmed but the value is not. An empty value becomes null, the value
            // that removes the tag.
            string tagName = tagNameField.Text.Trim();
            string tagValue = string.IsNullOrEmpty(tagValueField.Text) ? null : tagValueField.Text;
            // The tag is made known to the project, and listeners are told, before the entries are
            // changed.
            Project.GetOrCreateTagDescription(tagName);
            Project.RaiseTagsUpdated();
            Project.UndoManager.AskFor(new ChangeEntriesTagValueAction(entries, tagName, tagValue));
        }

        private static bool AskForChoice(string title, string header, IEnumerable choices, out object choice)
        {
            var form = new GenericForm(title, header, "");
            var choiceField = new UniqueChoiceField(title);
            foreach (object value in choices)
            {
                choiceField.AvailableChoices.Add(value);
            }
            // Preselecting the first value means the choice is never left unset, even if the user
            // confirms at once.
            choiceField.SelectedChoice = choiceField.AvailableChoices.First();
            form.AddField(choiceField);
            form.AddValidationCommand(new FormSimpleCommand { Text = "Ok", IsDefault = true });
            form.AddValidationCommand(new FormSimpleCommand { Text = "Cancel", IsCancel = true });

            bool canceled = form.ShowDialog().Canceled;
            // The choice is read even on cancel; callers only use it when the method returns true.
            choice = choiceField.SelectedChoice;
            return !canceled;
        }

        private static void AskScanSource(Action<bool> run)
        {
            // Yes runs with a source scan, No runs without one, and Cancel runs nothing.
            MessageBoxResult answer = MessageBoxEx.Show("Assets", "Also scan the source files of the asset folders?", "", MessageBoxButton.YesNoCancel);
            if (answer != MessageBoxResult.Cancel)
            {
                run(answer == MessageBoxResult.Yes);
            }
        }
    }
}
