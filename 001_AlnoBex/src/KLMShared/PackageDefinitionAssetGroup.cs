/*
 * One asset group of a package: its type name and its asset folder, relative to the project file's
 * folder.
 */
namespace KLMShared
{
    internal class PackageDefinitionAssetGroup
    {
        public string AssetGroupTypeName { get; set; }
        public string AssetDirRelativePath { get; set; }
    }
}
