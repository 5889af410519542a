/*
 * Represents one localisation file inside a package. It reads the file into EntryDescriptor
 * objects, registers them with the package and the tree of EntryNode children, and writes them
 * back as a versioned JSON document. Reading goes UpdateFromFile, then LoadAndRegisterAssets, then
 * LoadAssetsFromLocalFile and RegisterAssets; writing goes through WriteAssets, which clears the
 * dirty flag. A private FileChangedProof snapshot of the file's write time and length is refreshed
 * after a successful load and after a write, and CanBeginEdit and CanBeginEditEx compare the file
 * against it to catch outside changes. MergeAssets reconciles the in-memory entries with a base
 * set and an outside set, and asks the user through FileMergeView when they conflict.
 */
using AsoboMisc;
using AlnoBex.Exports;
using AlnoBex.Models;
using AlnoBex.Views;
using KLMShared.LocFile;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace AlnoBex.ViewModels
{
    /// <summary>
    /// Tree node for one file: ChildNodes holds the top-level EntryNode objects, and the class
    /// serves those entries as their IEntryNodeParent.
    /// </summary>
    public class LocFileViewModel : NodeBase, IEntryNodeParent
    {
        /// <summary>
        /// Written into the Version field of every file saved by WriteAssets.
        /// </summary>
        public const int CurrentFileVersion = 3;

        /// <summary>
        /// Only stores references and wires commands; entries are filled in by
        /// LoadAndRegisterAssets or UpdateFromFile.
        /// </summary>
        public LocFileViewModel(PackageViewModel Package, string name, string filePath)
        {
            this.Package = Package;
            Name = name;
            FilePath = filePath;

            // The default view sorts children by EntryNode.Name ascending for display, while
            // ChildNodes itself keeps insertion order.
            ChildNodesView = CollectionViewSource.GetDefaultView(ChildNodes);
            ChildNodesView.SortDescriptions.Add(new SortDescription(nameof(EntryNode.Name), ListSortDirection.Ascending));

            CommandBindings.Add(new AppCommandBinding("ShowInExplorer", (object s, ExecutedRoutedEventArgs e) => ShowInExplorer()));
            // ResolveFile is enabled only while MustResolveFile returns true.
            CommandBindings.Add(new AppCommandBinding("ResolveFile", (object s, ExecutedRoutedEventArgs e) => ResolveFile(), (p) => MustResolveFile()));

            // Groups the three import and export commands under one binding, as its children.
            var importExportMenu = new AppCommandBinding("ImportExport");
            importExportMenu.Children.Add(new AppCommandBinding("ExportToExcel", (object s, ExecutedRoutedEventArgs e) => { ExportToExcel(); }));
            importExportMenu.Children.Add(new AppCommandBinding("ImportJSonFile", (object s, ExecutedRoutedEventArgs e) => { ImportJSonFile(); }));
            importExportMenu.Children.Add(new AppCommandBinding("ImportAirportFiles", (object s, ExecutedRoutedEventArgs e) => { ImportAirportFiles(); }));
            CommandBindings.Add(importExportMenu);


            // Expand and Collapse are enabled only when the file has at least one child node.
            CommandBindings.Add(new AppCommandBinding("Expand", (object s, ExecutedRoutedEventArgs e) => Expand(true), (p) => ChildNodes.Any()));
            CommandBindings.Add(new AppCommandBinding("Collapse", (object s, ExecutedRoutedEventArgs e) => Expand(false), (p) => ChildNodes.Any()));

        }

        public bool MustResolveFile()
        {
            return false;
        }

        public void ResolveFile()
        {
           
        }


        /// <summary>
        /// Assigns a fresh random GUID, which WriteAssets stores as the file's UUID.
        /// </summary>
        public void CreateUUID()
        {
            UUID = Guid.NewGuid();
        }

        public void ShowInExplorer()
        {
            // Nothing happens when the path is empty or the file no longer exists on disk.
            if (!String.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
            {
                ShellUtils.OpenExplorerAndSelectFile(FilePath);
            }
        }

        public PackageViewModel Package { get; private set; }
        /// <summary>
        /// Read through Package on every access, so it follows the package's current project.
        /// </summary>
        public Project Project { get { return Package.Project; } }

        /// <summary>
        /// Changed only through SetDirty, which also notifies bindings and the project.
        /// </summary>
        private bool _IsDirty = false;

        public bool IsDirty => _IsDirty;

        public bool CanBeginEdit()
        {
            // With force sync on, a file whose write time or length differs from the last load or
            // save refuses editing. The message and reload are posted at Background priority, so
            // they run after this call has already returned false.
            if (Project.ForceSyncEnabled && hasChangedProof.HasChanged(FilePath))
            {
                Action d = delegate
                {
                    MessageBoxEx.Show("Loc file changed detected", $"File: {Path.GetFileName(FilePath)}\nDirectory: {Path.GetDirectoryName(FilePath)}\n\nReloading file content.");
                    UpdateFromFile();
                };

                Application.Current.Dispatcher.BeginInvoke(d, DispatcherPriority.Background);

                return false;
            }

            bool reloadRequired;
            // The first attempt is silent; a non-silent retry runs only when it fails.
            var prepareResult = PrepareForPerforceEdit(out reloadRequired, true);
            if (prepareResult != PrepareForPerforceEditResult.Success)
            {
                Action d = delegate
                {
                    // Assigns the captured prepareResult, so when the delegate runs inline below,
                    // the return value reflects this retry rather than the silent attempt.
                    prepareResult = PrepareForPerforceEdit(out reloadRequired, false);
                    if (prepareResult != PrepareForPerforceEditResult.Success)
                    {
                        if (reloadRequired)
                            UpdateFromFile();
                    }
                };

                // Off the UI thread the retry is posted and editing is refused for now; on the UI
                // thread it runs inline.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.BeginInvoke(d, DispatcherPriority.Background);
                    return false;
                }
                else
                {
                    d();
                    return prepareResult == PrepareForPerforceEditResult.Success;
                }
            }

            return true;
        }

        /// <summary>
        /// Variant of CanBeginEdit that runs on the calling thread and reports why editing is
        /// refused. Unlike CanBeginEdit, it neither reloads nor shows a message when the file
        /// changed outside. The reason is "FileHasChanged" or the name of the last
        /// PrepareForPerforceEditResult, for example "Success" or "OpenByOther".
        /// </summary>
        public bool CanBeginEditEx(out string reason)
        {
            if (Project.ForceSyncEnabled && hasChangedProof.HasChanged(FilePath))
            {
                reason = "FileHasChanged";
                return false;
            }

            bool reloadRequired = false;
            var result = PrepareForPerforceEdit(out reloadRequired, true);
            if (result != PrepareForPerforceEditResult.Success)
            {
                result = PrepareForPerforceEdit(out reloadRequired, false);
                // A reload happens only when the retry also failed and asked for one.
                if (result != PrepareForPerforceEditResult.Success && reloadRequired)
                {
                    UpdateFromFile();
                }
            }
            reason = result.ToString();
            return result == PrepareForPerforceEditResult.Success;
        }

        /// <summary>
        /// CanBeginEditEx hands these names to callers as text through ToString, so renaming a
        /// member changes the reason strings callers see.
        /// </summary>
        enum PrepareForPerforceEditResult
        {
            Success,
            NotInPerforce,
            OpenByOther,
            NeedResolve,
            NeedSync,
            NeedOpen,
            SyncCanceled,
            SyncFailed,
        }

        private PrepareForPerforceEditResult PrepareForPerforceEdit(out bool reloadRequired, bool silent = false)
        {
            reloadRequired = false;

            return PrepareForPerforceEditResult.Success;
        }


        public bool PerforceCheckBeforeSave()
        {
            return true;
        }

        /// <summary>
        /// Returns early when the flag already matches, so repeated calls raise no notifications.
        /// Marking dirty sets Project.IsDirty directly, while clearing asks the project to
        /// recompute through UpdateDirtyState. For example, calling SetDirty(true) twice raises one
        /// IsDirty change and sets the project flag once.
        /// </summary>
        public bool SetDirty(bool dirty = true)
        {
            if (_IsDirty == dirty)
                return true;

            _IsDirty = dirty;
            RaisePropertyChanged(nameof(IsDirty));

            if (_IsDirty)
                Project.IsDirty = true;
            else
                Project.UpdateDirtyState();
            return true;

        }

        public string FilePath { get; private set; }
        public Guid UUID { get; private set; }

        /// <summary>
        /// Initialized with the field so that the view built in the constructor can wrap it; it
        /// holds only the top level of the entry tree.
        /// </summary>
        public ObservableCollection<EntryNode> ChildNodes { get; private set; } = new ObservableCollection<EntryNode>();
        public ICollectionView ChildNodesView { get; private set; }


        public void RemoveChildNode(EntryNode node)
        {
            // Only detaches the node from the collection; this method does not remove its entries
            // from the package.
            ChildNodes.Remove(node);
        }

        public override bool IsExpanded
        {
            get => base.IsExpanded;
            set
            {
                // Expanding a file also expands its package; collapsing leaves the package as it
                // is.
                if (value)
                {
                    Package.IsExpanded = true;
                }
                base.IsExpanded = value;
            }
        }

        /// <summary>
        /// The package path followed by this file's Name; for example, a package path ["Pkg"] gives
        /// ["Pkg", Name].
        /// </summary>
        IEnumerable<string> IEntryNodeParent.Path => Package.Path.Append(Name);

        /// <summary>
        /// Current entries are detached from their nodes and removed from the package before
        /// reloading, so the reload does not register them a second time. Returns false when the
        /// reload failed, and by then the old entries are already gone.
        /// </summary>
        public bool UpdateFromFile()
        {
            var currentEntries = RecursChildEntries().ToList();
            currentEntries.ForEach(e => e.RemoveFromNode());
            Package?.RemoveEntries(currentEntries);

            return LoadAndRegisterAssets();
        }

        /// <summary>
        /// Snapshot of the file as last loaded or written, compared by CanBeginEdit and
        /// CanBeginEditEx.
        /// </summary>
        readonly FileChangedProof hasChangedProof = new FileChangedProof();
        /// <summary>
        /// Spots outside changes by comparing the file's last write time and length with the values
        /// stored by Update.
        /// </summary>
        class FileChangedProof
        {
            public void Update(string filePath)
            {
                var info = new FileInfo(filePath);
                lastWriteTime = info.LastWriteTime;
                length = info.Length;
            }

            public bool HasChanged(string filePath)
            {
                var info = new FileInfo(filePath);

                return lastWriteTime != info.LastWriteTime || length != info.Length;
            }


            /// <summary>
            /// Before the first Update these hold the construction time and zero, so an existing
            /// non-empty file reports a change.
            /// </summary>
            DateTime lastWriteTime = DateTime.Now;
            long length = 0;
        }


        public bool LoadAndRegisterAssets()
        {
            var entryDescriptors = new List<EntryDescriptor>();
            var r = LoadAssetsFromLocalFile(entryDescriptors);
            // Result.Empty counts as success here: only a non-empty result that did not succeed
            // shows the error and skips registration.
            if (r != AsoboMisc.Result.Empty && !r.Succeeded)
            {
                MessageBoxEx.Show("Error reading", "File : " + FilePath + "\r\r\nReason : " + r.Message);
                return false;
            }

            RegisterAssets(entryDescriptors);
            return true;
        }

        public AsoboMisc.IResult LoadAssetsFromLocalFile(List<EntryDescriptor> entryDescriptors)
        {
            // Stays Empty if no later step sets it, and LoadAndRegisterAssets treats that as
            // success.
            AsoboMisc.IResult result = AsoboMisc.Result.Empty;

            try
            {
                var loader = new LocFileLoader(this);
                result = loader.LoadFromFilePath(FilePath);

                // On a load failure the user sees a report dialog, and the change snapshot is not
                // refreshed.
                if (ResultHelper.Failed(result))
                {
                    var form = new AsoboMisc.WpfForms.ReportForm("File load error", "Error loading file " + FilePath, "");
                    form.AddMessage(result.Message);
                    form.AddValidationCommand(new AsoboMisc.WpfForms.FormSimpleCommand() { Text = "Ok", IsDefault = true });
                    form.ShowDialog();
                    return result;
                }

                // Refreshed only after a successful read, so later HasChanged checks compare
                // against the content just loaded.
                hasChangedProof.Update(FilePath);

                // When the loader reports itself dirty, the file must be made editable before it
                // is flagged dirty; if that fails, the whole load fails.
                if (loader.IsDirty)
                {
                    var editResult = PrepareForPerforceEdit(out var reloadRequired);
                    if (editResult != PrepareForPerforceEditResult.Success)
                    {
                        return Result.Failed("Could not prepare file for edit");
                    }
                    else if (reloadRequired)
                    {
                        // A reload was requested, so the file is read again and flagged dirty only
                        // if the fresh content still leaves the loader dirty.
                        result = loader.LoadFromFilePath(FilePath);
                        if (loader.IsDirty)
                        {
                            SetDirty(true);
                        }
                    }
                    else
                    {
                        SetDirty(true);
                    }
                }

                // Descriptors are appended to the caller's list before the UUID check, so on that
                // failure the list is filled but LoadAndRegisterAssets registers none of them.
                loader.EntryDescriptors.ForEach(e => entryDescriptors.Add(e));
                UUID = loader.FileUUID;

                // Keeps only the UUIDs shared by several descriptors; for example, three entries
                // with one UUID add the line "<uuid>: 3 entries" to the reason and fail the load.
                var groupsWithSameUUID = entryDescriptors.GroupBy(entryDescriptor => entryDescriptor.UUID).Where(group => group.Count() > 1).ToList();
                if (groupsWithSameUUID.Any())
                {
                    var reason = "File " + FilePath + " has several entries with the same UUID:\n " + String.Join("\n", groupsWithSameUUID.Select(group => $"{group.Key}: {group.Count()} entries"));
                    return Result.Failed(reason);
                }
            }
            catch (Exception ex)
            {
                // Any exception while loading becomes a failed result instead of propagating.
                result = AsoboMisc.Result.Failed(ex);
            }
            return result;
        }


        /// <summary>
        /// Loads from JSON text instead of disk. Unlike LoadAssetsFromLocalFile, it checks no load
        /// result and no duplicate UUIDs, and it leaves the change snapshot alone. It also marks
        /// the file dirty directly whenever the loader is dirty.
        /// </summary>
        public void LoadAssetsFromString(List<EntryDescriptor> entryDescriptors, string JSonString)
        {
            var loader = new LocFileLoader(this);
            loader.LoadFromFileContent(JSonString);
            loader.EntryDescriptors.ForEach(e => entryDescriptors.Add(e));

            if (loader.IsDirty)
            {
                SetDirty(true);
            }

            UUID = loader.FileUUID;
        }

        /// <summary>
        /// Registers the descriptors with the package first, then builds the node tree. Every
        /// InsertIntoNode call gets the same dictionary of nodes, and FinishInit runs once per node
        /// only after every descriptor has been inserted.
        /// </summary>
        private void RegisterAssets(List<EntryDescriptor> entryDescriptors)
        {
            try
            {
                Package?.AddEntries(entryDescriptors);

                var nodes = new Dictionary<string, EntryNode>();
                foreach (var entryDescriptor in entryDescriptors)
                {
                    entryDescriptor.InsertIntoNode(nodes);
                }

                foreach (var node in nodes.Values)
                {
                    node.FinishInit();
                }
            }
            catch (Exception ex)
            {
                // An exception stops registration part way through; it is shown to the user and
                // not rethrown.
                MessageBoxEx.Show("Error when registering an entry", $"error registering the entry {Name}, locId = {UUID}, from file {Name}, in package {Package.Name}, reason: {ex.Message}");
            }
        }

        /// <summary>
        /// Unregisters every entry currently under this file, then registers the given descriptors.
        /// </summary>
        private void UpdateAssets(List<EntryDescriptor> entryDescriptors)
        {
            var currentEntries = RecursChildEntries().ToList();
            currentEntries.ForEach(e => e.Unregister());

            foreach (var entryDescriptor in entryDescriptors)
            {
                entryDescriptor.Register();
            }
        }

        /// <summary>
        /// Three-way merge: baseAssets is the common reference, otherAssets the outside version,
        /// and the current entries are read from the tree. It returns false with nothing changed
        /// when the user cancels the conflict dialog or leaves any conflict on NoAction. Otherwise
        /// it applies deletions, then updates, then additions, and marks the file dirty.
        /// </summary>
        public bool MergeAssets(Dictionary<Guid,EntryDescriptor> baseAssets, Dictionary<Guid, EntryDescriptor> otherAssets)
        {
            // current assets
            var currentAssets = new Dictionary<Guid, EntryDescriptor>();
            foreach (var entry in RecursChildEntries())
            {
                // Keyed by UUID, so Dictionary.Add throws if two current entries share a UUID.
                currentAssets.Add(entry.UUID, entry);
            }

            
            // Holds the conflicts that need a user decision; when it stays empty, outside changes
            // are applied without a dialog.
            var mergeLog = new List<MergeLogEntry>();

            // has one entry been deleted locally and modified outside of editor ? 
            var entriesDeletedLocally = baseAssets.Values.Where(e => !currentAssets.ContainsKey(e.UUID)).ToList(); // entries in base, not in current
            foreach(var entryDeletedLocally in entriesDeletedLocally)
            {
                // check in otherAssets
                if(!otherAssets.TryGetValue(entryDeletedLocally.UUID, out var entryModifiedOutsideOfEditor))
                {
                    // check if an entry with same name exists in otherAssets
                    entryModifiedOutsideOfEditor = otherAssets.Values.FirstOrDefault(a=>a.Name.Equals(entryDeletedLocally.Name));
                }

                // An outside entry, found by UUID or else by Name, that differs from the base
                // version is a conflict. An unchanged outside entry lets the local deletion stand
                // silently.
                if (entryModifiedOutsideOfEditor != null)            
                {
                    if (!entryModifiedOutsideOfEditor.Equals(entryDeletedLocally))
                    {
                        mergeLog.Add(new MergeLogEntry(entryDeletedLocally, entryModifiedOutsideOfEditor, EMergeStatus.EntryDeleted, EMergeStatus.EntryModified, "deleted entry " + entryDeletedLocally.Name + " was modified outside of editor"));
                    }
                }

            }

            // has one entry been added locally and also added outside of editor ?
            var entriesAddedLocally = currentAssets.Where(kvp => !baseAssets.ContainsKey(kvp.Key)).Select(kvp => kvp.Value).ToList();  // entries in current, not in base
            foreach(var entryAddedLocally in entriesAddedLocally)
            {
                // Locally added entries have UUIDs unknown to base, so outside duplicates are
                // matched by Name only, and an equal outside entry is not reported.
                var entryAddedOutsideOfEditor = otherAssets.Values.FirstOrDefault(a=>a.Name.Equals(entryAddedLocally.Name));
                if (entryAddedOutsideOfEditor != null)
                {
                    if (!entryAddedOutsideOfEditor.Equals(entryAddedLocally))
                    {
                        mergeLog.Add(new MergeLogEntry(entryAddedLocally, entryAddedOutsideOfEditor, EMergeStatus.EntryAdded, EMergeStatus.EntryAdded, "added entry " + entryAddedLocally.Name + " was also added outside of editor"));
                    }
                }
            }


            // has current assets been modified by an external entity ?
            foreach (var currentEntryKvp in currentAssets)
            {
                var currentEntry = currentEntryKvp.Value;

                if (baseAssets.TryGetValue(currentEntryKvp.Key, out var baseEntry))
                {
                    // Only entries changed locally since base are checked against the outside
                    // version.
                    if (!currentEntry.Equals(baseEntry))  // entry has been modified locally ...
                    {
                        var noRenameConflict = true;

                        // is its name the same ?
                        if(!currentEntry.Name.Equals(baseEntry.Name))
                        {
                            // is there an entry with the same name outside of editor ?
                            var otherEntryDescriptorWithSameName = otherAssets.Values.FirstOrDefault(a => a.Name.Equals(currentEntry.Name));
                            if (otherEntryDescriptorWithSameName != null)
                            {
                                // is it a different entry ?
                                if (!entriesDeletedLocally.Any(e=>e.UUID == otherEntryDescriptorWithSameName.UUID))
                                {
                                   // it is not the same entry !!
                                   mergeLog.Add(new MergeLogEntry(currentEntry, otherEntryDescriptorWithSameName, EMergeStatus.EntryRenamed, EMergeStatus.EntryExists, $"entry {currentEntry.Name} was renamed locally, but an entry with the same name (id:{otherEntryDescriptorWithSameName.UUID})exists outside of editor"));
                                    noRenameConflict = false;
                                }
                            }
                        }

                        if (noRenameConflict)
                        {
                            //modifed ?
                            if (!otherAssets.TryGetValue(currentEntry.UUID, out var entryModifiedOutsideOfEditor))
                            {
                                // deleted
                                mergeLog.Add(new MergeLogEntry(currentEntry, EMergeStatus.EntryModified, EMergeStatus.EntryDeleted, "entry " + currentEntry.Name + " was modified locally, but deleted outside of editor"));
                            }
                            else
                            {
                                // Compared with base rather than with the local entry: a
                                // difference means the outside version changed too, so both sides
                                // edited it.
                                if (!entryModifiedOutsideOfEditor.Equals(baseEntry))  
                                {
                                    // modified !
                                    mergeLog.Add(new MergeLogEntry(currentEntry, entryModifiedOutsideOfEditor, EMergeStatus.EntryModified, EMergeStatus.EntryModified, "entry " + currentEntry.Name + " was modified locally, but also modified outside of editor"));
                                }
                            }
                        }
                    }
                }
            }

            // has one base entry been deleted outside of editor ?
            var entriesDeletedOutsideOfEditor = baseAssets.Keys.Where(uuid => !otherAssets.ContainsKey(uuid)).Select( uuid=>{
                // Maps each UUID missing outside to the descriptor registered in the package; an
                // unknown UUID yields null.
                if(Package.EntryDescriptorsByUUID.TryGetValue(uuid, out var e))
                {
                    return e;
                }
                return null;
            }    ).ToList();

            // changed assets
            var entriesToBeUpdated = new Dictionary<EntryDescriptor, EntryDescriptor>();

            // new assets
            var entriesToBeAdded = new List<EntryDescriptor>();

            // Sorts the outside entries. Those changed since base and still present locally are
            // scheduled to overwrite the local entry, and those not in base are new. Changed
            // entries that were deleted locally are left to the conflict handling above, and
            // unchanged ones are ignored.
            foreach (var kvp in otherAssets)
            {
                var otherEntry = kvp.Value;

                if (baseAssets.TryGetValue(kvp.Key, out var baseEntry))
                {
                    if (!otherEntry.Equals(baseEntry))
                    {
                        // has current assets been modified by an external entity ?
                        if (!currentAssets.TryGetValue(kvp.Key, out var currentEntry))
                        {
                         // deleted locally
                        }
                        else
                        {
                            // This also schedules entries modified on both sides; a KeepLocalEntry
                            // decision removes them again below.
                            entriesToBeUpdated.Add(currentEntry, otherEntry);
                        }
                    }
                }
                else
                {
                    // this is a new asset
                    entriesToBeAdded.Add(otherEntry);
                }
            }



            if(mergeLog.Any())
            {
                var form = new FileMergeView(mergeLog);
                bool? result = form.ShowDialog();

                // Cancel returns before anything is applied.
                if(result==false)  // press cancel
                {
                    return false;
                }

                // check for NoAction, may happen if user pressed Ok instead of Apply
                if (mergeLog.Where(l => l.MergeAction == EMergeAction.NoAction).Any()) // at least one NoAction ?
                {
                    return false;
                }

                // update assets according to decisions

                foreach (var logEntry in mergeLog)
                {                
                    // LocalStatus decides which pending list the user's MergeAction adjusts, and
                    // for modified entries OutsideStatus does too. Renamed entries have no case
                    // here, so their log entries change nothing.
                    switch(logEntry.LocalStatus)
                    {
                        // entries added locally and also added outside
                        case EMergeStatus.EntryAdded: 
                            // The outside twin has a UUID unknown to base, so it was queued as
                            // new. It is dropped here, and with KeepOutsideEntry its content is
                            // copied onto the local entry instead.
                            entriesToBeAdded.Remove(logEntry.OtherEntry);
                            if(logEntry.MergeAction == EMergeAction.KeepOutsideEntry)
                            {
                                entriesToBeUpdated.Add(logEntry.Entry, logEntry.OtherEntry);
                            }
                            break;
                        // entries deleted locally but modified outside : update the file content if needed 
                        case EMergeStatus.EntryDeleted: 
                            // The outside version is added; one matched by name with a new
                            // UUID is already there as a new asset. It is cloned before
                            // registering at the end.
                            if(logEntry.MergeAction == EMergeAction.KeepOutsideEntry && !entriesToBeAdded.Contains(logEntry.OtherEntry))
                            {
                                entriesToBeAdded.Add(logEntry.OtherEntry);
                            }
                            break;
                        // entries modified locally but deleted or modified outside  
                        case EMergeStatus.EntryModified: 
                            switch(logEntry.OutsideStatus)
                            {
                                // deleted outside : dont try to delete the registered entry
                                case EMergeStatus.EntryDeleted:
                                    if(logEntry.MergeAction == EMergeAction.KeepLocalEntry)
                                    {
                                        // Keeping the local entry removes it from the deletion
                                        // list, so it stays registered.
                                        entriesDeletedOutsideOfEditor.Remove(logEntry.Entry);                                        
                                    }
                                    break;
                              // modified outside : remove it from entityToBeUpdated so dont overwrite the local values
                                case EMergeStatus.EntryModified:
                                    if(logEntry.MergeAction == EMergeAction.KeepLocalEntry)
                                    {
                                        // Keeping the local entry drops the scheduled overwrite,
                                        // so the local values stay.
                                        entriesToBeUpdated.Remove(logEntry.Entry);
                                    }
                                    break;
                            }
                            break;
                    }
                }
            }
            // Reached whenever the merge is applied, whether or not anything actually changes.
            SetDirty(true);


            // deleted assets
            foreach (var entry in entriesDeletedOutsideOfEditor)
            {
                // Null where the UUID had no registered descriptor in the package.
                entry?.Unregister();
            }

            // updated assets
            foreach (var kvp in entriesToBeUpdated)
            {
                var entry = kvp.Key;
                var otherEntry = kvp.Value;

                // Overwrites the local entry in place with the outside values, then inserts it
                // into the node tree again.
                entry.CopyFrom(otherEntry);
                entry.InsertIntoNode();
            }

            // new assets
            foreach (var entry in entriesToBeAdded)
            {
                // Each added entry is cloned and assigned to this file before registering, so the
                // descriptors from otherAssets are not themselves placed in the tree.
                var addedEntry = entry.Clone();
                addedEntry.LocFile = this;
                addedEntry.Register();
            }

            return true;
        }

        public bool WriteAssets()
        {
            // Collects every entry under the top-level nodes, then narrows the project languages
            // to those with text in at least one entry. For example, with project languages de-DE,
            // en-US and fr-FR and entries holding only en-US and fr-FR text, languagesNotInFile
            // ends as [de-DE], and en-US and fr-FR are written.
            var entries = ChildNodes.SelectMany(n => n.RecursChildEntries()).ToList();
            var languagesNotInFile = new List<LanguageDescription>(Project.ProjectLanguages);
            foreach(var entry in entries)
            {
                var languages = new List<LanguageDescription>();
                foreach(var language in languagesNotInFile)
                {
                    // Only languages not yet found are tested, so each language is checked only up
                    // to the first entry that has it.
                    if(!entry.Languages[language].IsEmpty)
                    {
                        languages.Add(language);
                    }
                }

                languages.ForEach(l=>languagesNotInFile.Remove(l));
                if(!languagesNotInFile.Any())  // optimization: all languages are used
                {
                    // Stops scanning once every project language has been found.
                    break;
                }
            }

            var languagesToWrite = Project.ProjectLanguages.Except(languagesNotInFile).ToList();
            // sort languaguages according to iso codes
            languagesToWrite = languagesToWrite.OrderBy(x=>x.IsoCode,new NaturalStringComparer()).ToList();

            var filteredEntries = entries.OrderBy(x => x.Name, new NaturalStringComparer()).ToList();

            // A failed preparation is reported, but the write still goes ahead.
            AsoboMisc.FileHelper.PrepareForFileSave(FilePath).ReportIfFailed();

            try
            {
                var file = new LocalisationFile();
                file.Version = CurrentFileVersion;
                file.UUID = UUID.ToString();
                file.Languages = new List<string>();
                file.Languages.AddRange(languagesToWrite.Select(x => x.IsoCode));
                file.Strings = new NaturalSortedDictionary<LocalisationString>();

                foreach (var entry in filteredEntries)
                {
                    // Entries are added in the name order of filteredEntries, keyed by their UUID
                    // text.
                    file.Strings.Add($"{entry.UUID}", entry.ToModel());
                }

                var jsonFile = new LocalisationFileRoot();
                jsonFile.LocalisationFile = file;
                string serializedFile = JsonUtils.Serialize(jsonFile);

                // The file is written only after the whole model has been serialized, so a
                // serialization exception leaves the file on disk as it was.
                File.WriteAllText(FilePath, serializedFile);
                SetDirty(false);
                filteredEntries.ForEach(entry => entry.SetDirty(false));
                // Refreshing the snapshot after saving keeps this editor's own write from being
                // taken as an outside change.
                hasChangedProof.Update(FilePath);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Only access-denied failures are caught: the file is marked dirty and false is
                // returned. Any other exception propagates.
                MessageBoxEx.Show("error", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                SetDirty(true);
                return false;
            }

            return true;
        }

        public override IEnumerable<EntryNode> RecursChildNodes()
        {
            // Flattens the tree lazily: each top-level child yields its own recursive sequence in
            // turn.
            foreach (var node in ChildNodes.SelectMany(childNode => childNode.RecursChildNodes()))
                yield return node;
        }

        public void ExportToExcel()
        {
            // Exports every entry under this file through the project's ExcelExporter.
            new ExcelExporter(Project).Export(RecursChildEntries());
        }

        public void ImportJSonFile()
        {
           new JSonImporter(Project).ImportFromJSonFile(this);
        }

        public void ImportAirportFiles()
        {
            // Runs the airport import inside Progress.Run, passing its argument t on to the
            // importer; a failed result is reported after the run finishes.
            var r = AsoboMisc.WPF.Progress.Run((t) =>
            {
                return new AirportImporter().Import(t, this);
            });

            r.ReportIfFailed();
        }

    }
}
