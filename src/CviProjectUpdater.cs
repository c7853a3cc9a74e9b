using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using Microsoft.VisualStudio.VCProjectEngine;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// Keeps the UIR callback table of a CVI project in step with its .uir files.
    /// </summary>
    internal sealed class CviProjectUpdater
    {
        private const string CallbackTableFile = "UIRCallbackTable.c";
        private const string UirExtension = ".uir";

        private CviProjectUpdater()
        {
        }

        /// <summary>
        /// Writes the callback table again, and adds it to the project, when the project has .uir
        /// files and the table is missing or older than one of them.
        /// </summary>
        public static void HandleCallbackTable(Project project)
        {
            VcProject vcProject = new VcProject(project.Object as VCProject);
            List<string> uirFiles = new List<string>();
            foreach (VCFile file in (IVCCollection)vcProject.Project.Files)
            {
                if (StringUtil.CompareNoCase(Path.GetExtension(file.FullPath), UirExtension))
                {
                    uirFiles.Add(file.FullPath);
                }
            }
            if (uirFiles.Count == 0)
            {
                return;
            }

            string callbackTable = GetCallbackTablePath(vcProject);
            bool isOutOfDate = !File.Exists(callbackTable);
            foreach (string uirFile in uirFiles)
            {
                if (File.GetLastWriteTime(uirFile) > File.GetLastWriteTime(callbackTable))
                {
                    isOutOfDate = true;
                }
            }
            if (!isOutOfDate)
            {
                return;
            }

            CviUiResource.WriteCallbackTable(uirFiles, Path.GetDirectoryName(callbackTable));
            vcProject.AddToProject(callbackTable);
            UpdateCallbackTimestamp(project);
        }

        /// <summary>
        /// Stamps the callback table with the current time, so that it counts as newer than the
        /// .uir files it was made from.
        /// </summary>
        public static void UpdateCallbackTimestamp(Project project)
        {
            string callbackTable = GetCallbackTablePath(new VcProject(project.Object as VCProject));
            if (File.Exists(callbackTable))
            {
                File.SetLastWriteTime(callbackTable, DateTime.Now);
            }
        }

        private static string GetCallbackTablePath(VcProject vcProject)
        {
            string callbackTable = vcProject.GetCppItemFullPath(CallbackTableFile);
            return (callbackTable != null) ? callbackTable : vcProject.Directory + CallbackTableFile;
        }
    }
}
