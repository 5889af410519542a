/*
 * Checks how Package reads project files and package definition files from XML, and how
 * LocFileLister combines them to list .loc files. The chain runs from the project file, through
 * each listed package definition, to each Loc asset folder under the project's own folder. Each
 * test writes its XML into a TempFolder, which the using declaration deletes when the test ends.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace KLMShared.Tests
{
    public class PackageTests
    {
        /// <summary>
        /// Packages sit both directly under Packages and inside nested Filter elements, so the test
        /// can check the order in which they are collected.
        /// </summary>
        private const string ProjectXml =
            "<Project><Packages>" +
            "<Package>Packages/Core.xml</Package>" +
            "<Filter><Package>Packages/Sub/Deep.xml</Package><Filter><Package>Packages/Deeper.xml</Package></Filter></Filter>" +
            "<Package>Packages/Last.xml</Package>" +
            "</Packages></Project>";

        [Fact]
        public void TryReadFsProject_ListsPackagesDepthFirstRelativeToProjectFolder()
        {
            using TempFolder folder = new TempFolder();
            string projectFilePath = folder.Write("Game.xml", ProjectXml);

            Assert.True(Package.TryReadFsProject(projectFilePath, out FsProject fsProject));

            // Direct children come first in document order (Core, then Last), then the filtered
            // packages, outer before inner. So Last.xml comes before Deep.xml even though it
            // appears after it. Every path is combined with the project file's folder.
            string[] expected = { "Packages/Core.xml", "Packages/Last.xml", "Packages/Sub/Deep.xml", "Packages/Deeper.xml" };
            Assert.Equal(expected.Select(p => Path.Combine(folder.Path, p)), fsProject.PackageDefinitionFilePathList);

            // A project with no Packages element still reads as a success, with an empty list.
            Assert.True(Package.TryReadFsProject(folder.Write("Empty.xml", "<Project/>"), out FsProject empty));
            Assert.Empty(empty.PackageDefinitionFilePathList);
        }

        [Fact]
        public void TryReadFsProject_RefusesMissingFileAndOtherRoot()
        {
            using TempFolder folder = new TempFolder();
            // This file has the same Packages/Package shape under a different root element, so the
            // root name alone has to cause the rejection.
            string otherRoot = folder.Write("Config.xml", "<PackageToolConfig><Packages><Package>a.xml</Package></Packages></PackageToolConfig>");

            Assert.False(Package.TryReadFsProject(Path.Combine(folder.Path, "Missing.xml"), out FsProject missing));
            // On failure the out value is null, not an empty project.
            Assert.Null(missing);
            Assert.False(Package.TryReadFsProject(otherRoot, out FsProject other));
            Assert.Null(other);
        }

        [Fact]
        public void TryReadPackageDefinition_ReadsNameAndAssetGroups()
        {
            using TempFolder folder = new TempFolder();
            string named = folder.Write("Named.xml",
                "<AssetPackage Name=\"MyPack\"><AssetGroups>" +
                "<AssetGroup><Type>Loc</Type><AssetDir>Assets/Loc</AssetDir></AssetGroup>" +
                "<AssetGroup><Type>BGL</Type><AssetDir>Assets/Scenery</AssetDir></AssetGroup>" +
                "</AssetGroups></AssetPackage>");
            string unnamed = folder.Write("Core.xml", "<AssetPackage />");

            Assert.True(Package.TryReadPackageDefinition(named, out PackageDefinition definition));
            Assert.Equal("MyPack", definition.PackageName);
            Assert.Equal(new[] { ("Loc", "Assets/Loc"), ("BGL", "Assets/Scenery") },
                definition.AssetGroups.Select(g => (g.AssetGroupTypeName, g.AssetDirRelativePath)));

            Assert.True(Package.TryReadPackageDefinition(unnamed, out PackageDefinition fallback));
            // Without a Name attribute, the name falls back to the file name without its
            // extension: Core.xml gives Core.
            Assert.Equal("Core", fallback.PackageName);
            Assert.Empty(fallback.AssetGroups);

            Assert.False(Package.TryReadPackageDefinition(Path.Combine(folder.Path, "Missing.xml"), out PackageDefinition missing));
            Assert.Null(missing);
        }

        [Fact]
        public void GetLocFilePathList_FindsLocFilesRecursivelyUnderAssetFoldersOfProjectFolder()
        {
            using TempFolder folder = new TempFolder();
            // Missing.xml is listed but never written, so the lister has to skip a package
            // definition it cannot read.
            string projectFilePath = folder.Write("Game.xml",
                "<Project><Packages><Package>Defs/A.xml</Package><Package>Defs/Missing.xml</Package></Packages></Project>");
            // Asset folders resolve against the project file's folder, not the package file's.
            folder.Write("Defs/A.xml",
                "<AssetPackage><AssetGroups>" +
                "<AssetGroup><Type>Loc</Type><AssetDir>Assets/Loc</AssetDir></AssetGroup>" +
                "<AssetGroup><Type>Loc</Type><AssetDir>Assets/NotThere</AssetDir></AssetGroup>" +
                "</AssetGroups></AssetPackage>");
            string top = folder.Write("Assets/Loc/Top.loc", "{}");
            string nested = folder.Write("Assets/Loc/Sub/Nested.loc", "{}");
            // A .locspk file in the same folder must not be listed; only .loc files count.
            folder.Write("Assets/Loc/Sub/Speakers.locspk", "{}");
            // Wrong.loc sits where a path resolved from the package file would point, so it must
            // not appear in the result.
            folder.Write("Defs/Assets/Loc/Wrong.loc", "{}");

            var locFiles = LocFileLister.GetLocFilePathList(projectFilePath);

            // Both sides are sorted because the order of the listing is not part of the check.
            // Missing.xml and the absent NotThere folder add nothing and raise no error.
            Assert.Equal(new[] { nested, top }.OrderBy(p => p), locFiles.OrderBy(p => p));
        }

        [Fact]
        public void GetLocFilePathList_EmptyForMissingProjectAndThrowsForRootPath()
        {
            using TempFolder folder = new TempFolder();

            Assert.Empty(LocFileLister.GetLocFilePathList(Path.Combine(folder.Path, "Missing.xml")));
            // A missing project file gives an empty list, but a drive root is expected to throw
            // some exception.
            Assert.ThrowsAny<System.Exception>(() => LocFileLister.GetLocFilePathList(Path.GetPathRoot(folder.Path)));
        }
    }
}
