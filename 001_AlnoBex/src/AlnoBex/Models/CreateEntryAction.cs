/*
 * Registers an entry as an undoable step, and unregisters it on Undo. Each direction saves the
 * project when force sync is enabled and the entry is dirty.
 */
using AsoboMisc.Undo;

namespace AlnoBex.Models
{
    public class CreateEntryAction : IAction
    {
        EntryDescriptor _EntryDescriptor;

        public CreateEntryAction(EntryDescriptor entryDescriptor)
        {
            _EntryDescriptor = entryDescriptor;
        }

        #region IAction Members
        bool IAction.Do()
        {
            // Passes true here, whereas DeleteEntryAction.Undo passes false when it registers an
            // entry again.
            _EntryDescriptor.RegisterEntry(true);

            if (_EntryDescriptor.Project.ForceSyncEnabled && _EntryDescriptor.IsDirty)
                _EntryDescriptor.Project.Save();

            return true;
        }

        bool IAction.Undo()
        {
            _EntryDescriptor.Unregister();

            if (_EntryDescriptor.Project.ForceSyncEnabled && _EntryDescriptor.IsDirty)
                _EntryDescriptor.Project.Save();

            return true;
        }

        string IAction.Name
        {
            get { return "Create Entry " + _EntryDescriptor.Name; }
        }
        #endregion
    }
}
