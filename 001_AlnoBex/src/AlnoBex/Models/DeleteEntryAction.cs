/*
 * Unregisters an entry as an undoable step, and registers it again on Undo. Each direction saves
 * the project when force sync is enabled and the entry is dirty.
 */
using AsoboMisc.Undo;

namespace AlnoBex.Models
{
    public class DeleteEntryAction : IAction
    {
        EntryDescriptor _EntryDescriptor;

        public DeleteEntryAction(EntryDescriptor entryDescriptor)
        {
            _EntryDescriptor = entryDescriptor;
        }

        #region IAction Members
        bool IAction.Do()
        {
            _EntryDescriptor.Unregister();

            if (_EntryDescriptor.Project.ForceSyncEnabled && _EntryDescriptor.IsDirty)
                _EntryDescriptor.Project.Save();

            return true;
        }

        bool IAction.Undo()
        {
            // Passes false here, whereas CreateEntryAction.Do passes true.
            _EntryDescriptor.RegisterEntry(false);

            if (_EntryDescriptor.Project.ForceSyncEnabled && _EntryDescriptor.IsDirty)
                _EntryDescriptor.Project.Save();

            return true;
        }

        string IAction.Name
        {
            get { return "Delete Entry " + _EntryDescriptor.Name; }
        }
        #endregion
    }
}
