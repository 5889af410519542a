/*
 * Keeps one package's localization files and two indexes of its entries, one by name and one by
 * UUID, which every add and remove updates together before telling the owning Project. The
 * constructor binds the UI commands and a name-sorted view over LocFiles. Creating a file runs
 * NewFile, then SelectFilename, which asks for an asset directory through SelectAssetsPath only
 * when there are several. It then builds a LocFileViewModel and hands a CreateLocFileAction to the
 * project's undo manager, whose Do calls RegisterLocFile. Asset group keys are directories
 * relative to the project folder, used both for new files and for export.
 */
using AsoboMisc;
using AsoboMisc.Undo;
using AsoboMisc.WpfForms;
using AsoboMisc.WpfForms.Fields;
using AlnoBex.Exports;
using AlnoBex.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace AlnoBex.ViewModels
{
    /// <summary>
    /// A Package is a colection of LocFileViewModels and EntryVIewDescritpros
    /// It is allocated to one folder somewhere inside the Project folder
    /// </summary>
    public class PackageViewModel : NodeBase
	{
		Project _Project;
		public Project Project => _Project;

		/// <summary>
		/// Keys are asset directories that get combined with Project.ProjectFolder; the values are
		/// not read in this class.
		/// </summary>
		public Dictionary<string, string> AssetGroups = new Dictionary<string, string>();

		bool _ExternalPackage;

		public bool ExternalPackage
		{
			set => SetProperty(ref _ExternalPackage, value);
			get => _ExternalPackage;
		}

		/// <summary>
		/// Observable, so adds and removes made by the create and delete undo actions reach
		/// LocFilesView and any bound UI.
		/// </summary>
		public ObservableCollection<LocFileViewModel> LocFiles = new ObservableCollection<LocFileViewModel>();
		// contains all the entries user can see
		public Dictionary<string, EntryDescriptor> EntryDescriptors = new Dictionary<string, EntryDescriptor>();
        // need to know if there is an entry with the UUID, even if it has a different name
        public Dictionary<Guid, EntryDescriptor> EntryDescriptorsByUUID = new Dictionary<Guid, EntryDescriptor>();


        /// <summary>
        /// Enumerates in the dictionary's own key order; export and the single-group case simply
        /// take the first key.
        /// </summary>
        public IEnumerable<string> AssetDirs => AssetGroups.Keys;

		public ICollectionView LocFilesView { get; private set; }


		/// <summary>
		/// Dictionary.Add throws ArgumentException on a name or UUID already present, so callers
		/// must check first; both maps must stay in step for the lookups below to agree.
		/// </summary>
		public void AddEntry(EntryDescriptor entryDescriptor)
		{
			EntryDescriptors.Add(entryDescriptor.Name, entryDescriptor);
			EntryDescriptorsByUUID.Add(entryDescriptor.UUID, entryDescriptor);
			Project.EntryAdded(entryDescriptor);
		}

		public void AddEntries(IEnumerable<EntryDescriptor>entryDescriptors)
		{
			// Both checks run only against entries already in the package, before anything is
			// added.
			var entriesWithExistingUUID = entryDescriptors.Where(ed => EntryDescriptorsByUUID.ContainsKey(ed.UUID)).ToList();
            var entriesWithExistingName = entryDescriptors.Where(ed => EntryDescriptors.ContainsKey(ed.Name)).ToList();

            // All or nothing: a single clash by UUID or by name means no entry of the batch is
            // added, and only the report is shown.
            if (entriesWithExistingUUID.Concat(entriesWithExistingName).Any())
            {
                string duplicateMessage = string.Empty;
                if (entriesWithExistingUUID.Any()) duplicateMessage += "Some entries have the same UUID. ";
                if (entriesWithExistingName.Any()) duplicateMessage += "Some entries have the same Name. ";

                var reportForm = new ReportForm("Duplicate entries", $"There are duplicate entries in package {Name}. They will not be added. You must fix this!", duplicateMessage);

				// Each UUID clash is reported as two messages, the incoming entry and the one
				// already held, each with its file path.
				foreach (var duplicate in entriesWithExistingUUID)
				{
					var alreadyExistingEntry = EntryDescriptorsByUUID[duplicate.UUID];
					reportForm.AddMessage($"Entry {duplicate.Name} in file {duplicate.LocFile.FilePath}", $"Entry UUID: {duplicate.UUID}", null, null);
                    reportForm.AddMessage($"Entry {alreadyExistingEntry.Name} in file {alreadyExistingEntry.LocFile.FilePath}", $"Entry UUID: {duplicate.UUID}", null, null);
                }

                foreach (var duplicate in entriesWithExistingName)
				{
					var alreadyExistingEntry = EntryDescriptors[duplicate.Name];
                    reportForm.AddMessage($"Entry {duplicate.UUID} in file {duplicate.LocFile.FilePath}", duplicate.Name ?? "", null, null);
                    reportForm.AddMessage($"Entry {alreadyExistingEntry.UUID} in file {alreadyExistingEntry.LocFile.FilePath}", duplicate.Name ?? "", null, null);
                }


                reportForm.AddStandardValidationCommands(MessageBoxButton.OK);
                // Dispatcher.Invoke runs the modal report synchronously on the UI thread, so this
                // method can be reached from a non-UI thread.
                Application.Current.Dispatcher.Invoke(() => reportForm.ShowDialog());
            }
            else
            {
                // The input is enumerated several times (two queries and two loops), so it should
                // be a collection that yields the same items on each pass.
                entryDescriptors.ForEach(entryDescriptor => EntryDescriptors.Add(entryDescriptor.Name, entryDescriptor));
                entryDescriptors.ForEach(entryDescriptor => EntryDescriptorsByUUID.Add(entryDescriptor.UUID, entryDescriptor));
                Project.EntriesAdded(entryDescriptors);
            }
		}

		/// <summary>
		/// Dictionary.Remove returns false instead of throwing on a missing key, so removing an
		/// unknown entry only reaches the Project notification.
		/// </summary>
		public void RemoveEntry(EntryDescriptor entryDescriptor)
		{
			EntryDescriptors.Remove(entryDescriptor.Name);
			EntryDescriptorsByUUID.Remove(entryDescriptor.UUID);
			Project.EntryRemoved(entryDescriptor);
		}

		public void RemoveEntries(IEnumerable<EntryDescriptor> entryDescriptors)
		{
			entryDescriptors.ForEach(entryDescriptor => EntryDescriptors.Remove(entryDescriptor.Name));
			entryDescriptors.ForEach(entryDescriptor => EntryDescriptorsByUUID.Remove(entryDescriptor.UUID));
			Project.EntriesRemoved(entryDescriptors);
		}

		public bool ContainsEntryNamed(string entryName)
		{
			return EntryDescriptors.Keys.Contains(entryName);
		}

		/// <summary>
		/// Returns null when no entry has that name.
		/// </summary>
		public EntryDescriptor GetEntryNamed(string entryName)
		{
			EntryDescriptors.TryGetValue(entryName, out var entryDescriptor);
			return entryDescriptor;
		}

		public ICollectionView ChildNodesView { get; private set; }

		/// <summary>
		/// Exact, case-sensitive match of the package name.
		/// </summary>
		public bool IsDefaultPackage => string.Equals(Name, @"fs-base");

		public void AddSpeakerDefinitions(string filePath)
        {
			Project.SpeakersDescriptions.LoadFromFile(filePath);       
        }

		public void ExportToLocPak()
		{
            // The export goes to the first asset directory; First throws InvalidOperationException
            // when the package has no asset group.
            string exportPath = System.IO.Path.Combine(Project.ProjectFolder, AssetDirs.First());
            LocPakExporter exporter = new LocPakExporter(Project, this);
            exporter.Export(exportPath);
        }

		/// <summary>
		/// The entries are collected with ToList before any InsertIntoNode call, so reinsertion
		/// does not run while the node tree is still being enumerated.
		/// </summary>
		private void RebuildHierarchy()
		{
			var entriesToRebuild = LocFiles
				.SelectMany(locFile => locFile.ChildNodes)
				.SelectMany(node => node.RecursChildEntries())
				.ToList();

			entriesToRebuild.ForEach((e) => e.InsertIntoNode());
		}

		/// <summary>
		/// A one-element path holding only the package name.
		/// </summary>
		public IEnumerable<string> Path
		{
			get { yield return Name; }
		}

		public PackageViewModel(Project project, string name)
		{
			_Project = project;
			Name = name;

			LocFilesView = CollectionViewSource.GetDefaultView(LocFiles);
			LocFilesView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

			CommandBindings.Add(new AppCommandBinding("NewFile", (s, e) => NewFile(), null));
			CommandBindings.Add(new AppCommandBinding("ParsePackageAssets", (s, e) => ParseAssets(), null));
			// Expand and Collapse are enabled only while the package holds at least one
			// localization file.
			CommandBindings.Add(new AppCommandBinding("Expand", (s, e) => Expand(true), (p) => LocFiles.Any(), null));
			CommandBindings.Add(new AppCommandBinding("Collapse", (s, e) => Expand(false), (p) => LocFiles.Any(), null));
		}

		/// <summary>
		/// Returns false when there is no asset group or the dialog is cancelled. selectedDir is
		/// still filled after a cancel, so callers must check the return value first. The first
		/// directory is preselected.
		/// </summary>
		bool SelectAssetsPath(out string selectedDir)
		{
			var dlg = new GenericForm("Asset Path Selection", "Select a package asset Path", "");
			UniqueChoiceField choiceField = new UniqueChoiceField("Asset Path");
			foreach (var path in AssetGroups.Keys)
				choiceField.AvailableChoices.Add(path);
			if (choiceField.AvailableChoices.Count == 0)
			{
				MessageBoxEx.Show("No localization asset path", "This package does not contain a Localization AssetGroup");
				selectedDir = null;
				return false;
			}
			choiceField.SelectedChoice = choiceField.AvailableChoices.First();
			dlg.AddField(choiceField);
			dlg.AddValidationCommand(new FormSimpleCommand() { Text = "Ok", IsDefault = true });
			dlg.AddValidationCommand(new FormSimpleCommand() { Text = "Cancel", IsCancel = true });

			bool isCanceled = dlg.ShowDialog().Canceled;
			selectedDir = choiceField.SelectedChoice.ToString();
			return !isCanceled;
		}


		/// <summary>
		/// Returns null when the package has no localization file or the user cancels; otherwise
		/// returns the chosen file, displayed by its Name.
		/// </summary>
		public LocFileViewModel SelectALocalizationFile()
		{
			var dlg = new GenericForm("Localization File Selection", "Select a Localization File", "");
			UniqueChoiceField choiceField = new UniqueChoiceField("Localization File");
			foreach (LocFileViewModel locFile in LocFiles)
				choiceField.AvailableChoices.Add(locFile);
			if (choiceField.AvailableChoices.Count == 0)
				return null;
			choiceField.DisplayMemberPath = "Name";
			choiceField.SelectedChoice = choiceField.AvailableChoices.First();
			dlg.AddField(choiceField);
			dlg.AddValidationCommand(new FormSimpleCommand() { Text = "Ok", IsDefault = true });
			dlg.AddValidationCommand(new FormSimpleCommand() { Text = "Cancel", IsCancel = true });

			bool isCanceled = dlg.ShowDialog().Canceled;

			if (!isCanceled)
				return choiceField.SelectedChoice as LocFileViewModel;

			return null;

		}

		/// <summary>
		/// Returns a full .loc path inside the chosen asset directory or null. Null comes after an
		/// error box when the checks fail, or silently when the user cancels.
		/// </summary>
		string SelectFilename()
		{
			if (AssetGroups.Count == 0)
			{
				MessageBoxEx.Show("Error", "No Localization AssetGroup found", $"No AssetGroup of type Localization found in package {Name}",
					MessageBoxButton.OK, MessageBoxImage.Error
					);
				return null;
			}

			string selectedAssetDir;
			// A single asset group is taken without asking.
			if (AssetGroups.Count == 1)
			{
				selectedAssetDir = AssetDirs.First();
			}
			else
			{
				if (!SelectAssetsPath(out selectedAssetDir)) return null;
			}

			string projectFolder = Project.ProjectFolder;
			string assetDir = System.IO.Path.Combine(projectFolder, selectedAssetDir);

			var dialog = new SaveFileDialog
			{
				Filter = "Localization files (*.loc)|*.loc|All files (*.*)|*.*",
				FilterIndex = 1,
				InitialDirectory = assetDir }; 

			// ShowDialog returns a nullable bool, true only on confirmation. The separator
			// appended after trimming makes the prefix test exact: with asset dir C:\P\Assets,
			// C:\P\Assets\x.loc passes but C:\P\AssetsOld\x.loc does not.
			if (dialog.ShowDialog() == true)
			{
				// The chosen path has to be inside the asset directory, compared
				// case-insensitively.
				if (dialog.FileName.StartsWith(System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(assetDir)) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				{
					// Lower-cased folder suffix test: C:\P\Assets\Localization\a.loc gives
					// c:\p\assets\localization and is accepted, while C:\P\Assets\Text\a.loc is
					// refused.
					var parentFolder = System.IO.Path.GetDirectoryName(dialog.FileName).ToLower();
					if (!parentFolder.EndsWith(@"localization"))
					{
						MessageBoxEx.Show("Error", "Wrong path", "loc file must be under 'Localization' folder",
							MessageBoxButton.OK, MessageBoxImage.Error
							);
						return null;
					}

					return dialog.FileName;
				}
				else
				{
					MessageBoxEx.Show("Error", "Wrong path", $@"loc file must be under {assetDir}",
						MessageBoxButton.OK, MessageBoxImage.Error
						);
					return null;
				}
			}	
			return null;
		}

		/// <summary>
		/// The file name without extension becomes the view model's name. The UUID is created
		/// before the action runs, and the create action goes through the undo manager so it can be
		/// undone. The method returns false in every case.
		/// </summary>
		public bool NewFile()
		{
			string filename = SelectFilename();
			if (!string.IsNullOrEmpty(filename))
			{
				string originalName = System.IO.Path.GetFileNameWithoutExtension(filename);

				var newLocFile = new LocFileViewModel(this, originalName, filename);
				newLocFile.CreateUUID();
				Project.UndoManager.AskFor(new CreateLocFileAction(newLocFile), false);
				newLocFile.SetDirty(true); // make the file be written
			}

			return false;
		}

		/// <summary>
		/// Called by the create action's Do and the delete action's Undo.
		/// </summary>
		public void RegisterLocFile(LocFileViewModel newLocFile)
		{
			LocFiles.Add(newLocFile);
		}

		/// <summary>
		/// Called by the delete action's Do and the create action's Undo; removing a file that is
		/// not in the list does nothing.
		/// </summary>
		public void UnRegisterLocFile(LocFileViewModel locFile)
		{
			LocFiles.Remove(locFile);
		}

		public void ParseAssets()
		{
			AssetImporter importer = new AssetImporter(Project);
			importer.ImportForPackage(this);
		}

		/// <summary>
		/// Always appends a numeric suffix, starting at 0 and counting up until the name is free
		/// among entry names: for Foo, with Foo.0 and Foo.1 taken, it returns Foo.2.
		/// </summary>
		public string GetValidTempName(string originalName)
		{
			int uniqueId = 0;
			var tempName = $"{originalName}.{uniqueId}";
			while (EntryDescriptors.Keys.Contains(tempName))
			{
				++uniqueId;
				tempName = $"{originalName}.{uniqueId}";
			}
			return tempName;
		}

		/// <summary>
		/// Lazy, so it reflects the files and nodes present when it is enumerated, not when it is
		/// called.
		/// </summary>
		public override IEnumerable<EntryNode> RecursChildNodes()
		{
			return LocFiles
				.SelectMany(locFile => locFile.ChildNodes)
				.SelectMany(node => node.RecursChildNodes());
		}
	}
}
