// Replacement for AsoboMisc.LibraryUtils (internal library): reads string resources of a DLL loaded
// as a data file (kernel32 LoadLibraryEx / FreeLibrary, user32 LoadString). Works on Windows only;
// elsewhere the calls throw DllNotFoundException.
using System.Runtime.InteropServices;
using System.Text;

namespace AsoboMisc
{
    public static class LibraryUtils
    {
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern nint LoadLibraryEx(string lpLibFileName, nint hFile, uint dwFlags);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeFreeLibrary(nint hLibModule);

        [DllImport("user32.dll", EntryPoint = "LoadStringW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int LoadString(nint hInstance, uint uID, StringBuilder lpBuffer, int cchBufferMax);

        /// <summary>Loads the DLL for its resources only; 0 on failure.</summary>
        public static nint LoadLibraryForResources(string dllPath)
        {
            return LoadLibraryEx(dllPath, 0, LOAD_LIBRARY_AS_DATAFILE);
        }

        /// <summary>The string resource of that id, or "" when there is none.</summary>
        public static string LoadStringFromDLL(nint hLibrary, uint id)
        {
            var buffer = new StringBuilder(4096);
            int length = LoadString(hLibrary, id, buffer, buffer.Capacity);
            return length > 0 ? buffer.ToString(0, length) : "";
        }

        public static bool FreeLibrary(nint hLibrary)
        {
            return NativeFreeLibrary(hLibrary);
        }
    }
}
