/*
 * Collects every .loc file reachable from a project file. The project lists package definition
 * files, and each package lists asset groups. Each asset group folder, taken relative to the
 * project file's folder, is searched along with all its subfolders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KLMShared
{
    internal class LocFileLister
    {
        public static List<string> GetLocFilePathList(string fsProjectFilePath)
        {
            List<string> locFilePathList = new List<string>();

            var projectFileDirectory = Path.GetDirectoryName(fsProjectFilePath);
            if (projectFileDirectory is null)
            {
                // Path.GetDirectoryName gives null for a root path, which is raised as an
                // exception instead of returning an empty list.
                throw new Exception("Could not get directory name from path " + fsProjectFilePath);
                
            }

            // An unreadable project yields an empty list and an unreadable package is skipped, so
            // the result can be partial with no error.
            if (!Package.TryReadFsProject(fsProjectFilePath, out var fsProject)) return locFilePathList;

            foreach (var packageDefinitionFilePath in fsProject.PackageDefinitionFilePathList)
            {
                if(!Package.TryReadPackageDefinition(packageDefinitionFilePath, out var packageDefinition)) continue;               

                foreach (var assetGroup in packageDefinition.AssetGroups)
                {
                    var assetGroupDirAbsPath = Path.Combine(projectFileDirectory, assetGroup.AssetDirRelativePath);
                    // Asset folders that don't exist are skipped; asset groups pointing at the
                    // same folder add its files more than once.
                    if (!Directory.Exists(assetGroupDirAbsPath)) continue;
                     
                    var locFiles = Directory.EnumerateFiles(assetGroupDirAbsPath, "*.loc", SearchOption.AllDirectories);
                    foreach (var locFile in locFiles)
                    {
                        locFilePathList.Add(locFile);
                    }
                }
            }

            return locFilePathList;
        }
    }
}
