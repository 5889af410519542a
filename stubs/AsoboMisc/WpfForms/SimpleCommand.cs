// Replacement for AsoboMisc.WpfForms.SimpleCommand (internal library): an ICommand built empty
// whose action (and optional condition) is set afterwards.
using System;
using System.Windows.Input;

namespace AsoboMisc.WpfForms
{
    public class SimpleCommand : ICommand
    {
        private Action<object> _ExecuteAction;
        private Func<object, bool> _CanExecuteFunc;

        public event EventHandler CanExecuteChanged;

        /// <summary>What Execute runs; the command cannot execute while it is null.</summary>
        public Action<object> ExecuteAction
        {
            get => _ExecuteAction;
            set { _ExecuteAction = value; RaiseCanExecuteChanged(); }
        }

        /// <summary>Optional condition; null means always (once ExecuteAction is set).</summary>
        public Func<object, bool> CanExecuteFunc
        {
            get => _CanExecuteFunc;
            set { _CanExecuteFunc = value; RaiseCanExecuteChanged(); }
        }

        public bool CanExecute(object parameter)
        {
            return _ExecuteAction != null && (_CanExecuteFunc == null || _CanExecuteFunc(parameter));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _ExecuteAction(parameter);
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
