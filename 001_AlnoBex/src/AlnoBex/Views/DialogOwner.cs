using System.Windows;

namespace AlnoBex.Views
{
    /// <summary>
    /// How the application's dialogs pick their owner.
    /// </summary>
    internal static class DialogOwner
    {
        /// <summary>
        /// Owns the dialog by the main window, centred on it, when that window is shown and is not
        /// the dialog itself; otherwise the dialog is centred on the screen.
        /// </summary>
        public static void SetMainWindowOwner(Window dialog)
        {
            Window mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && mainWindow != dialog && mainWindow.IsVisible)
            {
                dialog.Owner = mainWindow;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
