// Replacement for AsoboMisc.DragDrop.DropTargetAdorners (internal library): the two kinds of drop
// marker a target can ask for, named by type.
using System;
using System.Windows;
using System.Windows.Documents;

namespace AsoboMisc.DragDrop
{
    public static class DropTargetAdorners
    {
        /// <summary>The target item is highlighted: the drop goes into it.</summary>
        public static Type Highlight => typeof(DropTargetHighlightAdorner);

        /// <summary>An insertion line is shown: the drop goes before or after the target item.</summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    internal sealed class DropTargetHighlightAdorner : Adorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }
    }

    internal sealed class DropTargetInsertionAdorner : Adorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }
    }
}
