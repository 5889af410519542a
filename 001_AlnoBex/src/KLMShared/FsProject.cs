/*
 * Holds the package definition file paths that Package.TryReadFsProject collects from a project
 * file.
 */
using System.Collections.Generic;

namespace KLMShared
{
    internal class FsProject
    {
        public List<string> PackageDefinitionFilePathList { get; set; } = new();
    }
}
