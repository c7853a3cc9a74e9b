/*
 * Tests the add-in's build step through Program.Build, which opens a converted project, connects
 * the add-in, builds or cleans, and returns whether UIRCallbackTable.c got a new write time. Each
 * test converts a fresh CVI project in its own folder, so the table already exists before any
 * build. EditUir then changes ui\main.uir so that it is later than that table. The tests check
 * when a build rewrites the table and when it leaves it alone, and that a failure to write it ends
 * in a dialog message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using EnvDTE;
using Xunit;
using Program = VisualStudio.Program;

namespace NationalInstruments.Cvi.VS2008.Tests
{
    public class AddInManagerTests
    {
        /// <summary>A project that the conversion wizard made, with its callback table of ui\main.uir.</summary>
        private static string ConvertedProject(string folder)
        {
            // The header is only a version and a target type, so the project has no Flags line.
            string prj = CviConversionWizardTests.WriteCviProject(folder, "Version = 910\nTarget Type = \"Executable\"");
            Assert.Equal(wizardResult.wizardResultSuccess, CviConversionWizardTests.Convert(prj, Path.Combine(folder, "ScopeVC")));
            return Path.Combine(folder, "ScopeVC", "ScopeVC.vcproj");
        }

        /// <summary>Edits the .uir as a user does, after its table was made.</summary>
        private static void EditUir(string folder)
        {
            string uir = Path.Combine(folder, "Cvi", "ui", "main.uir");
            // Control 3 has no callback in CviFiles.Uir, so naming ResizeCB there gives the table
            // a callback that the tests can search for.
            File.WriteAllText(uir, CviFiles.Uir.Replace("Control 3 =", "Control 3 = ResizeCB"));
            // Moving the write time a minute ahead makes the .uir later than the table that the
            // conversion has just written.
            File.SetLastWriteTime(uir, DateTime.Now.AddMinutes(1));
        }

        private static string Table(string folder)
        {
            return Path.Combine(folder, "ScopeVC", "UIRCallbackTable.c");
        }

        [Fact]
        public void BuildWritesTheTableOfAnEditedUirAgain()
        {
            string folder = Host.NewFolder();
            string project = ConvertedProject(folder);
            EditUir(folder);

            // True means the table's write time changed during the build.
            Assert.True(Program.Build(Host.Ide, project, false));
            Assert.Contains("int __cdecl ResizeCB(int panel, int control,", File.ReadAllText(Table(folder)));
        }

        [Fact]
        public void AnUnchangedUirOrACleanLeavesTheTable()
        {
            string folder = Host.NewFolder();
            string project = ConvertedProject(folder);

            // With no edit, the build leaves the table's write time as it was.
            Assert.False(Program.Build(Host.Ide, project, false));
            EditUir(folder);
            // A clean after the edit does not rewrite the table either, so the old table still
            // lacks ResizeCB.
            Assert.False(Program.Build(Host.Ide, project, true));
            Assert.DoesNotContain("ResizeCB", File.ReadAllText(Table(folder)));
        }

        [Fact]
        public void AProjectThatLinksNoCviLibraryIsLeftAlone()
        {
            string folder = Host.NewFolder();
            string project = ConvertedProject(folder);
            XmlDocument document = new XmlDocument();
            document.Load(project);
            // Every linker tool's dependencies become user32.lib, so no configuration links a CVI
            // library even though the .uir is edited.
            foreach (XmlElement linker in document.SelectNodes("//Tool[@Name='VCLinkerTool']"))
            {
                linker.SetAttribute("AdditionalDependencies", "user32.lib");
            }
            document.Save(project);
            EditUir(folder);

            Assert.False(Program.Build(Host.Ide, project, false));
        }

        [Fact]
        public void AFailureGoesToTheErrorDialogInsteadOfTheBuild()
        {
            string folder = Host.NewFolder();
            string project = ConvertedProject(folder);
            // A folder where the table is to be written makes writing it fail.
            File.Delete(Table(folder));
            Directory.CreateDirectory(Table(folder));
            EditUir(folder);
            List<string> messages = new List<string>();

            // Host.WithDialogs runs the build, and Host.Read takes the dialog it raises into
            // messages; the test expects that one message in place of an exception.
            Host.WithDialogs(() => Program.Build(Host.Ide, project, false), Host.Read(messages));
            Assert.Equal(new[] { Resources.UnExpectedError }, messages);
        }
    }
}
