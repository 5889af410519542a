/*
 * Applies one value to several entry language infos as a single undoable step, through a swap
 * delegate supplied by the caller. The dictionary holds, for each info, the value that the next
 * call will write. Do writes that value and stores the value it replaced, so Undo simply runs Do
 * again to swap back. The project is saved afterwards when force sync is enabled.
 */
using AsoboMisc.Undo;
using System.Collections.Generic;
using System.Linq;

namespace AlnoBex.Models
{
    public class ChangeEntriesLanguageValueAction<T> : IAction
    {
        /// <summary>
        /// The delegate must write newValue into the info and hand back the value it replaced,
        /// because that value is what the next Do writes.
        /// </summary>
        public delegate void SwapValuesDelegate(EntryLanguageInfo entryLanguageInfo, T newValue, out T oldValue);

        SwapValuesDelegate _SwapValues;
        /// <summary>
        /// Maps each info to the value it will receive on the next Do, which after a Do is its
        /// previous value.
        /// </summary>
        Dictionary<EntryLanguageInfo, T> _AltEntriesValues;

        public ChangeEntriesLanguageValueAction(SwapValuesDelegate swapValues, IEnumerable<EntryLanguageInfo> languageInfos, T newValue)
        {
            _SwapValues = swapValues;
            // Keyed by reference, because infos of different entries with equal texts and statuses
            // compare equal. ToDictionary throws if the same info appears twice.
            _AltEntriesValues = languageInfos.ToDictionary(l => l, l => newValue, new AsoboMisc.ObjectReferenceEqualityComparer<EntryLanguageInfo>());
        }

        #region IAction Members

        bool IAction.Do()
        {
            //check if all entries files can be updated
            foreach (var langInfo in _AltEntriesValues.Keys)
            {
                // If any info cannot be marked dirty, the action stops and reports failure before
                // any value is swapped.
                if (langInfo.SetDirty() == false)
                {
                    return false;
                }
            }
            //// Store old values
            foreach (var key in _AltEntriesValues.Keys.ToList())
            {
                T old;
                _SwapValues(key, _AltEntriesValues[key], out old);
                // Replacing values while looping is possible only because the loop walks a ToList
                // copy of the keys. Changing the dictionary while enumerating Keys directly would
                // throw.
                _AltEntriesValues[key] = old;
            }

            // The project is read from the first info, and is taken to be the project for the
            // whole batch.
            var project = _AltEntriesValues.First().Key?.Project;
            if (project != null && project.ForceSyncEnabled)
                project.Save();

            return true;
        }

        bool IAction.Undo()
        {
            return ((IAction)this).Do();
        }

        string IAction.Name
        {
            get { return "Change entries values "; }
        }
        #endregion
    }
}
