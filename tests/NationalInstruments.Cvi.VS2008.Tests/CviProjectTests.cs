/*
 * Tests CviProject.Load on .prj files that CviFiles writes. The tests cover how include paths are
 * ordered and rooted, and how file paths resolve from their roots, including a library that has
 * copies in msvc and msvc64 folders. They also check what the defines, runtime support and base
 * address sections yield, and which headers or file entries throw a CviException with a resource
 * message.
 */
using System.IO;
using Xunit;

namespace NationalInstruments.Cvi.VS2008.Tests
{
    public class CviProjectTests
    {
        private const string Header = "Version = 910\nTarget Type = \"Executable\"";

        private static CviProject Load(string prj)
        {
            CviProject project = new CviProject();
            project.Load(prj);
            return project;
        }

        [Fact]
        public void IncludePathsKeepTheOrderOfTheirNumbersAndTheirRoots()
        {
            string folder = Host.NewFolder();
            CviProject project = Load(CviFiles.Prj(folder, "Scope", Header,
                "[Include Paths]\nInclude Path 10 = \"/c/ten\"\nInclude Path 2 = \"/c/two\"\n" +
                "Include Path 3 Is Rel = True\nInclude Path 3 Rel To = \"CVI Shared\"\nInclude Path 3 Rel Path = \"include\\sub\"\n" +
                "Include Path 4 Is Rel = True\nInclude Path 4 Rel To = \"CVI Public Local\"\nInclude Path 4 Rel Path = \"lib\"\n"));

            // The paths follow their numbers (2, 3, 4, 10), not text order or their order in the
            // file. "CVI Shared" resolves under SharedCVIDir and "CVI Public Local" under
            // HighestVersionCVIAppDataDir, and each path ends in a backslash.
            Assert.Equal(new[]
            {
                "c:\\two\\",
                Path.GetFullPath(Config.CVI.SharedCVIDir + "include\\sub") + "\\",
                Path.GetFullPath(Config.CVI.HighestVersionCVIAppDataDir + "lib") + "\\",
                "c:\\ten\\",
            }, project.IncludePaths);
        }

        [Fact]
        public void FilePathsResolveFromTheirRootsAndLegacyLibrariesFromMsvc()
        {
            string folder = Host.NewFolder();
            CviFiles.Write(folder, "main.c", "int x;\n");
            CviFiles.Write(folder, "old/msvc/legacy.lib", "32-bit\n");
            CviFiles.Write(folder, "old/msvc64/legacy.lib", "64-bit too\n");
            // This extra section is rooted at "CVI", so its path resolves under the installation
            // folder Host.CviDir.
            CviProject project = Load(CviFiles.Prj(folder, "Scope", Header,
                "[File 0003]\nFile Type = \"CSource\"\nPath Is Rel = True\nPath Rel To = \"CVI\"\nPath Rel Path = \"toolslib\\toolbox\\toolbox.c\"\n",
                "CSource|main.c", @"Library|old\legacy.lib"));

            // old\legacy.lib itself is never written. The project yields its msvc64 copy and then
            // its msvc copy, and the CVI-rooted source comes last.
            Assert.Equal(new[]
            {
                Path.Combine(folder, "main.c"),
                Path.Combine(folder, "old", "msvc64", "legacy.lib"),
                Path.Combine(folder, "old", "msvc", "legacy.lib"),
                Path.Combine(Host.CviDir, "toolslib", "toolbox", "toolbox.c"),
            }, project.ProjectFiles.ConvertAll(file => Path.GetFullPath(file.Path)));
        }

        [Fact]
        public void DefinesRuntimeSupportAndBaseAddressComeFromTheirSections()
        {
            string folder = Host.NewFolder();
            CviProject plain = Load(CviFiles.Prj(folder, "Plain", Header, string.Empty));
            CviProject driver = Load(CviFiles.Prj(folder, "Driver", Header,
                "[Compiler Defines]\nCompiler Defines = \"/DFOO /DBAR=1 -Wall\"\n\n" +
                "[Create Executable]\nRuntime Support = \"Instrument Driver Support Only\"\n\n" +
                "[Run Options]\nImage Base Address = 0\n"));

            // A .prj without these sections gives full runtime support and no defines.
            Assert.Equal(CviProject.RuntimeSupport.Full, plain.Runtime);
            Assert.Empty(plain.CompilerDefines);
            Assert.Equal(CviProject.RuntimeSupport.InstrOnly, driver.Runtime);
            // Only /D options become defines, with the /D removed; -Wall is dropped.
            Assert.Equal(new[] { "FOO", "BAR=1" }, driver.CompilerDefines);
            // An image base of 0 is read as -1.
            Assert.Equal(-1, driver.ImageBaseAddress);
        }

        [Theory]
        [InlineData("Version = 500\nTarget Type = \"Executable\"", "", "CviProject_ProjectVersionBelowSix")]
        [InlineData("Version = 910", "", "CviProject_UnableToDetermineTargetType")]
        [InlineData(Header, "[File 0001]\nFile Type = \"CSource\"\nPath = \"/c/nowhere/main.c\"\n", "CviProject_UnableToDetermineProjectFilePath")]
        public void AProjectThatCannotBeLoadedThrows(string header, string sections, string message)
        {
            string folder = Host.NewFolder();
            string prj = CviFiles.Prj(folder, "Scope", header, sections);

            CviException exception = Assert.Throws<CviException>(() => Load(prj));
            // The expected text is the non-public static Resources property named in InlineData,
            // read by reflection.
            Assert.Equal(typeof(Resources).GetProperty(message, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null), exception.Message);
        }
    }
}
