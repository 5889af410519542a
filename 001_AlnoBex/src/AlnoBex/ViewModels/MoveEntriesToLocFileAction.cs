using AsoboMisc.Undo;
using AlnoBex.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AlnoBex.ViewModels
{
	public class MoveEntriesToLocFileAction : IAction
	{
		Dictionary<EntryDescriptor, LocFileViewModel> _AlternateLocFiles;
		LocFileViewModel _DestinationLocFile;

		public MoveEntriesToLocFileAction(LocFileViewModel destinationLocFile, IEnumerable<EntryDescriptor> entriesToMove) 
		{
			_DestinationLocFile = destinationLocFile;
			// Entries already in the destination are skipped. Each value is the file the entry
			// goes to on the next call. Keyed by reference, because an entry's hash changes when the
			// move stamps it.
			_AlternateLocFiles = entriesToMove.Where(e => e.LocFile != destinationLocFile).ToDictionary(e => e, e => destinationLocFile, new AsoboMisc.ObjectReferenceEqualityComparer<EntryDescriptor>());
		}

		bool IAction.Do()
		{
			return DoTheMove(false);            
		}

		private bool DoTheMove(bool isUndo)
		{
			foreach (var pair in _AlternateLocFiles)
			{
				// Every entry and target file is marked dirty before any entry moves. A refusal
				// returns false before anything is moved.
				if (!pair.Key.SetDirty(true)) return false;
				if (!pair.Value.SetDirty(true)) return false;
			}

			foreach (var entry in _AlternateLocFiles.Keys.ToList())
			{
				var currentLocFile = entry.LocFile;
				entry.Unregister();

				var targetedLocFile = _AlternateLocFiles[entry];
				entry.LocFile = targetedLocFile;
				entry.RegisterEntry(!isUndo);

				// Keeps the file the entry just left, so the next call moves it back. One method
				// serves both undo and redo.
				_AlternateLocFiles[entry] = currentLocFile;
			}
			return true;
		}

		bool IAction.Undo()
		{
			return DoTheMove(true);
		}

		string IAction.Name => $"Move Entries To Loc File {_DestinationLocFile.Name}";
	}
}
