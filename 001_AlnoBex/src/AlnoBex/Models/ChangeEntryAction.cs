/*
 * Replaces one entry's whole content with that of another descriptor as an undoable swap. The
 * constructor stamps the source descriptor and flags translations when the default-language text
 * changes. Do keeps a clone of the target's current content, then copies the source into the
 * target. Because of that, calling Do again (as Undo does) restores the previous content.
 */
using AsoboMisc.Undo;

namespace AlnoBex.Models
{
    public class ChangeEntryAction : IAction
    {
        EntryDescriptor _TargetEntry;
        EntryDescriptor _UpdateFromEntry;

        public ChangeEntryAction(EntryDescriptor targetEntry, EntryDescriptor updateFromEntry)
        {
            _TargetEntry = targetEntry;
            _UpdateFromEntry = updateFromEntry;
            // Stamped once here, so repeating Do after Undo keeps the same timestamp.
            _UpdateFromEntry.SetLastModificationDateAndAuthor();

            { // Check if we need to flag the translation as old
                // If only modifying translations, we don't need to flag the translation as old
                var defaultLangDesc = targetEntry.Project.DefaultLanguage;
                var newDefaultLangText = _UpdateFromEntry.Languages[defaultLangDesc].Text;
                var curDefaultLangText = targetEntry.Languages[defaultLangDesc].Text;
                // Only a change to the default-language text flags translations. For example,
                // editing only a French text leaves both default texts equal, so no flag is set.
                if(!string.Equals(newDefaultLangText, curDefaultLangText))
                {
                    _UpdateFromEntry.SetTranslationNeeded();
                }
            }
        }

        #region IAction Members
        bool IAction.Do()
        {
            var swap = _UpdateFromEntry;
            // The target's current state becomes the source for the next call, which is what lets
            // Undo reuse Do.
            _UpdateFromEntry = _TargetEntry.Clone();
            _TargetEntry.CopyFrom(swap);
            _TargetEntry.SetDirty(true);
            _TargetEntry.InsertIntoNode();
            // Marks both the entry and its file dirty, so the file is included in the next save.
            _TargetEntry.LocFile.SetDirty(true);

            // Saves only when force sync is on and the entry is still dirty after the swap.
            if (_TargetEntry.Project.ForceSyncEnabled && _TargetEntry.IsDirty)
                _TargetEntry.Project.Save();

            return true;
        }

        bool IAction.Undo()
        {
            return ((IAction)this).Do();
        }

        string IAction.Name
        {
            get { return "Edit Entry " + _TargetEntry.Name; }
        }
        #endregion
    }
}
