// Replacement for AsoboMisc.FileHelper (internal library): preparing a path for writing and testing
// whether a file is free to open exclusively.
using System;
using System.IO;

namespace AsoboMisc
{
    public static class FileHelper
    {
        /// <summary>
        /// Kept as a setting for the app (it turns it off at start); no method here converts paths,
        /// so it changes nothing in this replacement.
        /// </summary>
        public static bool EnableUNCFilePathManagement { get; set; }

        /// <summary>Creates the file's folder when missing and clears the read-only flag of an existing file.</summary>
        public static IResult PrepareForFileSave(string filePath)
        {
            try
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                if (File.Exists(filePath))
                {
                    FileAttributes attributes = File.GetAttributes(filePath);
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                    {
                        File.SetAttributes(filePath, attributes & ~FileAttributes.ReadOnly);
                    }
                }
                return Result.Empty;
            }
            catch (Exception ex)
            {
                return Result.Failed(ex);
            }
        }

        /// <summary>True when the file does not exist or nobody else has it open.</summary>
        public static bool CanOpenExclusive(string filePath)
        {
            if (!File.Exists(filePath)) return true;
            try
            {
                using (new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
