// Replacement for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog: the members AlnoBex calls, handed on to
// WPF's own folder picker, Microsoft.Win32.OpenFolderDialog (.NET 8 and later).
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>Lets the user pick a folder.</summary>
    public class VistaFolderBrowserDialog
    {
        /// <summary>Text describing what to pick; the dialog's title when <see cref="UseDescriptionForTitle"/> is true.</summary>
        public string Description { get; set; }

        public bool UseDescriptionForTitle { get; set; }

        /// <summary>The folder the dialog starts in, and after an accepted <see cref="ShowDialog"/> the folder picked.</summary>
        public string SelectedPath { get; set; }

        /// <summary>Shows the dialog; true when the user picked a folder.</summary>
        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog();
            if (UseDescriptionForTitle && !string.IsNullOrEmpty(Description))
                dialog.Title = Description;
            if (!string.IsNullOrEmpty(SelectedPath))
                dialog.InitialDirectory = SelectedPath;

            bool? result = dialog.ShowDialog();
            if (result == true)
                SelectedPath = dialog.FolderName;
            return result;
        }
    }
}
