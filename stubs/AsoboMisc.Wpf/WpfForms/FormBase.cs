// Part of the replacement for AsoboMisc.WpfForms.GenericForm and ReportForm (internal library):
// the window both forms show, built in code: a bold header, the message, the form's own body, then
// one button per validation command.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AsoboMisc.WpfForms
{
    public abstract class FormBase
    {
        private readonly string _Title;
        private readonly string _Header;
        private readonly string _Message;
        private readonly List<FormSimpleCommand> _ValidationCommands = new List<FormSimpleCommand>();

        protected FormBase(string title, string header, string message)
        {
            _Title = title;
            _Header = header;
            _Message = message;
        }

        /// <summary>Adds a button; the buttons are shown in the order they were added.</summary>
        public void AddValidationCommand(FormSimpleCommand command)
        {
            _ValidationCommands.Add(command);
        }

        /// <summary>Shows the form as a modal window until one of its buttons is clicked or it is closed.</summary>
        public FormResult ShowDialog()
        {
            var window = new Window
            {
                Title = _Title ?? "",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                MinWidth = 380,
                MaxWidth = 900,
            };

            var root = new StackPanel { Margin = new Thickness(12) };
            if (!string.IsNullOrEmpty(_Header))
            {
                root.Children.Add(new TextBlock { Text = _Header, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            }
            if (!string.IsNullOrEmpty(_Message))
            {
                root.Children.Add(new TextBlock { Text = _Message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            }
            root.Children.Add(CreateBody(window));
            root.Children.Add(CreateButtons(window));
            window.Content = root;

            WindowOwner.Apply(window);
            // DialogResult is true only when a command that is not a cancel one closed the window.
            return new FormResult(window.ShowDialog() != true);
        }

        /// <summary>The form's own content, between the message and the buttons.</summary>
        protected abstract UIElement CreateBody(Window window);

        private StackPanel CreateButtons(Window window)
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            foreach (FormSimpleCommand command in _ValidationCommands)
            {
                var button = new Button { MinWidth = 80, Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(8, 0, 0, 0) };
                button.SetBinding(ContentControl.ContentProperty, new Binding(nameof(FormSimpleCommand.Text)) { Source = command });
                button.SetBinding(Button.IsDefaultProperty, new Binding(nameof(FormSimpleCommand.IsDefault)) { Source = command });
                button.SetBinding(Button.IsCancelProperty, new Binding(nameof(FormSimpleCommand.IsCancel)) { Source = command });
                button.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(FormSimpleCommand.IsEnabled)) { Source = command });
                button.Click += (s, e) =>
                {
                    command.Execute(null);
                    // Setting DialogResult closes the modal window. A cancel button then also sets it to
                    // false through Window.DialogCancelCommand, which is a no-op once it is false.
                    window.DialogResult = !command.IsCancel;
                };
                buttons.Children.Add(button);
            }
            return buttons;
        }
    }
}
