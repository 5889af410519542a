// Part of the replacement for the internal library AsoboMisc: how its windows (forms, progress)
// pick their owner. Not public.
using System.Windows;

namespace AsoboMisc
{
    internal static class WindowOwner
    {
        /// <summary>
        /// Owns the window by the application's main window when that one is shown and is not the
        /// window itself (a first window of the application becomes its MainWindow), and centres it.
        /// </summary>
        public static void Apply(Window window)
        {
            Window mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && mainWindow != window && mainWindow.IsVisible)
            {
                window.Owner = mainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
    }
}
