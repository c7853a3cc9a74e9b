/*
 * Checks the C file that CviUiResource.WriteCallbackTable writes into a folder from a list of .uir
 * files. The file should hold one declaration and one table entry per distinct callback, with a
 * matching count, and pass gcc's syntax check. A .uir with no callbacks still writes the file,
 * replacing its old content.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace NationalInstruments.Cvi.VS2008.Tests
{
    public class CviUiResourceTests
    {
        [Fact]
        public void TheTableHoldsEveryCallbackOfTheUirFilesOnce()
        {
            string folder = Host.NewFolder();
            string uir = CviFiles.Write(folder, "main.uir", CviFiles.Uir);
            // This second file adds OtherCB, bringing the table to 5 symbols together with the
            // callbacks in CviFiles.Uir.
            string other = CviFiles.Write(folder, "other.uir", "[Panel 1]\nControl 2 = OtherCB\n");

            CviUiResource.WriteCallbackTable(new List<string> { uir, other }, folder);

            string table = File.ReadAllText(Path.Combine(folder, "UIRCallbackTable.c"));
            Assert.Contains("int __cdecl MainPanelCB(int panel, int event, void* callbackData, int eventData1, int eventData2);", table);
            Assert.Contains("int __cdecl PageCB(int panel, int control, int event, void* callbackData, int eventData1, int eventData2);", table);
            Assert.Contains("void __cdecl OpenCB(int menuBarHandle, int menuItemID, void* callbackData, int panelHandle);", table);
            Assert.Contains("int __UICallbackSymbolCount = 5;", table);
            Assert.Contains("ExeSymbol __UICallbackSymbols [5] =", table);
            // Splitting on the declaration's start gives two pieces only if it occurs exactly
            // once, so QuitCB is declared a single time.
            Assert.Equal(2, table.Split(new[] { "int __cdecl QuitCB(" }, System.StringSplitOptions.None).Length);
            Assert.Contains("{\"_QuitCB\", (void*)QuitCB, 1, 0},", table);
            // Symbol names gain a leading underscore; the last entry has no trailing comma and is
            // followed by CRLF and the closing brace.
            Assert.Contains("{\"_OtherCB\", (void*)OtherCB, 1, 0}\r\n};", table);

            // The table is C that a compiler takes (__cdecl is the Windows compilers' own word).
            System.Diagnostics.Process gcc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("gcc", "-fsyntax-only -D__cdecl= -x c UIRCallbackTable.c") { WorkingDirectory = folder, UseShellExecute = false });
            gcc.WaitForExit();
            Assert.Equal(0, gcc.ExitCode);
        }

        [Fact]
        public void AUirWithoutCallbacksGivesAnEmptyTable()
        {
            string folder = Host.NewFolder();
            // Items whose value is empty count as having no callback.
            string uir = CviFiles.Write(folder, "plain.uir", "[Panel 1]\nControl 2 =\n[Menu Bar 1]\nItem 2 =\n");
            // The earlier content shows that the table file is overwritten rather than appended to
            // or left alone.
            File.WriteAllText(Path.Combine(folder, "UIRCallbackTable.c"), "old");

            CviUiResource.WriteCallbackTable(new List<string> { uir }, folder);

            string table = File.ReadAllText(Path.Combine(folder, "UIRCallbackTable.c"));
            Assert.Contains("int __UICallbackSymbolCount = 0;", table);
            Assert.DoesNotContain("old", table);
        }
    }
}
