// Replacement for AsoboMisc.ShellUtils (internal library): opens Windows Explorer on a file.
using System.Diagnostics;

namespace AsoboMisc
{
    public static class ShellUtils
    {
        /// <summary>Opens Explorer on the file's folder with the file selected.</summary>
        public static void OpenExplorerAndSelectFile(string filePath)
        {
            Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
        }
    }
}
