/*
 * Applies one value to several entries as a single undoable step, through a swap delegate supplied
 * by the caller. Do clones each entry as a snapshot before the delegate writes the new value, then
 * stamps the modification and marks the entry dirty. Undo copies every snapshot back, reinserts
 * the entry into its node and marks its file dirty. Both methods save the project when force sync
 * is enabled.
 */
using AsoboMisc.Undo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlnoBex.Models
{
    public class ChangeEntriesValueAction<T> : IAction
    {
        public delegate void SwapValuesDelegate(EntryDescriptor entryDescriptor, T newValue, out T oldValue);

        SwapValuesDelegate _SwapValues;
        /// <summary>
        /// Keyed by entry UUID. Add throws on a duplicate UUID.
        /// </summary>
        Dictionary<Guid, EntryDescriptor> _EntryDescriptors = new Dictionary<Guid, EntryDescriptor>();
        /// <summary>
        /// Full clones taken by Do before the change. Undo reads one for every entry.
        /// </summary>
        Dictionary<Guid, EntryDescriptor> _EntriesAndAlternates = new Dictionary<Guid, EntryDescriptor>();
        T _NewValue;

        public ChangeEntriesValueAction(SwapValuesDelegate swapValues, IEnumerable<EntryDescriptor> entries, T newValue)
        {
            _SwapValues = swapValues;
            _NewValue = newValue;
            foreach (var entry in entries)
                _EntryDescriptors.Add(entry.UUID, entry);
        }

        #region IAction Members

        bool IAction.Do()
        {
            var project = _EntryDescriptors.FirstOrDefault().Value?.Project;

            // Store old values
            foreach (var kv in _EntryDescriptors)
            {
                var swappedEntry = kv.Value.Clone();
                // The indexer overwrites, so a Do after an Undo takes fresh snapshots.
                _EntriesAndAlternates[kv.Key] = swappedEntry;
                // The old value from the delegate is discarded because the clone already holds it.
                _SwapValues(kv.Value, _NewValue, out _);
                kv.Value.SetLastModificationDateAndAuthor();

                kv.Value.SetDirty(true);
            }

            if (project != null && project.ForceSyncEnabled)
                project.Save();

            return true;
        }

        bool IAction.Undo()
        {
            var project = _EntryDescriptors.FirstOrDefault().Value?.Project;

            foreach (var kv in _EntryDescriptors)
            {
                // Undo depends on Do having run first, because every entry needs a snapshot here.
                var oldEntry = _EntriesAndAlternates[kv.Key];
                kv.Value.CopyFrom(oldEntry);
                kv.Value.InsertIntoNode();
                kv.Value.LocFile.SetDirty(true);
            }

            if (project != null && project.ForceSyncEnabled)
                project.Save();

            return true;
        }

        string IAction.Name
        {
            get { return "Change entries values "; }
        }
        #endregion
    }
}
