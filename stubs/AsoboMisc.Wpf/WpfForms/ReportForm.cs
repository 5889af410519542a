// Replacement for AsoboMisc.WpfForms.ReportForm (internal library): a modal form listing messages,
// each with its details under it, and its validation commands as buttons. Ctrl+C copies every
// message and its details.
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AsoboMisc.WpfForms
{
    public class ReportForm : FormBase
    {
        private readonly List<(string Message, string Details)> _Messages = new List<(string Message, string Details)>();

        public ReportForm(string title, string header, string message)
            : base(title, header, message)
        {
        }

        /// <summary>Adds a message to the list; details, when given, can be expanded under it.</summary>
        /// <param name="third">Meaning unknown (callers pass null); ignored.</param>
        /// <param name="fourth">Meaning unknown (callers pass null); ignored.</param>
        public void AddMessage(string message, string details = null, object third = null, object fourth = null)
        {
            _Messages.Add((message ?? "", details ?? ""));
        }

        /// <summary>Adds the buttons of a message box: OK, OK/Cancel, Yes/No or Yes/No/Cancel.
        /// The first is the default one; Cancel, or No when there is no Cancel, is the cancel one.</summary>
        public void AddStandardValidationCommands(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel:
                    AddValidationCommand(new FormSimpleCommand { Text = "OK", IsDefault = true });
                    AddValidationCommand(new FormSimpleCommand { Text = "Cancel", IsCancel = true });
                    break;
                case MessageBoxButton.YesNo:
                    AddValidationCommand(new FormSimpleCommand { Text = "Yes", IsDefault = true });
                    AddValidationCommand(new FormSimpleCommand { Text = "No", IsCancel = true });
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddValidationCommand(new FormSimpleCommand { Text = "Yes", IsDefault = true });
                    AddValidationCommand(new FormSimpleCommand { Text = "No" });
                    AddValidationCommand(new FormSimpleCommand { Text = "Cancel", IsCancel = true });
                    break;
                default:
                    AddValidationCommand(new FormSimpleCommand { Text = "OK", IsDefault = true });
                    break;
            }
        }

        protected override UIElement CreateBody(Window window)
        {
            var list = new StackPanel();
            foreach ((string message, string details) in _Messages)
            {
                if (details.Length == 0)
                {
                    list.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) });
                }
                else
                {
                    list.Children.Add(new Expander
                    {
                        Header = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
                        Content = new TextBlock { Text = details, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(20, 0, 0, 4) },
                        Margin = new Thickness(0, 2, 0, 2),
                    });
                }
            }

            window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, (s, e) => Clipboard.SetText(GetAllText())));
            return new ScrollViewer { Content = list, MaxHeight = 400, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        private string GetAllText()
        {
            var text = new StringBuilder();
            foreach ((string message, string details) in _Messages)
            {
                text.AppendLine(message);
                if (details.Length != 0)
                {
                    text.AppendLine("    " + details.Replace("\n", "\n    "));
                }
            }
            return text.ToString();
        }
    }
}
