/*
 * Mirror of the create action: Do removes the localization file view model from its package's
 * list, and Undo puts the same instance back. Both always report success.
 */
using AsoboMisc.Undo;
using System.Windows;

namespace AlnoBex.ViewModels
{
	public class DeleteLocFileAction : IAction
	{
		LocFileViewModel _LocFileViewModel;

		public DeleteLocFileAction(LocFileViewModel LocFileViewModel)
		{
			_LocFileViewModel = LocFileViewModel;
		}
		bool IAction.Do()
		{
			_LocFileViewModel.Package.UnRegisterLocFile(_LocFileViewModel);
			return true;
		}
		bool IAction.Undo()
		{
			_LocFileViewModel.Package.RegisterLocFile(_LocFileViewModel);
			return true;
		}

		string IAction.Name => $"Delete localization file {_LocFileViewModel.Name}";
	}
}
