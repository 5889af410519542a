// Replacement for AsoboMisc.Undo.UndoManager (internal library): undo and redo stacks of steps, each
// step one action or several merged ones, with MergeContext grouping the actions recorded while it is
// open into one step.
using System;
using System.Collections.Generic;

namespace AsoboMisc.Undo
{
    public class UndoManager
    {
        private readonly int _MaxSteps;
        private readonly LinkedList<Step> _UndoSteps = new LinkedList<Step>(); // Last = most recent
        private readonly Stack<Step> _RedoSteps = new Stack<Step>();

        /// <summary>maxSteps: how many undo steps are kept, the oldest dropped first; 0 keeps all.</summary>
        public UndoManager(int maxSteps)
        {
            _MaxSteps = Math.Max(0, maxSteps);
        }

        public bool CanUndo => _UndoSteps.Count > 0;
        public bool CanRedo => _RedoSteps.Count > 0;

        /// <summary>
        /// Runs the action's Do and, when it returns true, records it: merged into the last step when
        /// mergeWithPrevious, or when a MergeContext is open and already recorded that step.
        /// Returns Do's result.
        /// </summary>
        public bool AskFor(IAction action, bool mergeWithPrevious = false)
        {
            if (!action.Do()) return false;
            Record(action, mergeWithPrevious, MergeContext.CurrentGroup);
            return true;
        }

        /// <summary>As AskFor, grouping the action with those recorded under the same merge context.</summary>
        public bool AskFor(IAction action, MergeContext mergeContext)
        {
            if (!action.Do()) return false;
            Record(action, false, mergeContext?.Group ?? MergeContext.CurrentGroup);
            return true;
        }

        /// <summary>Records an action whose effect is already applied; Do is not run.</summary>
        public bool RecordExecutedAction(IAction action, bool mergeWithPrevious = false)
        {
            Record(action, mergeWithPrevious, MergeContext.CurrentGroup);
            return true;
        }

        /// <summary>Undoes the last step, its actions in reverse order; false when there is none or an action failed.</summary>
        public bool Undo()
        {
            if (_UndoSteps.Count == 0) return false;
            Step step = _UndoSteps.Last.Value;
            _UndoSteps.RemoveLast();
            bool ok = true;
            for (int i = step.Actions.Count - 1; i >= 0; i--)
            {
                ok &= step.Actions[i].Undo();
            }
            _RedoSteps.Push(step);
            return ok;
        }

        /// <summary>Does again the last undone step, its actions in their first order.</summary>
        public bool Redo()
        {
            if (_RedoSteps.Count == 0) return false;
            Step step = _RedoSteps.Pop();
            bool ok = true;
            foreach (IAction action in step.Actions)
            {
                ok &= action.Do();
            }
            _UndoSteps.AddLast(step);
            return ok;
        }

        private void Record(IAction action, bool mergeWithPrevious, object group)
        {
            _RedoSteps.Clear();
            Step last = _UndoSteps.Last?.Value;
            if (last != null && (mergeWithPrevious || (group != null && ReferenceEquals(last.Group, group))))
            {
                last.Actions.Add(action);
                return;
            }
            var step = new Step { Group = group };
            step.Actions.Add(action);
            _UndoSteps.AddLast(step);
            while (_MaxSteps > 0 && _UndoSteps.Count > _MaxSteps)
            {
                _UndoSteps.RemoveFirst();
            }
        }

        private class Step
        {
            public object Group;
            public readonly List<IAction> Actions = new List<IAction>();
        }

        /// <summary>
        /// While one is open (from construction to Dispose), every action recorded by any UndoManager
        /// joins one undo step. Nested contexts join the outermost one's step.
        ///
        /// Design: the open contexts are counted process-wide (not per thread: the importers open a
        /// context on their own thread and record through Dispatcher.Invoke on the UI thread). The
        /// outermost context creates a group token; a manager merges an action into its last step when
        /// that step carries the current token. A context is closed by the base Dispose, and also by
        /// IDisposable.Dispose, which a using block calls: it runs the (possibly overridden) public
        /// Dispose first and then closes the context. So a derived context whose Dispose override does
        /// not call base.Dispose (Project.UndoBatchContext) still closes at the end of its using block.
        /// Closing twice has no effect.
        /// </summary>
        public class MergeContext : IDisposable
        {
            private static readonly object s_Lock = new object();
            private static int s_OpenCount;
            private static object s_CurrentGroup;

            private bool _Closed;

            public MergeContext()
            {
                lock (s_Lock)
                {
                    if (s_OpenCount == 0)
                    {
                        s_CurrentGroup = new object();
                    }
                    s_OpenCount++;
                    Group = s_CurrentGroup;
                }
            }

            /// <summary>The token of the step this context groups into; stays valid after Dispose.</summary>
            internal object Group { get; }

            /// <summary>The token of the outermost open context, or null when none is open.</summary>
            internal static object CurrentGroup
            {
                get { lock (s_Lock) { return s_CurrentGroup; } }
            }

            public virtual void Dispose()
            {
                Close();
            }

            void IDisposable.Dispose()
            {
                Dispose();
                Close();
            }

            private void Close()
            {
                lock (s_Lock)
                {
                    if (_Closed) return;
                    _Closed = true;
                    s_OpenCount--;
                    if (s_OpenCount == 0)
                    {
                        s_CurrentGroup = null;
                    }
                }
            }
        }
    }
}
