/*
 * Sets or removes one named tag on several entries as a single undoable step. Do opens a batch
 * notification on the project and requires every entry to accept being marked dirty. For each
 * entry whose tag value actually changes, it stores a clone as a snapshot, then writes or removes
 * the tag, stamps the modification and raises a Tags change. Undo copies each snapshot back into
 * its entry, reinserts the entry into its node and marks its file dirty. Both methods save the
 * project when force sync is enabled.
 */
using AsoboMisc.Undo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlnoBex.Models
{
    public class ChangeEntriesTagValueAction : IAction
    {
        string _TagName;
        /// <summary>
        /// Keyed by entry UUID. Add throws if two entries share a UUID.
        /// </summary>
        Dictionary<Guid, EntryDescriptor> _EntryDescriptors = new Dictionary<Guid, EntryDescriptor>();
        /// <summary>
        /// Snapshots taken before the change, keyed like _EntryDescriptors. Only entries whose tag
        /// value differed get one.
        /// </summary>
        Dictionary<Guid, EntryDescriptor> _EntriesAndAlternates = new Dictionary<Guid, EntryDescriptor>();
        /// <summary>
        /// A null value means the tag is removed instead of set.
        /// </summary>
        string _NewValue;

        public ChangeEntriesTagValueAction(IEnumerable<EntryDescriptor> entries, string tagName, string newTagValue)
        {
            _TagName = tagName;
            _NewValue = newTagValue;

            foreach (var entry in entries)
                _EntryDescriptors.Add(entry.UUID, entry);
        }

        #region IAction Members

        bool IAction.Do()
        {
            var firstEntry = _EntryDescriptors.FirstOrDefault();
            var project = firstEntry.Value?.Project;

            // With no entries, FirstOrDefault yields a pair whose Value is null, so the project is
            // null and Do reports success without doing anything.
            if (project == null)
                return true;

            // The batch notification opened here is closed before saving, or on a refusal.
            project.RaiseBatchAction(true);

            //check if all entries files can be updated
            foreach (var kv in _EntryDescriptors)
            {
                if (kv.Value.SetDirty(true) == false)
                {
                    // Closes the batch notification before refusing, so it is not left open.
                    project.RaiseBatchAction(false);
                    return false;
                }
            }

            // Store old values
            foreach (var kv in _EntryDescriptors)
            {
                var entry = kv.Value;
                string val;
                // When the tag is missing, val stays null. Removing a tag (null new value) from an
                // entry that lacks it therefore counts as no change and is skipped.
                entry.Tags.TryGetValue(_TagName, out val);
                if(string.Equals(_NewValue, val)) continue;

                // The clone is taken before the tags are touched, so the snapshot keeps the old
                // tag set.
                var swappedEntry = entry.Clone();
                // The indexer overwrites, so a repeated Do replaces an older snapshot instead of
                // throwing.
                _EntriesAndAlternates[kv.Key] = swappedEntry;
                if (_NewValue == null)
                {
                    entry.Tags.Remove(_TagName);
                }
                else
                {
                    entry.Tags[_TagName] = _NewValue;
                }
                entry.SetLastModificationDateAndAuthor();
                // Raised by hand because the tag dictionary is changed in place rather than
                // replaced.
                entry.RaisePropertyChanged(nameof(entry.Tags));
            }

            project.RaiseBatchAction(false);

            if (project != null && project.ForceSyncEnabled)
                project.Save();

            return true;
        }

        bool IAction.Undo()
        {
            // With no entries the project is null, and the save is skipped.
            var project = _EntryDescriptors.FirstOrDefault().Value?.Project;

            // Only the entries that Do changed have a snapshot to restore.
            foreach (var kv in _EntriesAndAlternates)
            {
                var entry = _EntryDescriptors[kv.Key];
                // Restores the whole entry state held in the snapshot, not just the tag.
                entry.CopyFrom(kv.Value);
                entry.InsertIntoNode();
                entry.LocFile.SetDirty(true);
            }

            if (project != null && project.ForceSyncEnabled)
                project.Save();

            return true;
        }

        string IAction.Name
        {
            get { return "Change entries tags "; }
        }
        #endregion
    }
}
