/*
 * A package's name and the asset groups read from its definition file by Package.
 */
using System.Collections.Generic;

namespace KLMShared
{
    internal class PackageDefinition
    {
        public string PackageName { get; set; }
        public List<PackageDefinitionAssetGroup> AssetGroups { get; set; } = new(); 
    }
}
