/*
 * Undoable action that adds a localization file view model to its package's file list on Do and
 * removes it on Undo. Both steps always report success, and the same instance is reused on redo.
 */
using AsoboMisc.Undo;
using System;
using System.Windows;

namespace AlnoBex.ViewModels
{
	// Undo Action Klasses ----------------------------------------------
	public class CreateLocFileAction : IAction
	{
		LocFileViewModel _LocFileViewModel;

		public CreateLocFileAction(LocFileViewModel LocFileViewModel)
		{
			_LocFileViewModel = LocFileViewModel;
		}
		bool IAction.Do()
		{
			_LocFileViewModel.Package.RegisterLocFile(_LocFileViewModel);
			return true;
		}
		bool IAction.Undo()
		{
			_LocFileViewModel.Package.UnRegisterLocFile(_LocFileViewModel);
			return true;
		}

		string IAction.Name => $"Create localization file {_LocFileViewModel.Name}";
	}
}
