// Replacement for the result of AsoboMisc.WpfForms.GenericForm/ReportForm.ShowDialog (internal
// library; the type's name is not known): whether the form was cancelled.
namespace AsoboMisc.WpfForms
{
    public class FormResult
    {
        internal FormResult(bool canceled)
        {
            Canceled = canceled;
        }

        /// <summary>True when a cancel command was clicked or the window was closed without a command.</summary>
        public bool Canceled { get; }
    }
}
