// Replacement for AsoboMisc.WpfForms.GenericForm (internal library): a modal form showing its
// fields, each under its label, and its validation commands as buttons.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace AsoboMisc.WpfForms
{
    public class GenericForm : FormBase
    {
        private readonly List<FormField> _Fields = new List<FormField>();

        public GenericForm(string title, string header, string message)
            : base(title, header, message)
        {
        }

        /// <summary>Adds a field; the fields are shown in the order they were added.</summary>
        public void AddField(FormField field)
        {
            _Fields.Add(field);
        }

        protected override UIElement CreateBody(Window window)
        {
            var panel = new StackPanel();
            foreach (FormField field in _Fields)
            {
                panel.Children.Add(new TextBlock { Text = field.Label ?? "", Margin = new Thickness(0, 4, 0, 2) });
                panel.Children.Add(field.CreateElement());
            }
            return panel;
        }
    }
}
