using System;
using System.IO;

namespace KLMShared.Tests
{
    /// <summary>
    /// A fresh folder under the system temp folder, deleted on Dispose.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "klmtests_" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Writes the text to a path relative to this folder, creating its folders.
        /// </summary>
        public string Write(string relativePath, string text)
        {
            string fullPath = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath));
            File.WriteAllText(fullPath, text);
            return fullPath;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
