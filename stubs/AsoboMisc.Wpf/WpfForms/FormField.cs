// Replacement for AsoboMisc.WpfForms.FormField (internal library): base of the fields a
// GenericForm shows, each under a label, each building its own control.
using System.Windows;

namespace AsoboMisc.WpfForms
{
    public abstract class FormField : ViewModel
    {
        protected FormField(string label)
        {
            Label = label;
        }

        public string Label { get; }

        /// <summary>Builds the control that shows and edits the field, each time the form is shown.</summary>
        protected internal abstract FrameworkElement CreateElement();
    }
}
