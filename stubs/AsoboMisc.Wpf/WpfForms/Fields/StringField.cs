// Replacement for AsoboMisc.WpfForms.Fields.StringField (internal library): a text field shown as a
// TextBox, with the message of its validation function shown under it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AsoboMisc.WpfForms.Fields
{
    public class StringField : FormField
    {
        public StringField(string label)
            : base(label)
        {
        }

        public string Text { get; private set; } = "";

        /// <summary>Given the text on each change (and when the form opens); returns an error message, or empty when valid.</summary>
        public Func<string, string> OnValidateName { get; set; }

        protected internal override FrameworkElement CreateElement()
        {
            var textBox = new TextBox { Text = Text, MinWidth = 240 };
            var errorText = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0) };

            void Validate()
            {
                Text = textBox.Text;
                errorText.Text = OnValidateName?.Invoke(Text) ?? "";
                errorText.Visibility = errorText.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
            }

            textBox.TextChanged += (s, e) => Validate();
            textBox.Loaded += (s, e) => textBox.Focus();
            Validate();

            var panel = new StackPanel();
            panel.Children.Add(textBox);
            panel.Children.Add(errorText);
            return panel;
        }
    }
}
