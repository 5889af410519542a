// Replacement for AsoboMisc.DragDrop.DefaultDropHandler (internal library): the default answer to
// "can this drag be dropped here".
namespace AsoboMisc.DragDrop
{
    public static class DefaultDropHandler
    {
        /// <summary>True when there is a drag to accept. IDropInfo carries neither the dragged data nor
        /// the target item (the app reads neither), so there is nothing more to check.</summary>
        public static bool CanAcceptData(IDropInfo dropInfo)
        {
            return dropInfo != null;
        }
    }
}
