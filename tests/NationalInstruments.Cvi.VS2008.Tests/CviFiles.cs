using System;
using System.IO;
using System.Text;

namespace NationalInstruments.Cvi.VS2008.Tests
{
    /// <summary>
    /// Writes the files of a CVI project: the .prj, its sources and binaries, .uir files in the
    /// stand-in engine's text form, and function panels.
    /// </summary>
    internal static class CviFiles
    {
        public const string Uir = "[Panel 1]\nCallback = MainPanelCB\nControl 2 = QuitCB\nControl 3 =\n" +
                                  "[Panel 1 Control 3 Page 0]\nControl 2 = PageCB\n" +
                                  "[Panel 2]\nControl 2 = QuitCB\n" +
                                  "[Menu Bar 1]\nItem 2 =\nItem 3 = OpenCB\n";

        /// <summary>
        /// Writes folder\name.prj: its header, one file section per "Type|path" (a path relative
        /// to the project), and the other sections given as text. Returns its path.
        /// </summary>
        public static string Prj(string folder, string name, string header, string sections, params string[] files)
        {
            StringBuilder prj = new StringBuilder("[Project Header]\n" + header + "\n\n");
            for (int i = 0; i < files.Length; i++)
            {
                string[] file = files[i].Split('|');
                prj.AppendFormat("[File {0:D4}]\nFile Type = \"{1}\"\nPath Is Rel = True\nPath Rel To = \"Project\"\nPath Rel Path = \"{2}\"\nExclude = False\n\n", i + 1, file[0], file[1]);
            }
            prj.Append(sections);
            return Write(folder, name + ".prj", prj.ToString());
        }

        public static string Write(string folder, string file, string text)
        {
            string path = Path.Combine(folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>An object file, 64-bit or 32-bit by its COFF machine type.</summary>
        public static string Obj(string folder, string file, bool is64Bit)
        {
            string path = Write(folder, file, string.Empty);
            File.WriteAllBytes(path, is64Bit ? new byte[] { 0x64, 0x86 } : new byte[] { 0x4c, 0x01 });
            return path;
        }

        /// <summary>
        /// A function panel of the given file format version, which auto-loads the panels named.
        /// </summary>
        public static string Fp(string folder, string file, int magic, int version, params string[] autoLoaded)
        {
            string path = Write(folder, file, string.Empty);
            MemoryStream panel = new MemoryStream();
            panel.Write(BigEndian(magic), 0, 4);
            panel.Write(BigEndian(version), 0, 4);
            panel.SetLength(48);
            if (autoLoaded.Length > 0)
            {
                // At 36, the position of the list: its count, then each name's length and name.
                panel.Position = 36;
                panel.Write(BigEndian(48), 0, 4);
                panel.Position = 48;
                panel.Write(BigEndian(autoLoaded.Length), 0, 4);
                foreach (string name in autoLoaded)
                {
                    panel.Write(BigEndian(name.Length), 0, 4);
                    panel.Write(Encoding.ASCII.GetBytes(name), 0, name.Length);
                }
            }
            File.WriteAllBytes(path, panel.ToArray());
            return path;
        }

        private static byte[] BigEndian(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
