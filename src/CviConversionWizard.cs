/*
 * Converts a LabWindows/CVI project file into a Visual C++ project from a Visual Studio wizard, by
 * overriding the hooks of the CviWizards base class. ShowDialog runs a one-step dialog that fills
 * the shared options object, loads the chosen project into _cviProject, refuses real-time
 * projects, and queues a generated callback-table source when the project has .uir files. The
 * later overrides all read that loaded _cviProject, so they depend on ShowDialog having succeeded
 * first. They add files and filters, fill in compiler, linker and post-build settings, and report
 * function panels whose headers or implementations were not found.
 */
namespace NationalInstruments.Cvi.VS2008 {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;

    using EnvDTE;

    using Microsoft.VisualStudio.VCProjectEngine;

    // CAREFUL: These GUIDs for the wizard are INSTRUMENTAL for the VS .NET IDE.  Regenerate
    // both of them when copying this class.  These ID's MUST MATCH the ID's in the .vsdir
    // file for the wizard.
    [ComVisible(true), ProgIdAttribute("NationalInstruments.Cvi.VS2008.CviConversionWizard"), GuidAttribute("AB947056-EF6E-479d-A004-361ED062C58E")]
    public class CviConversionWizard : CviWizards, IDTWizard {
        private const char SemiColon = ';';
        private const string WizardName = "CviConvWiz";
        /// <summary>
        /// These three formats lay out each OpenEditor warning: the heading followed by a blank
        /// line, then one indented line per file name, then a blank line before the
        /// more-information text.
        /// </summary>
        private const string OpenEditorFormat1 = "{0}\r\n\r\n";
    private const string OpenEditorFormat2 = "    {0}\r\n";
        private const string OpenEditorFormat3 = "\r\n{0}";
        private const string QuoteFormat = "\"{0}\"";
        /// <summary>
        /// Each path is quoted and followed by ';', so "C:\a" and "C:\b" become "C:\a";"C:\b"; and
        /// GetCoalescedPathsString then strips the final ';'.
        /// </summary>
        private const string QuoteThenSemicolonFormat = "\"{0}\";";
        private const string CompilerDefinesFormat = ";{0}";
        /// <summary>
        /// The leading space separates each quoted library from the text before it, because these
        /// are appended straight after the libraries returned by Config.CVI.GetAdditionalLibs.
        /// </summary>
        private const string ProjectLibsFormat = " \"{0}\"";
        private const string PostBuildMkdirFormat = "mkdir \"$(OutDir)\\{0}\"\r\n";
        private const string PostBuildCopyToSubDirectoryFormat = "copy \"{0}\" \"$(OutDir)\\{1}\"\r\n";
        private const string PostBuildCopyFormat = "copy \"{0}\" \"$(OutDir)\"\r\n";
        /// <summary>
        /// Argument {0} receives the wizard's base preprocessor definition and {1} receives
        /// GetCompilerDefinesString. Every format uses both arguments.
        /// </summary>
        private const string Debug32PreprocessorFormat = "WIN32;_DEBUG;_NI_mswin32_;{0}{1}";
        private const string Release32PreprocessorFormat = "WIN32;NDEBUG;_NI_mswin32_;{0}{1}";
        /// <summary>
        /// The 64-bit formats add WIN64 and use _NI_mswin64_ in place of _NI_mswin32_; the rest of
        /// the layout matches the 32-bit formats.
        /// </summary>
        private const string Debug64PreprocessorFormat = "WIN32;WIN64;_DEBUG;_NI_mswin64_;{0}{1}";
        private const string Release64PreprocessorFormat = "WIN32;WIN64;NDEBUG;_NI_mswin64_;{0}{1}";
        /// <summary>
        /// When this object is a user library for the project's CVI version, GenerateProjectFiles
        /// adds the toolbox header and source to the project.
        /// </summary>
        private const string ToolBoxObj = "toolbox.obj";
        private const string ToolBoxHeader = "toolbox.h";
        private const string ToolBoxSource = "toolbox.c";

        /// <summary>
        /// Created empty in the constructor and filled by Load in ShowDialog; every later override
        /// reads the loaded project from here.
        /// </summary>
        private CviProject _cviProject;
        private string _callbackTable;
        /// <summary>
        /// Set in ShowDialog from the configured toolbox path, and read by GenerateProjectFiles
        /// when it adds the toolbox files.
        /// </summary>
        private string _toolboxHeader;
        private string _toolboxSource;
        /// <summary>
        /// The same instance is handed to the dialog step, so ProjectPath is read here after the
        /// user has filled it in.
        /// </summary>
        private CviConversionWizardOptions _wizardOptions;

