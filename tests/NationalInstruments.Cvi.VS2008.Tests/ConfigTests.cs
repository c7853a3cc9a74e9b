/*
 * Tests how Config.CVI and CviProject derive build settings from the CVI installation that
 * Program.Register records in the registry. They cover which runtime libraries a configuration
 * links, the default include folders, and how a user library is looked up under a project's
 * version. Configuration copies the project wizard's Default.vcproj into a new folder, opens it in
 * the shared IDE and returns the configuration of one platform. This lets the library test run
 * against real VCConfiguration objects.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.VCProjectEngine;
using Microsoft.Win32;
using Xunit;
using Program = VisualStudio.Program;

namespace NationalInstruments.Cvi.VS2008.Tests
{
    public class ConfigTests
    {
        /// <summary>A configuration of a project made from the wizard's template.</summary>
        private static VCConfiguration Configuration(string platform)
        {
            string project = Path.Combine(Host.NewFolder(), "Config.vcproj");
            File.Copy(Path.Combine(Program.Folder, "VCWizards", "CviProjWiz", "Default.vcproj"), project);
            VCProject vcProject = (VCProject)Host.Ide.Open(project).Object;
            foreach (VCConfiguration configuration in (IVCCollection)vcProject.Configurations)
            {
                if (((VCPlatform)configuration.Platform).Name == platform)
                {
                    return configuration;
                }
            }
            // If the template has no configuration for the platform, the test fails with the
            // platform's name.
            throw new InvalidOperationException(platform);
        }

        [Theory]
        [InlineData((int)CviProject.RuntimeSupport.Full, (int)CviProject.TargetType.Exe, "Win32", "cvirt.lib cvisupp.lib cviwmain.lib")]
        [InlineData((int)CviProject.RuntimeSupport.InstrOnly, (int)CviProject.TargetType.Dll, "x64", "cvisupp.lib instrsup.lib")]
        [InlineData((int)CviProject.RuntimeSupport.LvRealTime, (int)CviProject.TargetType.Lib, "Win32", "cvi_lvrt.lib cvisupp.lib")]
        public void TheLibrariesFollowTheRuntimeSupportAndTarget(int runtime, int target, string platform, string libraries)
        {
            // The version is passed as 910, the same number that the .prj headers in these tests
            // carry.
            string additionalLibs = Config.CVI.GetAdditionalLibs(910, (CviProject.RuntimeSupport)runtime, (CviProject.TargetType)target, Configuration(platform));

            // Splitting on spaces, dropping empty entries and sorting ordinally makes the check
            // independent of order and spacing. For example, full runtime support with an Exe on
            // Win32 must give exactly cvirt.lib, cvisupp.lib and cviwmain.lib.
            Assert.Equal(libraries, string.Join(" ", additionalLibs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(lib => lib, StringComparer.Ordinal)));
        }

        [Fact]
        public void TheDefaultIncludePathsCoverEveryCviFolder()
        {
            // Every expected folder ends in a backslash. The toolbox entry keeps the extra
            // separator between toolslib\ and toolbox\, and CVI2009 matches the VersionYear of
            // 2009 that Program.Register writes.
            string cvi = Host.CviDir + "\\";
            string shared = Path.Combine(Program.CviFolder, "Shared") + "\\CVI\\";
            string appData = Path.Combine(Program.CviFolder, "AppData") + "\\";

            Assert.Equal(new[]
            {
                cvi + "include\\", cvi + "toolslib\\", cvi + "toolslib\\" + Path.DirectorySeparatorChar + "toolbox\\",
                shared + "include\\", appData + "CVI2009\\include\\", appData + "CVI\\include\\",
            }, CviProject.GetDefaultIncludePaths());
        }

        [Fact]
        public void AUserLibraryIsLookedUpUnderTheProjectsVersion()
        {
            // Version 900 is looked up under the 9.0 key written here, so 910, which maps to 9.1,
            // finds no entry.
            const string libraries = @"Software\National Instruments\CVI\9.0\Libraries";
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(libraries))
            {
                key.SetValue("Library 1", Path.Combine(Host.CviDir, "toolslib", "toolbox", "toolbox.obj"));
            }
            try
            {
                Assert.True(Config.CVI.IsUserLibrary("toolbox.obj", 900));
                Assert.False(Config.CVI.IsUserLibrary("toolbox.obj", 910));
                // The key is named the same where a comma separates decimals.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.True(Config.CVI.IsUserLibrary("toolbox.obj", 900));
            }
            finally
            {
                // The culture is restored and the 9.0 key is deleted, so later tests see neither.
                Thread.CurrentThread.CurrentCulture = culture;
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\National Instruments\CVI\9.0");
            }
        }
    }
}
