/*
 * Drives the conversion wizard from its page to the saved project. Convert runs Program.RunWizard
 * with a CviConversionWizard under Host.WithDialogs, and each later action answers one of the
 * dialogs that follow. WriteCviProject builds a CVI project in folder\Cvi that names a C source,
 * header, two object files, library, .uir, function panel and an unknown file. The tests load the
 * resulting ScopeVC.vcproj as XML and check its filters, per-platform exclusions, compiler and
 * linker settings, post-build copies and generated callback table. Other tests cover the page's
 * path checks, each target type, a real-time project, rollback on failure and function panels that
 * lack a header or implementation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using Xunit;
using Program = VisualStudio.Program;

namespace NationalInstruments.Cvi.VS2008.Tests
{
    public class CviConversionWizardTests
    {
        /// <summary>
        /// An Executable with Flags = 16 is expected to give a Windows subsystem; with 1040 it
        /// gives a console subsystem, as the target type theory shows.
        /// </summary>
        private const string Header = "Version = 910\nTarget Type = \"Executable\"\nFlags = 16";
        /// <summary>
        /// These XPath steps follow Configuration(name), which ends in a slash, to reach one
        /// configuration's compiler or linker tool.
        /// </summary>
        private const string Compiler = "Tool[@Name='VCCLCompilerTool']";
        private const string Linker = "Tool[@Name='VCLinkerTool']";

        /// <summary>
        /// Runs the wizard as devenv convert does, the .prj's path typed on the page and Finish
        /// pressed; the other answers take the dialogs that follow.
        /// </summary>
        internal static wizardResult Convert(string prj, string projectDir, params Action<Form>[] answers)
        {
            Action<Form> page = form =>
            {
                Host.EnterPath(form, prj);
                Host.Finish(form);
            };
            // The page's action goes first because the wizard page is the first form shown; the
            // answers then take the later dialogs in the order given.
            return Host.WithDialogs(() => Program.RunWizard(Host.Ide, new CviConversionWizard(), "ScopeVC", projectDir, string.Empty), new[] { page }.Concat(answers).ToArray());
        }

        private static string Configuration(string name)
        {
            // For example, Configuration("Debug|Win32") + Compiler gives
            // //Configuration[@Name='Debug|Win32']/Tool[@Name='VCCLCompilerTool'].
            return "//Configuration[@Name='" + name + "']/";
        }

        /// <summary>A CVI project of every kind of file, in folder\Cvi.</summary>
        internal static string WriteCviProject(string folder, string header)
        {
            string cvi = Path.Combine(folder, "Cvi");
            CviFiles.Write(cvi, "main.c", "int main (void) { return 0; }\n");
            CviFiles.Write(cvi, "main.h", "/* main */\n");
            // helper.obj is written with the 32-bit machine type and helper64.obj with the 64-bit
            // one, so each should be excluded from the other platform's builds.
            CviFiles.Obj(cvi, "helper.obj", false);
            CviFiles.Obj(cvi, "helper64.obj", true);
            CviFiles.Write(cvi, "mylib.lib", "32-bit\n");
            CviFiles.Write(cvi, "runtime.dll", "dll\n");
            CviFiles.Write(cvi, @"ui/main.uir", CviFiles.Uir);
            // The panel's header, fp/drv.h, is written beside it. The library in fp/msvc is
            // expected only among the 32-bit dependencies.
            CviFiles.Fp(cvi, "fp/drv.fp", 1946026426, 5);
            CviFiles.Write(cvi, "fp/drv.h", "/* drv */\n");
            CviFiles.Write(cvi, "fp/msvc/drv.lib", "32-bit\n");
            // Include path 1 is relative to the project and path 2 is absolute, and the image base
            // of 4194304 should become the linker's BaseAddress.
            return CviFiles.Prj(cvi, "Scope", header,
                "[Compiler Defines]\nCompiler Defines = \"/DMYDEF=1 /DOTHER\"\n\n" +
                "[Include Paths]\nInclude Path 1 Is Rel = True\nInclude Path 1 Rel To = \"Project\"\nInclude Path 1 Rel Path = \"inc\"\nInclude Path 2 = \"/c/abs/inc\"\n\n" +
                "[Create Executable]\nRuntime Support = \"Full Runtime Support\"\n\n" +
                "[Run Options]\nImage Base Address = 4194304\n",
                "CSource|main.c", "Include|main.h", "Object|helper.obj", "Object|helper64.obj", "Library|mylib.lib",
                @"User Interface Resource|ui\main.uir", @"Function Panel|fp\drv.fp", "Unknown|runtime.dll");
        }

        [Fact]
        public void FinishMakesAVcProjectOfTheCviProject()
        {
            string folder = Host.NewFolder();
            string prj = WriteCviProject(folder, Header);
            // cvi is the .prj's folder with a forward slash appended, the prefix that the vcproj's
            // RelativePath values are expected to carry.
            string cvi = Path.GetDirectoryName(prj) + "/";
            Assert.Equal(wizardResult.wizardResultSuccess, Convert(prj, Path.Combine(folder, "ScopeVC")));
            XmlDocument project = new XmlDocument();
            project.Load(Path.Combine(folder, "ScopeVC", "ScopeVC.vcproj"));

            Assert.NotNull(project.SelectSingleNode("//Filter[@Name='Source Files']/File[@RelativePath='" + cvi + "main.c']"));
            // The generated table is listed relative to the new project's own folder.
            Assert.NotNull(project.SelectSingleNode("//Filter[@Name='Source Files']/File[@RelativePath='.\\UIRCallbackTable.c']"));
            Assert.NotNull(project.SelectSingleNode("//Filter[@Name='Header Files']/File[@RelativePath='" + cvi + "fp/drv.h']"));
            Assert.NotNull(project.SelectSingleNode("//Filter[@Name='User Interface Files']/File[@RelativePath='" + cvi + "ui/main.uir']"));
            // runtime.dll, of an unknown file type, sits directly under Files and in no filter.
            Assert.NotNull(project.SelectSingleNode("//Files/File[@RelativePath='" + cvi + "runtime.dll']"));
            // The 32-bit helper.obj is excluded in both x64 configurations, and the 64-bit
            // helper64.obj in both Win32 ones.
            Assert.Equal(new[] { "Debug|x64", "Release|x64" }, project.SelectNodes("//File[@RelativePath='" + cvi + "helper.obj']/FileConfiguration[@ExcludedFromBuild='true']/@Name").Cast<XmlNode>().Select(name => name.Value));
            Assert.Equal(new[] { "Debug|Win32", "Release|Win32" }, project.SelectNodes("//File[@RelativePath='" + cvi + "helper64.obj']/FileConfiguration[@ExcludedFromBuild='true']/@Name").Cast<XmlNode>().Select(name => name.Value));

            // The platform and configuration defines come first, then the .prj's /D defines in
            // their order; x64 adds WIN64 and uses _NI_mswin64_.
            Assert.Equal("WIN32;_DEBUG;_NI_mswin32_;_WINDOWS;MYDEF=1;OTHER", Host.Setting(project, Configuration("Debug|Win32") + Compiler, "PreprocessorDefinitions"));
            Assert.Equal("WIN32;WIN64;NDEBUG;_NI_mswin64_;_WINDOWS;MYDEF=1;OTHER", Host.Setting(project, Configuration("Release|x64") + Compiler, "PreprocessorDefinitions"));
            // The include list starts with CVI's include folder. It ends with the project's
            // folder, the ui and fp folders of its files, and then its own include paths, each
            // quoted and ending in a backslash. /c/abs/inc becomes c:\abs\inc\.
            string[] includes = Host.Setting(project, Configuration("Debug|Win32") + Compiler, "AdditionalIncludeDirectories").Split(';');
            Assert.Equal("\"" + Host.CviDir + "\\include\\\"", includes[0]);
            Assert.Equal(new[] { cvi.TrimEnd('/') + "\\", cvi + "ui\\", cvi + "fp\\", cvi + "inc\\", "c:\\abs\\inc\\" }.Select(path => "\"" + path + "\""), includes.Skip(includes.Length - 5));

            string libs32 = Host.Setting(project, Configuration("Debug|Win32") + Linker, "AdditionalDependencies");
            string libs64 = Host.Setting(project, Configuration("Debug|x64") + Linker, "AdditionalDependencies");
            Assert.Contains("cvirt.lib", libs32);
            // The 32-bit dependencies end with the project's library and then the function panel's
            // msvc library, each quoted.
            Assert.EndsWith(" \"" + cvi + "mylib.lib\" \"" + cvi + "fp/msvc/drv.lib\"", libs32);
            Assert.DoesNotContain("drv.lib", libs64);
            Assert.Equal("4194304", Host.Setting(project, Configuration("Release|x64") + Linker, "BaseAddress"));
            // The value begins with a space.
            Assert.Equal(" /NODEFAULTLIB:MSVCRT", Host.Setting(project, Configuration("Release|x64") + Linker, "AdditionalOptions"));
            Assert.Equal("subSystemWindows", Host.Setting(project, Configuration("Release|x64") + Linker, "SubSystem"));
            string postBuild = Host.Setting(project, Configuration("Debug|Win32") + "Tool[@Name='VCPostBuildEventTool']", "CommandLine");
            // One copy into $(OutDir) per line: the .uir and then the unknown-type dll.
            Assert.Equal(new[] { "copy \"" + cvi + "ui/main.uir\" \"$(OutDir)\"", "copy \"" + cvi + "runtime.dll\" \"$(OutDir)\"" }, postBuild.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

            string table = File.ReadAllText(Path.Combine(folder, "ScopeVC", "UIRCallbackTable.c"));
            // CviFiles.Uir names four distinct callbacks (QuitCB twice), and the table counts 4.
            Assert.Contains("int __UICallbackSymbolCount = 4;", table);
            Assert.Contains("{\"_OpenCB\", (void*)OpenCB, 1, 0}", table);
        }

        [Fact]
        public void ThePageFlagsAPathThatIsNoCviProject()
        {
            string folder = Host.NewFolder();
            string prj = WriteCviProject(folder, Header);
            // There is one slot per entered path: empty, missing, not a .prj, and the real .prj.
            string[] errors = new string[4];
            bool[] finish = new bool[4];
            wizardResult result = Host.WithDialogs(() => Program.RunWizard(Host.Ide, new CviConversionWizard(), "ScopeVC", Path.Combine(folder, "ScopeVC"), string.Empty), form =>
            {
                TextBox box = Host.Find<TextBox>(form, "_projectTextBox");
                // The ErrorProvider is a private field of the step control that owns the text box,
                // so reflection reads it from box.Parent.
                ErrorProvider provider = (ErrorProvider)typeof(CviConversionWizardStepControl).GetField("_wizardError", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box.Parent);
                string[] paths = { string.Empty, Path.Combine(folder, "missing.prj"), Path.Combine(folder, "Cvi", "main.c"), prj };
                for (int i = 0; i < paths.Length; i++)
                {
                    Host.EnterPath(form, paths[i]);
                    errors[i] = provider.GetError(box);
                    // Finish should be enabled only after the last, valid path.
                    finish[i] = ((WizardDialog)form).FinishButton.Enabled;
                }
                ((WizardDialog)form).CancelButton.PerformClick();
            });

            // Pressing Cancel on the page makes the wizard return wizardResultCancel.
            Assert.Equal(wizardResult.wizardResultCancel, result);
            Assert.Equal(new[] { Resources.CviConversionWizard_StepWindow_ProjectPathEmpty, Resources.CviConversionWizard_StepWindow_FileDoesNotExist, Resources.CviConversionWizard_StepWindow_FileIsNotCviProject, string.Empty }, errors);
            Assert.Equal(new[] { false, false, false, true }, finish);
        }

        [Theory]
        [InlineData("Executable\"\nFlags = 16", "typeApplication", "subSystemWindows", "_WINDOWS", "exe")]
        [InlineData("Executable\"\nFlags = 1040", "typeApplication", "subSystemConsole", "_CONSOLE", "exe")]
        [InlineData("Dynamic Link Library\"", "typeDynamicLibrary", "subSystemWindows", "_WINDOWS;_USRDLL;SCOPEVC_EXPORTS", "dll")]
        [InlineData("Static Library\"", "typeStaticLibrary", "", "_LIB", "lib")]
        public void TheTargetTypeSetsTheConfiguration(string targetType, string configurationType, string subSystem, string definitions, string extension)
        {
            string folder = Host.NewFolder();
            // Each InlineData carries the quote that closes Target Type, and the Executable cases
            // add a Flags line after it.
            string prj = CviFiles.Prj(Path.Combine(folder, "Cvi"), "Scope", "Version = 910\nTarget Type = \"" + targetType, string.Empty);
            Assert.Equal(wizardResult.wizardResultSuccess, Convert(prj, Path.Combine(folder, "ScopeVC")));
            XmlDocument project = new XmlDocument();
            project.Load(Path.Combine(folder, "ScopeVC", "ScopeVC.vcproj"));

            Assert.Equal(configurationType, Host.Setting(project, "//Configuration[@Name='Release|Win32']", "ConfigurationType"));
            Assert.Equal(subSystem, Host.Setting(project, Configuration("Release|Win32") + Linker, "SubSystem"));
            // The DLL case's SCOPEVC_EXPORTS comes from the project name ScopeVC in upper case.
            Assert.Equal("WIN32;NDEBUG;_NI_mswin32_;" + definitions, Host.Setting(project, Configuration("Release|Win32") + Compiler, "PreprocessorDefinitions"));
            // The output file's extension follows the target type.
            Assert.Equal("$(OutDir)/ScopeVC." + extension, Host.Setting(project, Configuration("Release|Win32") + Linker, "OutputFile"));
        }

        [Fact]
        public void ARealTimeProjectBacksOutWithItsMessage()
        {
            string folder = Host.NewFolder();
            string prj = CviFiles.Prj(Path.Combine(folder, "Cvi"), "Scope", Header, "[Create Executable]\nRuntime Support = \"LabVIEW RealTime Support Only\"\n");
            List<string> messages = new List<string>();

            // A project with real-time-only runtime support is refused with one message box and
            // wizardResultBackOut.
            Assert.Equal(wizardResult.wizardResultBackOut, Convert(prj, Path.Combine(folder, "ScopeVC"), Host.Read(messages)));
            Assert.Equal(new[] { Resources.CviConversionWizard_CannotConvertRTProj }, messages);
        }

        [Fact]
        public void AFailureShowsTheErrorDialogAndRollsBack()
        {
            string folder = Host.NewFolder();
            // The .uir is named but not there: the failure comes once the project is made.
            string prj = CviFiles.Prj(Path.Combine(folder, "Cvi"), "Scope", Header, string.Empty, @"User Interface Resource|ui\missing.uir");
            List<string> messages = new List<string>();

            // The answer takes the error dialog, and the wizard reports failure.
            Assert.Equal(wizardResult.wizardResultFailure, Convert(prj, Path.Combine(folder, "ScopeVC"), Host.Read(messages)));
            Assert.Equal(new[] { Resources.CviProject_InvalidUirFile }, messages);
            // Rolling back removes the ScopeVC folder that the wizard had created.
            Assert.False(Directory.Exists(Path.Combine(folder, "ScopeVC")));
        }

        [Fact]
        public void FunctionPanelsWithoutHeaderOrImplementationAreReported()
        {
            string folder = Host.NewFolder();
            string cvi = Path.Combine(folder, "Cvi");
            // noheader.fp has only a .c beside it, and noimpl.fp only a .h.
            CviFiles.Fp(cvi, "noheader.fp", 1946026426, 9);
            CviFiles.Write(cvi, "noheader.c", "/* implementation */\n");
            CviFiles.Fp(cvi, "noimpl.fp", 1946026426, 9);
            CviFiles.Write(cvi, "noimpl.h", "/* header */\n");
            string prj = CviFiles.Prj(cvi, "Scope", Header, string.Empty, "Function Panel|noheader.fp", "Function Panel|noimpl.fp");
            List<string> messages = new List<string>();

            // Two answers are needed, one per report: missing headers first, then missing
            // implementations. The wizard still succeeds.
            Assert.Equal(wizardResult.wizardResultSuccess, Convert(prj, Path.Combine(folder, "ScopeVC"), Host.Read(messages), Host.Read(messages)));
            Assert.StartsWith(Resources.CviConversionWizard_FpFileHeadersNotFound, messages[0]);
            Assert.Contains("noheader.fp", messages[0]);
            // Each report names only the panels that lack that kind of file.
            Assert.DoesNotContain("noimpl.fp", messages[0]);
            Assert.StartsWith(Resources.CviConversionWizard_FpFileImplsNotFound, messages[1]);
            Assert.Contains("noimpl.fp", messages[1]);
        }
    }
}