        public CviConversionWizard()
            : base(WizardName) {
            _wizardOptions = new CviConversionWizardOptions();

            // Create CviProject
            _cviProject = new CviProject();
        }

        #region Abstract member implementation
        /// <summary>
        /// Maps the loaded project's target kind onto the base class's names; any target outside
        /// the four cases yields an empty string.
        /// </summary>
        protected override string TargetType {
            get {
                string targetType = string.Empty;

                switch (_cviProject.Target) {
                    case CviProject.TargetType.Exe:
                        targetType = Exe;
                        break;
                    case CviProject.TargetType.Dll:
                        targetType = Dll;
                        break;
                    case CviProject.TargetType.Lib:
                        targetType = Lib;
                        break;
                    case CviProject.TargetType.Console:
                        targetType = Console;
                        break;
                }

                return targetType;
            }
        }

        protected override string Debug32PreprocessorDef {
            get { return Debug32PreprocessorFormat; }
        }

        protected override string Release32PreprocessorDef {
            get { return Release32PreprocessorFormat; }
        }

        protected override string Debug64PreprocessorDef {
            get { return Debug64PreprocessorFormat; }
        }

        protected override string Release64PreprocessorDef {
            get { return Release64PreprocessorFormat; }
        }

        protected override wizardResult ShowDialog() {
            // Starts as back-out, so any early return other than the dialog's own result cancels
            // the wizard.
            wizardResult result = wizardResult.wizardResultBackOut;

            // Set up toolbox file paths
            _toolboxHeader = StringUtil.EnsureTrailingBackslash(Config.CVI.ToolboxPath) + ToolBoxHeader;
            // EnsureTrailingBackslash keeps the join correct whether or not the configured path
            // ends in '\'; for example, "C:\tb" gives "C:\tb\toolbox.c".
            _toolboxSource = StringUtil.EnsureTrailingBackslash(Config.CVI.ToolboxPath) + ToolBoxSource;

            List<WizardStep> options = new List<WizardStep>();
            options.Add(new CviConversionWizardStep(_wizardOptions));

            using (WizardDialog dialog = new WizardDialog(Resources.CviConversionWizard_Title + " - " + ProjectName, options)) {
                result = dialog.ShowDialog();

                // Cancel or back leaves the wizard before anything is loaded, passing the dialog's
                // result through unchanged.
                if (result != wizardResult.wizardResultSuccess) {
                    return result;
                }

                _cviProject.Load(_wizardOptions.ProjectPath);

                // Real-Time projects are not supported
                if (_cviProject.Runtime == CviProject.RuntimeSupport.LvRealTime) {
                    // Real-time projects are rejected after loading: a warning is shown and the
                    // wizard backs out without setting up configurations.
                    MessageBox.Show(Resources.CviConversionWizard_CannotConvertRTProj,
                        Resources.LabWindowsCVI, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return wizardResult.wizardResultBackOut;
                }

                // Handle User-specified callback table
                if (_cviProject.HasUirFiles) {
                    // A bare file name is queued here as an included C source so that
                    // AddProjectFiles picks it up with the other sources. The file itself is
                    // written into ProjectDir by HandleCallbackTable during GenerateProjectFiles.
                    CviProjectFile callbackTableFile = new CviProjectFile();
                    callbackTableFile.Exclude = false;      // Include
                    callbackTableFile.FileType = CviProjectFile.ProjectFileType.CSource;
                    callbackTableFile.Path = "UIRCallbackTable.c";
                    _cviProject.ProjectFiles.Add(callbackTableFile);
                }

                // Reached only when the dialog succeeded and the loaded project is not real-time.
                SetUpConfigurationInformation();
            }

            return result;
        }

        protected override void GenerateProjectFiles(Project project) {
            // Add toolbox files if necessary
            if (Config.CVI.IsUserLibrary(ToolBoxObj, _cviProject.Version)) {
                CviProjectFile tbHeaderFile = new CviProjectFile();
                CviProjectFile tbSourceFile = new CviProjectFile();
                tbHeaderFile.Exclude = false;
                tbSourceFile.Exclude = false;
                tbHeaderFile.FileType = CviProjectFile.ProjectFileType.Include;
                tbSourceFile.FileType = CviProjectFile.ProjectFileType.CSource;
                tbHeaderFile.Path = _toolboxHeader;
                tbSourceFile.Path = _toolboxSource;
                _cviProject.ProjectFiles.Add(tbHeaderFile);
                _cviProject.ProjectFiles.Add(tbSourceFile);
            }

            _callbackTable = ProjectDir + "UIRCallbackTable.c";

            // Runs before the files are added, so the generated UIRCallbackTable.c exists in
            // ProjectDir by the time its project item is created.
            HandleCallbackTable();

            // Add project files
            AddProjectFiles(project, CviProjectFile.ProjectFileType.CSource);
            AddProjectFiles(project, CviProjectFile.ProjectFileType.Include);
            AddProjectFiles(project, CviProjectFile.ProjectFileType.Object);
            AddProjectFiles(project, CviProjectFile.ProjectFileType.Uir);
            AddProjectFiles(project, CviProjectFile.ProjectFileType.Unknown);
        }

        protected override void SetUpCompilerOptions(VCCLCompilerTool compilerTool, string preprocessorFormat, runtimeLibraryOption runtimeLibrary) {
            // GetCompilerDefinesString puts a ';' before each define, so it can follow the base
            // definition directly. With base "X" and defines A and B, the 32-bit debug format
            // gives "WIN32;_DEBUG;_NI_mswin32_;X;A;B".
            compilerTool.PreprocessorDefinitions = string.Format(preprocessorFormat, _preprocessorDefinition, GetCompilerDefinesString());
            // The default include paths come first, followed by the project's own paths that are
            // not already present (compared without regard to case).
            compilerTool.AdditionalIncludeDirectories = GetCoalescedIncludePathsString();
            compilerTool.RuntimeLibrary = runtimeLibrary;
        }

        protected override void SetUpLinkerOptions(VCLinkerTool linkerTool, VCConfiguration config) {
            // Set up project libs and additional library directories
            linkerTool.AdditionalDependencies = string.Format("{0}{1}",
                Config.CVI.GetAdditionalLibs(_cviProject.Version, _cviProject.Runtime, _cviProject.Target, config),
                GetAdditionalProjectLibs(config));
            // The directories are quoted and joined with ';', in the same way as the include
            // paths.
            linkerTool.AdditionalLibraryDirectories = GetCoalescedPathsString(CviProject.GetDefaultLinkerInputPaths(config));
            linkerTool.SubSystem = _subSystem;

            // Add image base load address if it was specified
            if (_cviProject.ImageBaseAddress != -1) {
                // -1 marks an image base that the project did not specify; any other value is
                // written as a decimal string.
                linkerTool.BaseAddress = _cviProject.ImageBaseAddress.ToString();
            }

            // The switch is appended to the existing options, with a leading space, rather than
            // replacing them. It stops the linker from searching MSVCRT as a default library.
            linkerTool.AdditionalOptions += " /NODEFAULTLIB:MSVCRT";

        }

        protected override void SetUpPostBuildEventOptions(VCPostBuildEventTool postBuildEventTool) {
            postBuildEventTool.CommandLine = GetPostBuildEventString();
        }

        /// <summary>
        /// The output file is "$(OutDir)/" followed by the project name, a dot and the base class's
        /// _extension; the configuration type also comes from base-class state.
        /// </summary>
        protected override void SetUpCommonOptions(VCConfiguration config, VCLinkerTool linkerTool) {
            // Set up output file
            linkerTool.OutputFile = string.Format("$(OutDir)/{0}.{1}", ProjectName, _extension);
            config.ConfigurationType = _configurationType;
        }

        protected override void UpdateProject(Project project) {
            CviProjectUpdater.UpdateCallbackTimestamp(project);
        }

        /// <summary>
        /// Shows up to two separate warnings, one for function panels missing headers and then one
        /// for those missing implementations. Nothing is shown when both lists are empty.
        /// </summary>
        protected override void OpenEditor() {
            int numMissingHeaders = _cviProject.FPsMissingHeaders.Count;
            int numMissingImpls = _cviProject.FPsMissingImplementations.Count;
            if (numMissingHeaders > 0 || numMissingImpls > 0) {
                if (numMissingHeaders > 0) {

                    StringBuilder messageBuilder = new StringBuilder();
                    // Opening text
                    messageBuilder.AppendFormat(OpenEditorFormat1,
                        Resources.CviConversionWizard_FpFileHeadersNotFound);
                    // File names
                    foreach (string fpFileName in _cviProject.FPsMissingHeaders) {
                        messageBuilder.AppendFormat(OpenEditorFormat2, fpFileName);
                    }
                    // More information info
                    messageBuilder.AppendFormat(OpenEditorFormat3,
                        Resources.CviConversionWizard_FpFileHeadersNotFoundMoreInfo);

                    MessageBox.Show(messageBuilder.ToString(), Resources.LabWindowsCVI, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                if (numMissingImpls > 0) {

                    StringBuilder messageBuilder = new StringBuilder();
                    // Opening text
                    messageBuilder.AppendFormat(OpenEditorFormat1,
                        Resources.CviConversionWizard_FpFileImplsNotFound);
                    // File names
                    foreach (string fpFileName in _cviProject.FPsMissingImplementations) {
                        messageBuilder.AppendFormat(OpenEditorFormat2, fpFileName);
                    }
                    // More information info
                    messageBuilder.AppendFormat(OpenEditorFormat3,
                        Resources.CviConversionWizard_FpFileImplsNotFoundMoreInfo);

                    MessageBox.Show(messageBuilder.ToString(), Resources.LabWindowsCVI, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Adds every non-excluded file of one type. A filter is created once for each distinct
        /// extension within this call, because extensionList is local and starts empty on every
        /// call. CanAddFile gates each file, so a file the project refuses is skipped rather than
        /// added.
        /// </summary>
        private void AddProjectFiles(Project project, CviProjectFile.ProjectFileType fileType) {
            // Iterate .prj ProjectFiles list, adding each one specified with fileType
            List<string> extensionList = new List<string>();
            foreach (CviProjectFile file in _cviProject.ProjectFiles) {
                // Include all files that are not excluded and are of the passed in fileType
                if (!file.Exclude && file.FileType == fileType) {
                    // Must create files in project folders
                    if (!extensionList.Contains(Path.GetExtension(file.Path))) {
                        AddFilterForFile(project, file.Path);
                        extensionList.Add(Path.GetExtension(file.Path));
                    }

                    if (((VCProject)project.Object).CanAddFile(file.Path)) {
                        // Actually create project file
                        ProjectItem projItem = project.ProjectItems.AddFromFile(file.Path);

                        if (file.FileType == CviProjectFile.ProjectFileType.Object) {
                            // Need to exclude compilation for .obj files whose
                            // platform doesn't match the current project platform
                            foreach (VCFileConfiguration config in (IVCCollection)((VCFile)projItem.Object).FileConfigurations) {
                                string platform = ((VCPlatform)((VCConfiguration)config.ProjectConfiguration).Platform).Name;
                                if ((platform.Equals("x64") && file.Is32BitBinary)      // x64 project w/ 32-bit .obj
                                    ||
                                    (platform.Equals("Win32") && file.Is64BitBinary)) { // Win32 project w/ 64-bit .obj
                                    config.ExcludedFromBuild = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Quotes each path and joins them with ';'. For example, C:\a and C:\b give "C:\a";"C:\b".
        /// An empty list gives an empty string.
        /// </summary>
        private string GetCoalescedPathsString(List<string> pathsList) {
            // Build string of all paths
            StringBuilder coalescedPathsBuilder = new StringBuilder();
            foreach (string path in pathsList) {
                coalescedPathsBuilder.AppendFormat(QuoteThenSemicolonFormat, path);
            }

            // Remove last semi-colon
            if (coalescedPathsBuilder.Length > 0 && coalescedPathsBuilder[coalescedPathsBuilder.Length - 1] == SemiColon) {
                coalescedPathsBuilder.Remove(coalescedPathsBuilder.Length - 1, 1);
            }

            return coalescedPathsBuilder.ToString();
        }

        private string GetCoalescedIncludePathsString() {
            // Start with default paths
            List<string> includePaths = CviProject.GetDefaultIncludePaths();

            // Add .prj-specified include paths if they are not already there
            foreach (string path in _cviProject.IncludePaths) {
                // Because added paths join the list being checked, duplicates among the project's
                // own paths are dropped as well, not just those already in the defaults.
                if (!StringUtil.CollectionContainsNoCase(includePaths, path)) {
                    includePaths.Add(path);
                }
            }

            return GetCoalescedPathsString(includePaths);
        }

        /// <summary>
        /// Each define is prefixed with ';', so A and B give ";A;B" and an empty list gives "".
        /// This lets the result be appended directly after another definition.
        /// </summary>
        private string GetCompilerDefinesString() {
            StringBuilder compilerDefinesString = new StringBuilder();

            // Build string of all compiler defines
            foreach (string compilerDefine in _cviProject.CompilerDefines) {
                compilerDefinesString.AppendFormat(CompilerDefinesFormat, compilerDefine);
            }

            return compilerDefinesString.ToString();
        }

        /// <summary>
        /// Builds the post-build command text for .uir files, and for other unknown-type files, but
        /// only those whose folder lies under the project directory. For a file in a subfolder, it
        /// emits one mkdir per distinct subfolder, a copy into that subfolder and a copy into
        /// $(OutDir). For a file directly in the project folder, only the last copy is emitted.
        /// Trim removes the final CRLF.
        /// </summary>
        private string GetPostBuildEventString() {
            StringBuilder postBuildEventsString = new StringBuilder();
            List<string> postBuildEvents = new List<string>();

            // Create .uir post-build event commands
            foreach (CviProjectFile file in _cviProject.ProjectFiles) {
                if (file.FileType == CviProjectFile.ProjectFileType.Uir) {
                    // For .uir files in subdirectories under the project directory, generate custom post-build command
                    string subDirectory = GetSubDirectory(Path.GetDirectoryName(file.Path));
                    if (subDirectory != null && subDirectory != string.Empty) {
                        string postBuildMkdirCommand = string.Format(PostBuildMkdirFormat, subDirectory);
                        // A mkdir is emitted only once per subfolder even when several files share
                        // it; the copy commands are added every time.
                        if (!postBuildEvents.Contains(postBuildMkdirCommand)) {
                            postBuildEvents.Add(postBuildMkdirCommand);
                        }
                        postBuildEvents.Add(string.Format(PostBuildCopyToSubDirectoryFormat, file.Path, subDirectory));
                    }
                    postBuildEvents.Add(string.Format(PostBuildCopyFormat, file.Path));
                }
                // If the .dll file is located under the project directory (e.g. installed with cutting-edge DLLs)
                // copy the file to the (usually subfolderized) target build directory.
                else if (file.FileType == CviProjectFile.ProjectFileType.Unknown &&
                            StringUtil.EnsureTrailingBackslash(Path.GetDirectoryName(file.Path)).StartsWith(_cviProject.PrjDir)) {
                    string subDirectory = GetSubDirectory(Path.GetDirectoryName(file.Path));
                    if (subDirectory != null && subDirectory != string.Empty) {
                        string postBuildMkdirCommand = string.Format(PostBuildMkdirFormat, subDirectory);
                        if (!postBuildEvents.Contains(postBuildMkdirCommand)) {
                            postBuildEvents.Add(postBuildMkdirCommand);
                        }
                        postBuildEvents.Add(string.Format(PostBuildCopyToSubDirectoryFormat, file.Path, subDirectory));
                    }
                    postBuildEvents.Add(string.Format(PostBuildCopyFormat, file.Path));
                }
            }
            foreach (string postBuildEvent in postBuildEvents) {
                postBuildEventsString.Append(postBuildEvent);
            }

            return postBuildEventsString.ToString().Trim();
        }

        private string GetSubDirectory(string directory) {
            // The comparison is case-sensitive, so a path that differs from PrjDir only in letter
            // case is treated as lying outside the project.
            if (!directory.StartsWith(_cviProject.PrjDir)) {
                return string.Empty;
            }

            // Current directory is under project directory, return subdirectory
            return directory.Replace(_cviProject.PrjDir, string.Empty);
        }

        private string GetAdditionalProjectLibs(VCConfiguration config) {
            // Generate project library dependencies
            StringBuilder projectLibsBuilder = new StringBuilder();
            // Only the platform name "x64" counts as 64-bit; every other platform selects
            // libraries flagged as 32-bit.
            bool is64BitConfig = ((VCPlatform)config.Platform).Name == "x64";
            foreach (CviProjectFile file in _cviProject.ProjectFiles) {
                if (file.FileType == CviProjectFile.ProjectFileType.Library) {
                    // Exclude project libs for incompatible bit-widths
                    if (is64BitConfig && file.Is64BitBinary || !is64BitConfig && file.Is32BitBinary) {
                        projectLibsBuilder.AppendFormat(ProjectLibsFormat, file.Path);
                    }
                }
            }
            return projectLibsBuilder.ToString();
        }

        private void HandleCallbackTable() {
            // Generate the callback table function
            if (_cviProject.HasUirFiles) {
                // The .uir paths are collected in project-file order and passed to CviUiResource,
                // which writes the table into ProjectDir.
                List<string> uirFilePaths = new List<string>();

                foreach (CviProjectFile file in _cviProject.ProjectFiles) {
                    if (file.FileType == CviProjectFile.ProjectFileType.Uir) {
                        uirFilePaths.Add(file.Path);
                    }
                }

                CviUiResource.WriteCallbackTable(uirFilePaths, ProjectDir);
            }
        }
        #endregion
    }
}
