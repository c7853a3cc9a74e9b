/*
 * Exercises how FunctionPanel reads .fp files that CviFiles.Fp builds from a magic number, a
 * version and optional auto-load names. It covers the validity and support checks, the auto-load
 * list, and the search for a panel's header and implementation next to it. Each test writes into a
 * fresh folder. The Files helper checks the return value and both out flags before handing back
 * the list.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace NationalInstruments.Cvi.VS2008.Tests
{
    public class FunctionPanelTests
    {
        /// <summary>
        /// Header value carried by every accepted panel here; a panel built with 1234 is rejected.
        /// </summary>
        private const int Magic = 1946026426;

        [Fact]
        public void TheMagicNumberAndVersionDecideWhetherAPanelIsSupported()
        {
            string folder = Host.NewFolder();

            // Validity turns on the magic number alone, while support also checks the version:
            // version 6 is valid but unsupported, and version 4 is supported.
            Assert.False(FunctionPanel.IsValid(CviFiles.Fp(folder, "other.fp", 1234, 5)));
            string version6 = CviFiles.Fp(folder, "v6.fp", Magic, 6);
            Assert.True(FunctionPanel.IsValid(version6));
            Assert.False(FunctionPanel.IsSupported(version6));
            Assert.True(FunctionPanel.IsSupported(CviFiles.Fp(folder, "v4.fp", Magic, 4)));
        }

        [Fact]
        public void PanelsThatAutoLoadThemselvesOrEachOtherAreListedOnce()
        {
            string folder = Host.NewFolder();
            // a.fp names itself and b.fp, and b.fp names a.fp back. The call still returns true
            // and lists each path once, a first and then b.
            string panel = CviFiles.Fp(folder, "a.fp", Magic, 5, "a.fp", "b.fp");
            CviFiles.Fp(folder, "b.fp", Magic, 5, "a.fp");

            List<string> panels = new List<string>();
            Assert.True(FunctionPanel.GetAutoLoadedPanels(panel, panels));
            // Expected paths are built as the folder plus a backslash and the file name.
            Assert.Equal(new[] { folder + "\\a.fp", folder + "\\b.fp" }, panels);
        }

        /// <summary>
        /// Asserts the call's result and both out flags against the expected values, then returns
        /// the files it collected.
        /// </summary>
        private static List<CviProjectFile> Files(string panel, bool expected, bool headerExpected, bool implExpected)
        {
            List<CviProjectFile> files = new List<CviProjectFile>();
            bool headerFound, implFound;
            Assert.Equal(expected, FunctionPanel.GetFunctionPanelFiles(panel, files, out headerFound, out implFound));
            Assert.Equal(headerExpected, headerFound);
            Assert.Equal(implExpected, implFound);
            return files;
        }

        [Fact]
        public void AnImplementationFor32BitOnlyIsFound()
        {
            string folder = Host.NewFolder();
            string panel = CviFiles.Fp(folder, "drv.fp", Magic, 5);
            CviFiles.Write(folder, "drv.h", "/* drv */\n");
            // Only an msvc library exists and no msvc64 one. The implementation still counts as
            // found, and the library is listed after the header with type Library.
            CviFiles.Write(folder, "msvc/drv.lib", "32-bit\n");

            List<CviProjectFile> files = Files(panel, true, true, true);
            Assert.Equal(new[] { Path.Combine(folder, "drv.h"), Path.Combine(folder, "msvc", "drv.lib") }, files.ConvertAll(file => file.Path));
            Assert.Equal(CviProjectFile.ProjectFileType.Library, files[1].FileType);
        }

        [Fact]
        public void ACSourceServesBothBitnesses()
        {
            string folder = Host.NewFolder();
            string panel = CviFiles.Fp(folder, "drv.fp", Magic, 9);
            CviFiles.Write(folder, "drv.h", "/* drv */\n");
            CviFiles.Write(folder, "drv.c", "/* drv */\n");
            CviFiles.Write(folder, "msvc/drv.lib", "32-bit\n");

            List<CviProjectFile> files = Files(panel, true, true, true);
            // When drv.c exists, the list holds it in place of the msvc library, and the .lib is
            // not added.
            Assert.Equal(new[] { Path.Combine(folder, "drv.h"), Path.Combine(folder, "drv.c") }, files.ConvertAll(file => file.Path));
        }

        [Fact]
        public void AMissingHeaderOrImplementationIsReported()
        {
            string folder = Host.NewFolder();
            string noHeader = CviFiles.Fp(folder, "a.fp", Magic, 5);
            CviFiles.Write(folder, "msvc64/a.lib", "64-bit\n");
            string noImplementation = CviFiles.Fp(folder, "b.fp", Magic, 5);
            CviFiles.Write(folder, "b.h", "/* b */\n");

            // A missing header or a missing implementation makes the call return false. The part
            // that was found is still returned, one file in each case.
            Assert.Single(Files(noHeader, false, false, true));
            Assert.Single(Files(noImplementation, false, true, false));
        }
    }
}
