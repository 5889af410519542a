/*
 * Reads the two XML files behind the .loc search. One is a project file whose Packages element,
 * with nested Filter elements, lists package definition paths. The other is a package definition
 * whose AssetGroups give type names and asset folders. Both methods return false with a null out
 * value when the file is missing; parse errors from XElement.Load are not caught.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace KLMShared
{
    internal class Package
    {
        public static bool TryReadFsProject(string projectFilePath, out FsProject fsProject)
        {
            fsProject = null;
            if (!File.Exists(projectFilePath)) return false;
            XElement fsCompoundProjectFileRoot = XElement.Load(projectFilePath);
            // Only a root element named Project, compared by local name so any namespace passes,
            // counts as a project file.
            if (!fsCompoundProjectFileRoot.Name.LocalName.Equals("Project")) return false;

            // Get the project file folder
            var projectFileDirectory = Path.GetDirectoryName(projectFilePath);
            if (projectFileDirectory == null) return false;

            fsProject = new FsProject();
            // Declared as null first so that the lambda can call itself for nested Filter
            // elements.
            System.Action<XElement, FsProject> parseFilterNode = null;
            parseFilterNode = (filterElement, _fsProject) =>
            {
                // Packages directly in a filter are added before those of its subfilters, giving a
                // depth-first order; each relative path is joined to the project file's folder.
                var packageElements = filterElement.Elements("Package");
                foreach (var packageElement in packageElements)
                {
                    var packageRelativePath = packageElement.Value;
                    var packageAbsPath = Path.Combine(projectFileDirectory, packageRelativePath);
                    _fsProject.PackageDefinitionFilePathList.Add(packageAbsPath);
                }

                var subFilters = filterElement.Elements("Filter");
                foreach (var subFilter in subFilters)
                {
                    parseFilterNode(subFilter, _fsProject);
                }
            };

            // A project without a Packages element lists no package.
            var packagesNode = fsCompoundProjectFileRoot.Element("Packages");
            if (packagesNode != null)
                parseFilterNode(packagesNode, fsProject);

            return true;
        }

        internal static bool TryReadPackageDefinition(string packageFilePath, out PackageDefinition packageDefinition)
        {
            packageDefinition = null;
            if (!File.Exists(packageFilePath)) return false;

            packageDefinition = new PackageDefinition();
            XElement packageFileRoot = XElement.Load(packageFilePath);

            // Without a Name attribute the file name is used, so "Pkg.xml" is named "Pkg".
            packageDefinition.PackageName = packageFileRoot.Attribute("Name")?.Value ?? Path.GetFileNameWithoutExtension(packageFilePath);

            if (packageFileRoot.Element("AssetGroups") is null) return true;
            var assetGroupXmlNodes = packageFileRoot.Element("AssetGroups").Elements("AssetGroup");
            foreach (var assetGroupXmlNode in assetGroupXmlNodes)
            {
                PackageDefinitionAssetGroup assetGroup = new PackageDefinitionAssetGroup();
                // An AssetGroup missing its Type or AssetDir element throws a
                // NullReferenceException here.
                assetGroup.AssetGroupTypeName = assetGroupXmlNode.Element("Type").Value;
                assetGroup.AssetDirRelativePath = assetGroupXmlNode.Element("AssetDir").Value;
                packageDefinition.AssetGroups.Add(assetGroup);
            }
            return true;
        }
    }
}
