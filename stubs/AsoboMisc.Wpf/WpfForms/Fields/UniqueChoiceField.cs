// Replacement for AsoboMisc.WpfForms.Fields.UniqueChoiceField (internal library): a field choosing
// one of its AvailableChoices, shown as a ComboBox.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace AsoboMisc.WpfForms.Fields
{
    public class UniqueChoiceField : FormField
    {
        private object _SelectedChoice;

        public UniqueChoiceField(string label)
            : base(label)
        {
        }

        public ObservableCollection<object> AvailableChoices { get; } = new ObservableCollection<object>();

        /// <summary>Raised when SelectedChoice changes, by code or by the user.</summary>
        public event EventHandler SelectedChoiceChanged;

        public object SelectedChoice
        {
            get => _SelectedChoice;
            set
            {
                if (SetProperty(ref _SelectedChoice, value))
                {
                    SelectedChoiceChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Path of the property shown for each choice; null shows the choice's ToString().</summary>
        public string DisplayMemberPath { get; set; }

        protected internal override FrameworkElement CreateElement()
        {
            var comboBox = new ComboBox
            {
                ItemsSource = AvailableChoices,
                DisplayMemberPath = DisplayMemberPath,
                MinWidth = 240,
            };
            comboBox.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedChoice)) { Source = this, Mode = BindingMode.TwoWay });
            return comboBox;
        }
    }
}
