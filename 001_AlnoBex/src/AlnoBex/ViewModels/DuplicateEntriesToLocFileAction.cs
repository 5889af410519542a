/*
 * Undoable copy of entries into a destination localization file. The constructor clones each given
 * entry once, points the clone at the destination and gives it a fresh UUID, so Do and Undo keep
 * working on the same clones and UUIDs across undo and redo. Do marks the destination and each
 * clone dirty, then registers the clone. Undo marks them dirty and unregisters them. Both stop and
 * return false as soon as a SetDirty call fails.
 */
using AsoboMisc.Undo;
using AlnoBex.Models;
using System;
using System.Collections.Generic;

namespace AlnoBex.ViewModels
{
	public class DuplicateEntriesToLocFileAction : IAction
	{
		LocFileViewModel _DestinationLocFile;
		List<EntryDescriptor> _DuplicatedEntries = new List<EntryDescriptor>();

		public DuplicateEntriesToLocFileAction(LocFileViewModel destinationLocFile, IEnumerable<EntryDescriptor> entriesToDuplicate)
		{
			_DestinationLocFile = destinationLocFile;
			foreach (var entry in entriesToDuplicate)
			{
				var duplicatedEntry = entry.Clone();
				duplicatedEntry.LocFile = destinationLocFile;
				duplicatedEntry.UUID = Guid.NewGuid();
				_DuplicatedEntries.Add(duplicatedEntry);
			}
		}

		bool IAction.Do()
		{
			if (!_DestinationLocFile.SetDirty(true)) return false;
			foreach (var entry in _DuplicatedEntries)
			{
				if (!entry.SetDirty(true)) return false;
				entry.RegisterEntry(true);
			}
			return true;
		}

		bool IAction.Undo()
		{
			if (!_DestinationLocFile.SetDirty(true)) return false;
			foreach (var entry in _DuplicatedEntries)
			{
				if (!entry.SetDirty(true)) return false;
				entry.Unregister();				
			}
			return true;
		}

		string IAction.Name => $"Duplicate Entries To Loc File {_DestinationLocFile.Name}";
	}
}
