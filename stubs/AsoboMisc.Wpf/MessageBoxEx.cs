// Replacement for AsoboMisc.MessageBoxEx (internal library): message boxes with a title, a header
// line and a message, shown with WPF's MessageBox.
using System;
using System.Windows;

namespace AsoboMisc
{
    public static class MessageBoxEx
    {
        /// <summary>Shows the header and, when there is one, the message below it after a blank line.</summary>
        public static MessageBoxResult Show(string title, string header, string message = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None)
        {
            string text;
            if (string.IsNullOrEmpty(message))
            {
                text = header;
            }
            else if (string.IsNullOrEmpty(header))
            {
                text = message;
            }
            else
            {
                text = header + Environment.NewLine + Environment.NewLine + message;
            }
            return Show(title, text, button, image);
        }

        public static MessageBoxResult Show(string title, string message, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(message ?? "", title ?? "", button, image);
        }
    }
}
