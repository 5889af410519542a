// Replacement for AsoboMisc.Undo.IAction (internal library): an undoable action for UndoManager.
namespace AsoboMisc.Undo
{
    public interface IAction
    {
        /// <summary>Performs (or performs again) the action; false when nothing was done.</summary>
        bool Do();

        bool Undo();

        string Name { get; }
    }
}
