// Program.cs
//
// devenv: a stand-in for Visual Studio 2008, which can't run here. It does the IDE's part
// for the add-in and no more: it registers the stand-in CVI installation (stubs/cvi) and
// itself as their installers would, starts a wizard through IDTWizard.Execute with the
// context parameters the IDE passes for a new project, or loads the add-in through
// Connect.OnConnection and builds, and saves the projects.
//
//   devenv new <ProjectName> <ProjectDir> [<SolutionName>] [--cvi DIR]
//   devenv convert <ProjectName> <ProjectDir> [--cvi DIR]
//   devenv build <Project.vcproj> [--clean]
//

using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using Extensibility;
using Microsoft.Win32;
using NationalInstruments.Cvi.VS2008;

namespace VisualStudio
{
    public static class Program
    {
        private const string Usage = "usage: devenv new <ProjectName> <ProjectDir> [<SolutionName>] [--cvi DIR]\n" +
                                     "       devenv convert <ProjectName> <ProjectDir> [--cvi DIR]\n" +
                                     "       devenv build <Project.vcproj> [--clean]";
        private const string NewProjectWizardType = "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}";
        private const string CallbackTable = "UIRCallbackTable.c";

        /// <summary>devenv's own folder, ending in a separator.</summary>
        public static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath) + Path.DirectorySeparatorChar;

        /// <summary>The stand-in CVI installation that the build copies beside devenv.</summary>
        public static readonly string CviFolder = Path.Combine(Folder, "cvi");

        [STAThread]
        public static int Main(string[] args)
        {
            List<string> words = new List<string>(args);
            bool clean = words.Remove("--clean");
            int cviOption = words.IndexOf("--cvi");
            string cviDir = Path.Combine(CviFolder, "CVI");
            if (cviOption >= 0 && cviOption + 1 < words.Count)
            {
                cviDir = Path.GetFullPath(words[cviOption + 1]);
                words.RemoveRange(cviOption, 2);
            }
            if (words.Count < 2 || (words[0] != "build" && words.Count < 3))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            Register(cviDir);
            Ide ide = new Ide();
            try
            {
                switch (words[0])
                {
                    case "new":
                        return Report(ide, RunWizard(ide, new CviProjectWizard(), words[1], words[2], words.Count > 3 ? words[3] : string.Empty));
                    case "convert":
                        return Report(ide, RunWizard(ide, new CviConversionWizard(), words[1], words[2], string.Empty));
                    case "build":
                        Console.WriteLine(Build(ide, words[1], clean) ? CallbackTable + " written" : CallbackTable + " not written");
                        return 0;
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }
            Console.Error.WriteLine(Usage);
            return 2;
        }

        /// <summary>
        /// Registers the CVI installation (cviDir is its CVI folder), the shared folders beside
        /// it, and this IDE, in the keys and values that their installers write.
        /// </summary>
        public static void Register(string cviDir)
        {
            Set(@"SOFTWARE\National Instruments\CVI\9.1", "InstallDir", cviDir);
            Set(@"SOFTWARE\National Instruments\CVI\9.1", "VersionYear", "2009");
            Set(@"Software\National Instruments\Common\Installer", "NISHAREDDIR", Path.Combine(CviFolder, "Shared"));
            Set(@"Software\National Instruments\Common\Installer", "NIPUBAPPDATADIR", Path.Combine(CviFolder, "AppData"));
            Set(@"SOFTWARE\VXIPNP_Alliance\VXIPNP\CurrentVersion", "FRAMEWORK_PATH", Path.Combine(CviFolder, "VXIPNP"));
            Set(@"SOFTWARE\Microsoft\VisualStudio\9.0\Setup\VC", "ProductDir", Folder);
            Set(@"SOFTWARE\Microsoft\VisualStudio\9.0\Help", "ms-help://MS.MSDNQTR.v90.en", string.Empty);
        }

        /// <summary>
        /// Runs a wizard as the IDE does for a new project in a new solution, and saves the
        /// projects when it succeeds.
        /// </summary>
        public static wizardResult RunWizard(Ide ide, IDTWizard wizard, string projectName, string projectDir, string solutionName)
        {
            object[] contextParams = { NewProjectWizardType, projectName, Path.GetFullPath(projectDir), Folder, true, solutionName, false };
            object[] customParams = new object[0];
            wizardResult result = wizardResult.wizardResultFailure;
            wizard.Execute(ide.Dte, IntPtr.Zero, ref contextParams, ref customParams, ref result);
            if (result == wizardResult.wizardResultSuccess)
            {
                ide.Save();
            }
            return result;
        }

        /// <summary>
        /// Opens the project, loads the add-in, builds the solution (or cleans it), unloads the
        /// add-in and saves the project. Returns whether the callback table was written.
        /// </summary>
        public static bool Build(Ide ide, string projectFile, bool clean)
        {
            string callbackTable = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(projectFile)), CallbackTable);
            DateTime before = File.GetLastWriteTimeUtc(callbackTable);
            ide.Solution.Close(false);
            ide.Open(Path.GetFullPath(projectFile));

            Connect addIn = new Connect();
            Array custom = new object[0];
            addIn.OnConnection(ide.Dte, ext_ConnectMode.ext_cm_Startup, new Automation(typeof(AddIn)).Proxy, ref custom);
            if (clean)
            {
                ide.Solution.SolutionBuild.Clean(true);
            }
            else
            {
                ide.Solution.SolutionBuild.Build(true);
            }
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            ide.Save();
            return File.GetLastWriteTimeUtc(callbackTable) != before;
        }

        private static int Report(Ide ide, wizardResult result)
        {
            Console.WriteLine(result);
            if (result == wizardResult.wizardResultSuccess)
            {
                foreach (string projectFile in ide.ProjectFiles)
                {
                    Console.WriteLine("Project saved to " + projectFile);
                }
                return 0;
            }
            return 1;
        }

        private static void Set(string key, string name, string value)
        {
            using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(key))
            {
                registryKey.SetValue(name, value);
            }
        }
    }
}
