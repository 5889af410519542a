// Replacement for AsoboMisc.WpfForms.FormSimpleCommand (internal library): a validation command of
// a form, shown as one of its buttons. Clicking it runs its action, if one is set, and closes the form.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AsoboMisc.WpfForms
{
    public class FormSimpleCommand : SimpleCommand, INotifyPropertyChanged
    {
        private string _Text = "";
        private bool _IsDefault;
        private bool _IsCancel;
        private bool _IsEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get => _Text;
            set => SetProperty(ref _Text, value);
        }

        /// <summary>The button Enter clicks.</summary>
        public bool IsDefault
        {
            get => _IsDefault;
            set => SetProperty(ref _IsDefault, value);
        }

        /// <summary>The button Escape clicks; clicking it makes the form's result Canceled.</summary>
        public bool IsCancel
        {
            get => _IsCancel;
            set => SetProperty(ref _IsCancel, value);
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set => SetProperty(ref _IsEnabled, value);
        }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
