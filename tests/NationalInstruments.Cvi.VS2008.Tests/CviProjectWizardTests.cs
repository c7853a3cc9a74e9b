/*
 * Drives the project wizard end to end through the shared Host IDE, then checks what the run left
 * behind. Each test makes a fresh temp folder and runs the wizard with scripted answers to the
 * dialogs it shows. It then checks the result code, the saved Scope.vcproj XML, the generated
 * sources and the solution's state. The project is always named Scope and placed in folder\Scope,
 * so every checked path sits under that folder. Answers are used in the order the dialogs appear,
 * and Host.WithDialogs fails a test if a dialog goes unanswered or an answer goes unused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EnvDTE;
using VisualStudio;
using Xunit;
using Program = VisualStudio.Program;

namespace NationalInstruments.Cvi.VS2008.Tests
{
    public class CviProjectWizardTests
    {
        private const string Debug32 = "//Configuration[@Name='Debug|Win32']/";
        private const string Compiler = "Tool[@Name='VCCLCompilerTool']";
        private const string Linker = "Tool[@Name='VCLinkerTool']";

        private static wizardResult RunWizard(string folder, params Action<Form>[] answers)
        {
            // The single answer list covers every dialog the run shows, in order; a wizard page
            // that is never answered would leave the job waiting.
            return Host.WithDialogs(() => Program.RunWizard(Host.Ide, new CviProjectWizard(), "Scope", Path.Combine(folder, "Scope"), string.Empty), answers);
        }

        /// <summary>Runs the wizard as devenv new does, choosing on its page as a user would.</summary>
        private static XmlDocument NewProject(string folder, params string[] choices)
        {
            // A single answer handles the wizard page: the choices are clicked in the given order,
            // and only then is Finish pressed.
            wizardResult result = RunWizard(folder, form =>
            {
                foreach (string choice in choices)
                {
                    Host.Find<RadioButton>(form, choice).PerformClick();
                }
                Host.Finish(form);
            });
            // Checked before loading, so a cancelled or failed run reports its result code instead
            // of a missing-file error.
            Assert.Equal(wizardResult.wizardResultSuccess, result);
            XmlDocument project = new XmlDocument();
            project.Load(Path.Combine(folder, "Scope", "Scope.vcproj"));
            return project;
        }

        [Fact]
        public void FinishWritesADllProjectForTheInstalledCvi()
        {
            string folder = Host.NewFolder();
            XmlDocument project = NewProject(folder, "_win32DllRadioButton", "_cFileRadioButton");

            // Debug Win32 and Release x64 differ in _DEBUG/NDEBUG, the _NI_mswin32_/_NI_mswin64_
            // define and the extra WIN64. Both DLL configurations add _USRDLL and SCOPE_EXPORTS,
            // which is the project name upper-cased.
            Assert.Equal("WIN32;_DEBUG;_NI_mswin32_;_WINDOWS;_USRDLL;SCOPE_EXPORTS", Host.Setting(project, Debug32 + Compiler, "PreprocessorDefinitions"));
            Assert.Equal("WIN32;WIN64;NDEBUG;_NI_mswin64_;_WINDOWS;_USRDLL;SCOPE_EXPORTS", Host.Setting(project, "//Configuration[@Name='Release|x64']/" + Compiler, "PreprocessorDefinitions"));
            Assert.Equal("rtMultiThreadedDebugDLL", Host.Setting(project, Debug32 + Compiler, "RuntimeLibrary"));
            // The setting is split on ';', and one entry must be the install's include folder in
            // quotes, with its trailing backslash inside the quotes.
            Assert.Contains("\"" + Host.CviDir + "\\include\\\"", Host.Setting(project, Debug32 + Compiler, "AdditionalIncludeDirectories").Split(';'));
            // The libraries are space-separated; empty entries are dropped and the rest sorted, so
            // their order and any extra spaces don't matter.
            Assert.Equal(new[] { "cvirt.lib", "cvisupp.lib" }, Host.Setting(project, Debug32 + Linker, "AdditionalDependencies").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(lib => lib));
            Assert.Contains("\"" + Host.CviDir + "\\extlib\\msvc\\\"", Host.Setting(project, Debug32 + Linker, "AdditionalLibraryDirectories").Split(';'));
            Assert.Equal("$(OutDir)/Scope.pdb", Host.Setting(project, Debug32 + Linker, "ProgramDatabaseFile"));
            Assert.Equal("$(OutDir)/Scope.dll", Host.Setting(project, Debug32 + Linker, "OutputFile"));
            // ConfigurationType is an attribute of the Configuration element itself, so this XPath
            // has no Tool step.
            Assert.Equal("typeDynamicLibrary", Host.Setting(project, "//Configuration[@Name='Debug|Win32']", "ConfigurationType"));

            // Generated files are listed under their filter with a .\ relative path.
            Assert.NotNull(project.SelectSingleNode("//Filter[@Name='Source Files']/File[@RelativePath='.\\Scope.c']"));
            Assert.NotNull(project.SelectSingleNode("//Filter[@Name='Header Files']/File[@RelativePath='.\\Scope.h']"));
            string source = File.ReadAllText(Path.Combine(folder, "Scope", "Scope.c"));
            Assert.Contains("DllMain", source);
            Assert.Contains("#include \"Scope.h\"", source);
            Assert.Contains("#ifndef __SCOPE_H__", File.ReadAllText(Path.Combine(folder, "Scope", "Scope.h")));
            // Every solution configuration's contexts are walked; exactly 4 are expected, and each
            // must be marked to build.
            int contexts = 0;
            foreach (SolutionConfiguration configuration in Host.Ide.Solution.SolutionBuild.SolutionConfigurations)
            {
                foreach (SolutionContext context in configuration.SolutionContexts)
                {
                    Assert.True(context.ShouldBuild);
                    contexts++;
                }
            }
            Assert.Equal(4, contexts);
        }

        [Fact]
        public void ALibraryGetsAHeaderAndNoLinkerOptions()
        {
            string folder = Host.NewFolder();
            XmlDocument project = NewProject(folder, "_win32LibRadioButton", "_cFileRadioButton");

            Assert.Equal("typeStaticLibrary", Host.Setting(project, "//Configuration[@Name='Debug|Win32']", "ConfigurationType"));
            // A library gets _LIB in place of the DLL's _WINDOWS, _USRDLL and export defines.
            Assert.Equal("WIN32;_DEBUG;_NI_mswin32_;_LIB", Host.Setting(project, Debug32 + Compiler, "PreprocessorDefinitions"));
            // The Linker tool element is still present, but only its OutputFile is set, to
            // Scope.lib.
            Assert.Equal(string.Empty, Host.Setting(project, Debug32 + Linker, "AdditionalDependencies"));
            Assert.Equal(string.Empty, Host.Setting(project, Debug32 + Linker, "ProgramDatabaseFile"));
            Assert.Equal("$(OutDir)/Scope.lib", Host.Setting(project, Debug32 + Linker, "OutputFile"));
            Assert.True(File.Exists(Path.Combine(folder, "Scope", "Scope.h")));
        }

        [Fact]
        public void DoNotGenerateAnyFilesAddsNone()
        {
            string folder = Host.NewFolder();
            // Only one choice is clicked, and no source-file button is among them.
            XmlDocument project = NewProject(folder, "_noSourceRadioButton");

            // The project has no File element, and the project folder holds nothing but the
            // .vcproj.
            Assert.Empty(project.SelectNodes("//File").Cast<XmlNode>());
            Assert.Equal(new[] { "Scope.vcproj" }, Directory.GetFiles(Path.Combine(folder, "Scope")).Select(Path.GetFileName));
        }

        [Fact]
        public void HelpShowsThePageTopic()
        {
            string folder = Host.NewFolder();
            // Console.Out is swapped for a StringWriter to capture the help output. It is restored
            // in finally, so later tests write to the real console even if an assert throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // One answer presses Help and then Cancel on the same page, so the run ends with
                // wizardResultCancel.
                wizardResult result = RunWizard(folder, form =>
                {
                    ((WizardDialog)form).HelpButton.PerformClick();
                    ((WizardDialog)form).CancelButton.PerformClick();
                });
                Assert.Equal(wizardResult.wizardResultCancel, result);
            }
            finally
            {
                Console.SetOut(console);
            }
            // The whole captured output must be exactly this one line, so the help press writes
            // nothing else.
            Assert.Equal("Help topic: " + Config.HelpKeywords.ProjectWizardHelpKeyword + Environment.NewLine, output.ToString());
        }

        /// <summary>Chooses a C source on the wizard's page and presses Finish.</summary>
        private static void FinishWithACSource(Form form)
        {
            Host.Find<RadioButton>(form, "_cFileRadioButton").PerformClick();
            Host.Finish(form);
        }

        [Fact]
        public void AFailureShowsWhereItWasThrownAndLeavesTheRestOfTheSolutionFolder()
        {
            string folder = Host.NewFolder();
            // keep.txt sits beside Scope in the solution folder, to show that a failure doesn't
            // remove the folder's other contents.
            CviFiles.Write(folder, "keep.txt", "keep");
            // A source file already there makes generating it fail.
            CviFiles.Write(folder, Path.Combine("Scope", "Scope.c"), "old");
            string stackTrace = null;

            // Two answers in order: the first fills the wizard page, and the second reads the
            // error dialog's stack trace before closing it.
            wizardResult result = Host.WithDialogs(() => Program.RunWizard(Host.Ide, new CviProjectWizard(), "Scope", Path.Combine(folder, "Scope"), "Bench"),
                                                   FinishWithACSource,
                                                   form => { stackTrace = Host.Find<TextBox>(form, "_stackTraceTextBox").Text; Host.Close(form); });
            Assert.Equal(wizardResult.wizardResultFailure, result);
            // The trace must name the method in which generation threw.
            Assert.Contains("XslProcessor.GenerateFileFromTemplate", stackTrace);
            Assert.True(File.Exists(Path.Combine(folder, "keep.txt")));
        }

        [Fact]
        public void AFailureKeepsTheOpenSolutionThatTheProjectWasAddedTo()
        {
            string folder = Host.NewFolder();
            string existing = Path.Combine(folder, "Existing.vcproj");
            // The wizard's own Default.vcproj is copied in as an existing project. It is opened
            // after closing whatever solution earlier tests left open, since Host.Ide is shared.
            File.Copy(Path.Combine(Program.Folder, "VCWizards", "CviProjWiz", "Default.vcproj"), existing);
            Host.Ide.Solution.Close(false);
            Host.Ide.Open(existing);
            CviFiles.Write(folder, Path.Combine("Scope", "Scope.c"), "old");
            // The IDE's context for a new project added to the open solution.
            object[] contextParams = { string.Empty, "Scope", Path.Combine(folder, "Scope"), Program.Folder, false, string.Empty, false };
            object[] customParams = new object[0];
            // Starts as success, so the failure assertion proves that Execute wrote to result.
            wizardResult result = wizardResult.wizardResultSuccess;

            // The lambda returns result only to fit WithDialogs' Func<T>; Host.Close answers the
            // error dialog.
            Host.WithDialogs(() => { new CviProjectWizard().Execute(Host.Ide.Dte, IntPtr.Zero, ref contextParams, ref customParams, ref result); return result; },
                             FinishWithACSource, Host.Close);
            Assert.Equal(wizardResult.wizardResultFailure, result);
            // The failed add must leave the open solution and its existing project in place.
            Assert.True(Host.Ide.Solution.IsOpen);
            Assert.Contains(existing, Host.Ide.ProjectFiles);
        }

        [Fact]
        public void BacksOutWithAMessageWhenCviIsNotInstalled()
        {
            string folder = Host.NewFolder();
            List<string> messages = new List<string>();
            // Moving the CVI folder away makes the install look missing. The finally block moves
            // it back even if the assert throws, because every later test needs it.
            Directory.Move(Host.CviDir, Host.CviDir + ".away");
            try
            {
                // Host.Read records each dialog's text; the check below expects exactly one
                // message.
                Assert.Equal(wizardResult.wizardResultBackOut, RunWizard(folder, Host.Read(messages)));
            }
            finally
            {
                Directory.Move(Host.CviDir + ".away", Host.CviDir);
            }
            Assert.Equal(new[] { Resources.CviWizards_CviNotInstalled }, messages);
            // Backing out writes no project file.
            Assert.False(File.Exists(Path.Combine(folder, "Scope", "Scope.vcproj")));
        }
    }
}
