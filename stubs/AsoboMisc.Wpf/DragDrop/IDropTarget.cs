// Replacement for AsoboMisc.DragDrop.IDropTarget, IDropInfo and RelativeInsertPosition (internal
// library): what a drop target implements and what it is told about a drag. No drag-and-drop engine
// comes with them.
using System;
using System.Windows;

namespace AsoboMisc.DragDrop
{
    public interface IDropTarget
    {
        /// <summary>Called while dragging over the target: set Effects and DropTargetAdorner.</summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>Where the pointer is, relative to the item under it.</summary>
        RelativeInsertPosition InsertPosition { get; }

        /// <summary>One of the DropTargetAdorners types.</summary>
        Type DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }
    }

    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4,
    }
}
