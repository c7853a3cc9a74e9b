/*
 * Creates a Visual Studio project, and a solution when asked, from the wizard's context array.
 * VsProjectWizard.Initialize works out the project and solution names, directories and file names.
 * Execute then runs the abstract RunWizard, passes the active project to UpdateProject, marks
 * every solution configuration to build and calls OpenEditor. CviWizards specializes this for C
 * projects: it checks that CVI is installed, adds a project from a template in its wizard
 * directory and configures each build configuration's tools through abstract hooks. A COM failure
 * in RunWizard triggers RollBack, which removes what was created. CviUiCallback separately formats
 * C prototypes for UI callbacks.
 */
using System;
using System.IO;
using System.Collections;
using EnvDTE;
using EnvDTE80;

 
namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// Base class used to manage VC projects for project wizards.
    /// This class inherits the member functions and variables that manage project and solution
    /// creation processes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class VsProjectWizard : VsWizard
    {
        /// <summary>
        /// Private indexing constants for project wizard information.
        /// </summary>
        private const int ProjectNameIndex = 1;
        /// <summary>
        /// Initialize reads positions 1, 2, 4 and 5 of the wizard context array through these
        /// names: project name, project directory, the create-new-solution flag and the solution
        /// name.
        /// </summary>
        private const int ProjectDirIndex = 2;
        private const int CurrentSolutionIndex = 4;
        private const int SolutionNameIndex = 5;
        private const int NumContextParams = 7;
        private const int GuidContextParam = 0;
        private const int NameContextParam = 1;
        private const int ProjectItemsContextParam = 2;
        private const int DirectoryContextParam = 3;
        private const int FileNameContextParam = 4;
        private const int EmptyContextParam = 5;
        private const int FalseContextParam = 6;
        private const string MxbExt = ".mxb";

        /// <summary>
        /// Default path information needed to create new projects with the wizard.
        /// </summary>
        protected const string ResourceDir = @"res\"; // resources for wizards
        /// <summary>
        /// Initialize appends one of the three project extensions to the project name, chosen by
        /// ProjectType, and appends SolutionExt to the solution name.
        /// </summary>
        protected const string SolutionExt = ".sln";
        protected const string CppProjectExt = ".vcproj";
        protected const string CsProjectExt = ".csproj";
        protected const string VbProjectExt = ".vbproj";
        protected const string DefaultDataFile = "Project.xml";

        /// <summary>
        /// Guid that contains a list of projects that can be added to a solution.
        /// </summary>
        private const string AddNewItemGuid = "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}";
        private const char BackslashChar = '\\';
        private const string GuidFormat = "B";
        private const string BackslashStr = @"\";
        private const string ProjectTypeStateError = "Unreachable State - Unaccounted project type value.";
        private const string SolutionStateError = "Unreachable State - Unaccounted solution create option.";

        /// <summary>
        /// The project type determines which editor is activated when the 'Finish' button is clicked.
        /// </summary>
        internal enum ProjectType : int
        {
            Cpp,
            CSharp,
            Vb
        }

        /// <summary>
        /// This enumerated type defines whether the manage project wizard will
        /// close an existing solution before beginning the managed editor CVI wizard (CloseSolution)
        /// or if the CVI project will be put into the currently open solution (AddToSolution).
        /// </summary>
        internal enum SolutionCreateOption : int
        {
            CloseSolution,
            AddToSolution
        }

        /// <summary>
        /// Until Initialize runs, every path and name field holds an empty string and
        /// _contextParams is null; Initialize overwrites them all.
        /// </summary>
        private string _projectName;
        private string _projectDir;
        private string _projectFileName;
        private string _solutionName;
        private string _solutionDir;
        private string _solutionFileName;
        /// <summary>
        /// Not set by the constructor, so it stays null until WizardPath is assigned; CviWizards
        /// assigns it in its constructor.
        /// </summary>
        private string _wizardPath;
        /// <summary>
        /// Keeps the array given to Initialize so that Execute can pass it by reference to
        /// RunWizard, which may replace it.
        /// </summary>
        private object[] _contextParams;
        private Hashtable _tasks;
        private ProjectType _projectType;
        private SolutionCreateOption _solutionCreateOption;

        ///// <summary>
        ///// Abtract managed wizard functionality, inherited to create CVI project wizards (Managed CVI DLL, EXE,
        ///// Console App, and LIB).
        ///// </summary>
        protected abstract wizardResult RunWizard(ref object[] contextParams);
        /// <summary>
        /// Receives the project that is active in the IDE after RunWizard returns, before
        /// UpdateSolution and OpenEditor run.
        /// </summary>
        protected abstract void UpdateProject(EnvDTE.Project project);
        protected abstract void OpenEditor();

        /// <summary>
        /// Create instance of VsProjectWizard class
        /// </summary>
        internal VsProjectWizard(ProjectType projectType)
        {
            _projectType = projectType;
            _tasks = new Hashtable();
            _projectName = String.Empty;
            _projectDir = String.Empty;
            _projectFileName = String.Empty;
            _solutionName = String.Empty;
            _solutionDir = String.Empty;
            _solutionFileName = String.Empty;
            // CloseSolution is the default until Initialize reads the flag, so a RollBack before
            // Initialize treats the solution as one the wizard created.
            _solutionCreateOption = SolutionCreateOption.CloseSolution;
            _contextParams = null;
        }

        /// <summary>
        /// Get a list of tasks required for the initiatialization of the wizard.
        /// </summary>
        public Hashtable Tasks
        {
            get { return _tasks; }
        }

        /// <summary>
        /// Get the project name.
        /// </summary>
        public string ProjectName
        {
            get { return _projectName; }
        }

        /// <summary>
        /// Get the project directory path.
        /// </summary>
        public string ProjectDir
        {
            get { return _projectDir; }
        }

        /// <summary>
        /// Get the project file name.
        /// </summary>
        public string ProjectFileName
        {
            get { return _projectFileName; }
        }

        /// <summary>
        /// Get the solution directory path.
        /// </summary>
        public string SolutionDir
        {
            get { return _solutionDir; }
        }

        /// <summary>
        /// Get the solution file name.
        /// </summary>
        public string SolutionFileName
        {
            get { return _solutionFileName; }
        }

        /// <summary>
        /// Determine if a new solution is created when the finish button is clicked.
        /// </summary>
        internal SolutionCreateOption CreateOption
        {
            get { return _solutionCreateOption; }
        }

        /// <summary>
        /// Get the project type constant for the current project being created.
        /// </summary>
        internal ProjectType ProjectLanguage
        {
            get { return _projectType; }
        }

        /// <summary>
        /// Get or set the wizard path for this solution.
        /// </summary>
        public string WizardPath
        {
            get { return _wizardPath; }
            set { _wizardPath = value; }
        }

        /// <summary>
        /// Splits the context into project and solution settings and always returns success;
        /// subclasses call it first and stop on any other result.
        /// </summary>
        protected override wizardResult Initialize(object[] contextParams, object[] customParams)
        {
            wizardResult result = wizardResult.wizardResultSuccess;

            _contextParams = contextParams;
            _projectName = (string)contextParams[NameContextParam];
            _projectDir = StringUtil.EnsureTrailingBackslash((string)contextParams[ProjectDirIndex]);
            string devEnvSolution = (string)contextParams[SolutionNameIndex];
            // When true, the wizard creates its own solution (CloseSolution); when false, the
            // project is added to the solution that is already open.
            bool createNewSolution = (bool)contextParams[FileNameContextParam];           

            // Leaves the file name empty for a ProjectType value outside the three cases.
            switch (_projectType)
            {
                case ProjectType.Cpp:
                    _projectFileName = _projectName + CppProjectExt;
                    break;
                case ProjectType.CSharp:
                    _projectFileName = _projectName + CsProjectExt;
                    break;
                case ProjectType.Vb:
                    _projectFileName = _projectName + VbProjectExt;
                    break;
            }

            // An empty solution name means no solution is open, so the solution takes the
            // project's name and directory, e.g. "Foo" in "C:\Work\Foo\" gives
            // "C:\Work\Foo\Foo.sln".
            if (devEnvSolution == String.Empty)
            {
                // default solution name = project name
                _solutionName = _projectName;
                _solutionDir = _projectDir;
            }
            else
            {
                _solutionName = devEnvSolution;
                string projDir = _projectDir;

                // Remove the backslash so the directory info can be obtained for the solution file.
                if (projDir.Length > 1 && projDir[projDir.Length - 1] == BackslashChar)
                {
                    projDir = projDir.TrimEnd(BackslashChar);
                }

                // For "C:\Work\Foo\" the trimmed "C:\Work\Foo" has parent "C:\Work", which becomes
                // "C:\Work\"; GetParent returns null for a root directory.
                _solutionDir = StringUtil.EnsureTrailingBackslash(Directory.GetParent(projDir).FullName);
            }

            // The solution file name has no directory; RunWizard passes it to Solution.Create
            // together with SolutionDir.
            _solutionFileName = _solutionName + SolutionExt;
            _solutionCreateOption = createNewSolution ? SolutionCreateOption.CloseSolution :
                                                        SolutionCreateOption.AddToSolution;
            return result;
        }

        /// <summary>
        /// Call order is fixed: RunWizard builds the project, the active project is then fetched,
        /// and only after that are UpdateProject, UpdateSolution and OpenEditor run.
        /// </summary>
        protected override wizardResult Execute()
        {
            wizardResult result = wizardResult.wizardResultSuccess;
            Project project = null;

            try
            {
                // A non-success result from RunWizard, such as a back-out, is returned without
                // rolling anything back.
                if ((result = RunWizard(ref _contextParams)) != wizardResult.wizardResultSuccess)
                {
                    return result;
                }

                // The project is taken from the IDE's active project and not from RunWizard, so
                // RunWizard must leave the new project active.
                project = VsDTE.ActiveProject;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // OperationCancelled is returned only for COMExceptions. Roll back in that case.
                RollBack();
                result = wizardResult.wizardResultCancel;
                return result;
            }

            // RunWizard finished without a COM error but produced no active project; this is
            // treated as an error and thrown, not rolled back.
            if (project == null)
            {
                throw new CviException(Resources.VsProjectWizard_ProjectCreationError);
            }

            // Only COMExceptions from RunWizard and the active-project lookup are caught;
            // exceptions from these three calls propagate without RollBack.
            UpdateProject(project);
            UpdateSolution();

            OpenEditor();

            return result;
        }

        /// <summary>
        /// Subclasses that override this should call the base to keep the configuration setup.
        /// </summary>
        protected virtual void UpdateSolution()
        {
            UpdateSolutionConfigurations();            
        }

        private void UpdateSolutionConfigurations()
        {
            // Marks every project context in every solution configuration to be built, so no
            // configuration skips the new project.
            foreach (SolutionConfiguration idlSolutionConfig in VsDTE.Instance.Solution.SolutionBuild.SolutionConfigurations)
            {
                foreach (SolutionContext solutionContext in idlSolutionConfig.SolutionContexts)
                {
                    solutionContext.ShouldBuild = true;   
                }
            }

            // DTE collections are indexed from 1, so this activates the first solution
            // configuration.
            VsDTE.Instance.Solution.SolutionBuild.SolutionConfigurations.Item(1).Activate();
        }

        protected override void RollBack()
        {
            // Only a solution the wizard created is closed, without saving; a solution the
            // project was added to stays open.
            bool closeSolution = (CreateOption == SolutionCreateOption.CloseSolution);
            // VsDTE.IsInitialized is checked first so that RollBack does not reach the DTE
            // instance when it is not ready.
            if(closeSolution && VsDTE.IsInitialized && VsDTE.Instance.Solution.IsOpen)
            {            
                VsDTE.Instance.Solution.Close(false);
            }

            // Estimated time for closing an open solution is around 100 milliseconds;
            do
            {                
                // The do-while sleeps at least once, so even with AddToSolution RollBack waits 100
                // ms before deleting; with CloseSolution it keeps polling until the solution
                // reports closed.
                System.Threading.Thread.Sleep(100);
            } while (closeSolution && VsDTE.IsInitialized && VsDTE.Instance.Solution.IsOpen);
            
            // Directory.Delete operations should not run until the solution is closed.
            if (System.IO.Directory.Exists(ProjectDir))
            {
                // Deletes the project directory recursively, including any files the wizard or
                // template wrote there.
                System.IO.Directory.Delete(ProjectDir, true);
            }

            // When the solution defaults to the project directory this finds nothing left;
            // otherwise the parent of the project directory is deleted only when nothing else is
            // in it.
            if (System.IO.Directory.Exists(SolutionDir) && System.IO.Directory.GetFileSystemEntries(SolutionDir).Length == 0)
            {
                System.IO.Directory.Delete(SolutionDir, true);
            }
        }
    }

    /// <summary>
    /// Custom LabWindows/CVI project wizard customizations to the VsProjectWizard base wizard class.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class CviWizards : VsProjectWizard
    {
        /// <summary>
        /// RunWizard picks the Lib template when TargetType is "lib" in any letter case, and the
        /// Default template otherwise.
        /// </summary>
        private const string DefaultProjectTemplate = "Default.vcproj";
        private const string LibProjectTemplate = "Lib.vcproj";
        private const string CompilerTool = "VCCLCompilerTool";
        private const string LinkerTool = "VCLinkerTool";
        private const string PostBuildEventTool = "VCPostBuildEventTool";
        private const string ExePreprocessorDef = "_WINDOWS";
        /// <summary>
        /// The placeholder takes SafeProjectNameUpper, e.g. "MYLIB" gives
        /// "_WINDOWS;_USRDLL;MYLIB_EXPORTS".
        /// </summary>
        private const string DllPreprocessorDef = "_WINDOWS;_USRDLL;{0}_EXPORTS";
        private const string LibPreprocessorDef = "_LIB";
        private const string ConsolePreprocessorDef = "_CONSOLE";

        /// <summary>
        /// SetUpConfigurationInformation matches TargetType against these values exactly, case
        /// included; IsLibrary compares without regard to case.
        /// </summary>
        protected const string Exe = "exe";
        protected const string Dll = "dll";
        protected const string Lib = "lib";
        protected const string Console = "console";
        protected const string ChangeCompatExe = "changemode.exe";
        protected const string ChangeCompatToMsvcArgs = @"--mode=msvc";
        protected const string WizardOptionsSetting = "WIZARD_OPTIONS";

        /// <summary>
        /// Each Pair holds a filter name and a semicolon-separated extension list; AddFilterForFile
        /// uses the first pair whose list holds the file's extension, and each extension appears in
        /// only one list.
        /// </summary>
        protected System.Web.UI.Pair[] FilterPairs = new System.Web.UI.Pair[]
        {
            new System.Web.UI.Pair("Source Files",         "cpp;c;cc;cxx;cs;def;odl;idl;hpj;bat;asm;asmx"),
            new System.Web.UI.Pair("Header Files",         "h;hpp;hxx;hm;inl;inc;xsd"),
            new System.Web.UI.Pair("Object Files",         "obj"),
            new System.Web.UI.Pair("User Interface Files", "uir;tui"),
            new System.Web.UI.Pair("Resource Files",       "rc;ico;cur;bmp;dlg;rc2;rct;bin;rgs;gif;jpg;jpeg;jpe;pcx;resx;tiff;tif;png;wav"),
        };

        /// <summary>
        /// Set by Initialize to the uppercased result of VcLanguage.CreateSafeName on the project
        /// name.
        /// </summary>
        private string _safeProjectNameUpper;
        protected string _preprocessorDefinition = String.Empty;
        protected string _extension = String.Empty;
        /// <summary>
        /// Filled by SetUpConfigurationInformation and read by SetUpProjectConfigurations and the
        /// subclass hooks; if TargetType matches no case they keep their default values.
        /// </summary>
        protected Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption _debugRuntimeLibrary;
        protected Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption _releaseRuntimeLibrary;
        protected Microsoft.VisualStudio.VCProjectEngine.subSystemOption _subSystem;
        protected Microsoft.VisualStudio.VCProjectEngine.ConfigurationTypes _configurationType;
        
        /// <summary>
        /// Every CVI wizard creates a C++ project whose template files are in a subdirectory named
        /// wizardName of the CVI wizard directory.
        /// </summary>
        public CviWizards(string wizardName)
            : base(ProjectType.Cpp)
        {
            WizardPath = Config.CVI.WizardDirectory + wizardName;
            // The trailing backslash lets RunWizard append a template file name directly.
            WizardPath = StringUtil.EnsureTrailingBackslash(WizardPath);

            // Fails in the constructor, before any IDE state is touched, when the wizard directory
            // is absent.
            if (!System.IO.Directory.Exists(WizardPath))
            {
                throw new CviException(Resources.CviProjectWizards_DirectoryNotFound);
            }
        }
        public string SafeProjectNameUpper
        {
            get { return _safeProjectNameUpper; }
        }

        protected abstract string TargetType { get; }
        /// <summary>
        /// SetUpProjectConfigurations passes one of these four strings to SetUpCompilerOptions,
        /// chosen by whether the configuration is named Debug and whether its platform is x64.
        /// </summary>
        protected abstract string Debug32PreprocessorDef { get; }
        protected abstract string Release32PreprocessorDef { get; }
        protected abstract string Debug64PreprocessorDef { get; }
        protected abstract string Release64PreprocessorDef { get; }

        /// <summary>
        /// Called right after the template project is added and before any configuration is set up.
        /// </summary>
        protected abstract void GenerateProjectFiles(EnvDTE.Project project);
        protected abstract void SetUpCompilerOptions(Microsoft.VisualStudio.VCProjectEngine.VCCLCompilerTool compilerTool,
                                                     string preprocessorFormat,
                                                     Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption runtimeLibrary);
        protected abstract void SetUpLinkerOptions(Microsoft.VisualStudio.VCProjectEngine.VCLinkerTool linkerTool,
                                                   Microsoft.VisualStudio.VCProjectEngine.VCConfiguration config);
        protected abstract void SetUpPostBuildEventOptions(Microsoft.VisualStudio.VCProjectEngine.VCPostBuildEventTool postBuildEventTool);
        protected abstract void SetUpCommonOptions(Microsoft.VisualStudio.VCProjectEngine.VCConfiguration config,
                                                   Microsoft.VisualStudio.VCProjectEngine.VCLinkerTool linkerTool);

        /// <summary>
        /// True when TargetType equals "lib" ignoring case; decides the template and whether linker
        /// setup runs.
        /// </summary>
        private bool IsLibrary
        {
            get { return StringUtil.CompareNoCase(TargetType, CviWizards.Lib); }
        }

        /// <summary>
        /// Runs the base setup first so that ProjectName is available for the safe name; on a base
        /// failure its result is returned unchanged.
        /// </summary>
        protected override wizardResult Initialize(object[] contextParams, object[] customParams)
        {
            wizardResult result = wizardResult.wizardResultSuccess;

            if ((result = base.Initialize(contextParams, customParams)) != wizardResult.wizardResultSuccess)
            {
                return result;
            }

            string safeProjectName = VcLanguage.CreateSafeName(ProjectName);
            _safeProjectNameUpper = safeProjectName.ToUpper();

            // The install check comes after the path setup, and returning wizardResultBackOut here
            // makes Execute never run.
            if (!Config.CVI.IsInstalled)
            {
                System.Windows.Forms.MessageBox.Show(Resources.CviWizards_CviNotInstalled,
                                                     Resources.LabWindowsCVI,
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Warning);
                return wizardResult.wizardResultBackOut;
            }

            return result;
        }

        /// <summary>
        /// Builds the project inside the IDE; COM errors thrown here reach Execute's catch and
        /// cause a rollback.
        /// </summary>
        protected override wizardResult RunWizard(ref object[] contextParams)
        {
            bool force = false;

            // Only a wizard that owns its solution creates one; with AddToSolution the project
            // goes into the open solution.
            if (CviWizards.SolutionCreateOption.CloseSolution == CreateOption)
            {
                VsDTE.Instance.Solution.Create(SolutionDir, SolutionFileName);
            }

            string projectTemplate = CviWizards.DefaultProjectTemplate;
            
            if (IsLibrary)
            {
                projectTemplate = CviWizards.LibProjectTemplate;
            }

            // With the last argument false, AddFromTemplate adds the project to the current
            // solution instead of closing it, so the solution just created stays open.
            EnvDTE.Project project = VsDTE.Instance.Solution.AddFromTemplate(StringUtil.EnsureTrailingBackslash(WizardPath) + projectTemplate, 
                                                                             ProjectDir,
                                                                             ProjectFileName, 
                                                                             force);
            GenerateProjectFiles(project);
            // Must come after GenerateProjectFiles, since configuring the tools relies on the
            // project being fully generated.
            SetUpProjectConfigurations(project);

            return wizardResult.wizardResultSuccess;
        }

        /// <summary>
        /// Determine the preprocessor definition and runtime library of the current configuration.
        /// </summary>
        protected void SetUpConfigurationInformation()
        {
            // Subclasses must call this before RunWizard reaches SetUpProjectConfigurations, which
            // reads the runtime libraries set here.
            switch (TargetType)
            {
                case Exe:
                    _preprocessorDefinition = ExePreprocessorDef;
                    _debugRuntimeLibrary = Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption.rtMultiThreadedDebug;
                    _releaseRuntimeLibrary = Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption.rtMultiThreaded;
                    _subSystem = Microsoft.VisualStudio.VCProjectEngine.subSystemOption.subSystemWindows;
                    _extension = CviWizards.Exe;
                    _configurationType = Microsoft.VisualStudio.VCProjectEngine.ConfigurationTypes.typeApplication;
                    break;
                case Dll:
                    // Only the DLL definition depends on the project name, so SafeProjectNameUpper
                    // must already be set by Initialize.
                    _preprocessorDefinition = String.Format(DllPreprocessorDef, SafeProjectNameUpper);
                    _debugRuntimeLibrary = Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption.rtMultiThreadedDebugDLL;
                    _releaseRuntimeLibrary = Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption.rtMultiThreadedDLL;
                    _subSystem = Microsoft.VisualStudio.VCProjectEngine.subSystemOption.subSystemWindows;
                    _extension = CviWizards.Dll;
                    _configurationType = Microsoft.VisualStudio.VCProjectEngine.ConfigurationTypes.typeDynamicLibrary;
                    break;
                case Lib:
                    _preprocessorDefinition = LibPreprocessorDef;
                    _debugRuntimeLibrary = Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption.rtMultiThreadedDebug;
                    _releaseRuntimeLibrary = Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption.rtMultiThreaded;
                    _subSystem = Microsoft.VisualStudio.VCProjectEngine.subSystemOption.subSystemWindows;
                    _extension = CviWizards.Lib;
                    _configurationType = Microsoft.VisualStudio.VCProjectEngine.ConfigurationTypes.typeStaticLibrary;
                    break;
                // A console target builds an application with an ".exe" extension like Exe and
                // differs from it only in the console subsystem and the _CONSOLE definition.
                case Console:
                    _preprocessorDefinition = ConsolePreprocessorDef;
                    _debugRuntimeLibrary = Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption.rtMultiThreadedDebug;
                    _releaseRuntimeLibrary = Microsoft.VisualStudio.VCProjectEngine.runtimeLibraryOption.rtMultiThreaded;
                    _subSystem = Microsoft.VisualStudio.VCProjectEngine.subSystemOption.subSystemConsole;
                    _extension = CviWizards.Exe;
                    _configurationType = Microsoft.VisualStudio.VCProjectEngine.ConfigurationTypes.typeApplication;
                    break;
            }
        }

        /// <summary>
        /// Applies the per-configuration settings to every configuration in the VC project; the
        /// abstract hooks do the actual tool changes.
        /// </summary>
        private void SetUpProjectConfigurations(EnvDTE.Project project)
        {
            // The project must be a VC project, since Configurations is read from the cast result
            // without a check.
            Microsoft.VisualStudio.VCProjectEngine.VCProject idlVcProject = project.Object as Microsoft.VisualStudio.VCProjectEngine.VCProject;
            Microsoft.VisualStudio.VCProjectEngine.IVCCollection idlConfigurations = idlVcProject.Configurations as Microsoft.VisualStudio.VCProjectEngine.IVCCollection;

            foreach (Microsoft.VisualStudio.VCProjectEngine.VCConfiguration idlConfig in idlConfigurations)
            {
                Microsoft.VisualStudio.VCProjectEngine.IVCCollection idlTools = idlConfig.Tools as Microsoft.VisualStudio.VCProjectEngine.IVCCollection;

                // Tools are looked up by name; the "as" casts give null when a tool is missing or
                // of another type.
                Microsoft.VisualStudio.VCProjectEngine.VCCLCompilerTool compilerTool = idlTools.Item(CompilerTool) as Microsoft.VisualStudio.VCProjectEngine.VCCLCompilerTool;
                Microsoft.VisualStudio.VCProjectEngine.VCLinkerTool linkerTool = idlTools.Item(LinkerTool) as Microsoft.VisualStudio.VCProjectEngine.VCLinkerTool;
                Microsoft.VisualStudio.VCProjectEngine.VCPostBuildEventTool postBuildEventTool = idlTools.Item(PostBuildEventTool) as Microsoft.VisualStudio.VCProjectEngine.VCPostBuildEventTool;

                // Configuration names are compared exactly, without the platform, so only a
                // configuration named "Debug" gets debug settings; all others are treated as release.
                bool isDebugConfig = (idlConfig.ConfigurationName == "Debug");
                // The platform name is compared exactly, so only "x64" selects the 64-bit
                // definitions and every other platform uses the 32-bit ones.
                bool isX64Config = ((Microsoft.VisualStudio.VCProjectEngine.VCPlatform)idlConfig.Platform).Name == "x64";

                // For example, a "Debug" configuration on an x64 platform gets
                // Debug64PreprocessorDef and the debug runtime library.
                SetUpCompilerOptions(compilerTool, 
                                     isDebugConfig ? (isX64Config ? Debug64PreprocessorDef : Debug32PreprocessorDef) :
                                                     (isX64Config ? Release64PreprocessorDef : Release32PreprocessorDef),
                                     isDebugConfig ? _debugRuntimeLibrary : _releaseRuntimeLibrary);

                // Library configurations skip the linker steps entirely, including the pdb path.
                if (!IsLibrary)
                {
                    // Configure output pdb file name and location for Debug.
                    if (isDebugConfig)
                    {
                        // For ProjectName "Foo" the debug linker writes its program database to
                        // "$(OutDir)/Foo.pdb".
                        linkerTool.ProgramDatabaseFile = String.Format(@"$(OutDir)/{0}.pdb", ProjectName);
                    }

                    //Debug/Release Linker setups
                    SetUpLinkerOptions(linkerTool, idlConfig);
                }

                // Post-build and common options are applied to every configuration, libraries
                // included, after the compiler and linker steps.
                SetUpPostBuildEventOptions(postBuildEventTool);

                // Setup config options based on Debug/Release
                SetUpCommonOptions(idlConfig, linkerTool);
            }
        }

        /// <summary>
        /// Because the VC Project Engine add a "Source Files" filter to every .c file added,
        /// this function overrides the default filter to put back the original information.
        /// </summary>
        protected bool AddFilterForFile(EnvDTE.Project project, string filename)
        {
            // Creates the filter that belongs to the file's extension, with its full extension
            // list; it returns true only when a new filter was added, and filename must not be
            // null.
            Microsoft.VisualStudio.VCProjectEngine.VCProject idlVcProject = project.Object as Microsoft.VisualStudio.VCProjectEngine.VCProject;
            // Path.GetExtension returns an empty string when there is no extension, so the check
            // below gets -1 and the method returns false.
            string fileExt = System.IO.Path.GetExtension(filename);

            // Is the first index of '.' for the extension (the first character)?.
            if (0 == fileExt.IndexOf('.'))
            {                
                // The dot is dropped and both sides are lowercased, so "main.C" gives "c", which
                // matches the Source Files list.
                foreach (System.Web.UI.Pair currentFilterPair in FilterPairs)
                {
                    string filterExtensions = (string)currentFilterPair.Second;
                    string[] extensionsArray = filterExtensions.Split(';');

                    foreach (string ext in extensionsArray)
                    {
                        if (fileExt.ToLower().Substring(1).Equals(ext.ToLower()))
                        {
                            // When CanAddFilter refuses, for example because the filter already
                            // exists, the search stops and returns false instead of trying other
                            // pairs.
                            if (idlVcProject.CanAddFilter((string)currentFilterPair.First))
                            {
                                Microsoft.VisualStudio.VCProjectEngine.VCFilter filter = (Microsoft.VisualStudio.VCProjectEngine.VCFilter)idlVcProject.AddFilter((string)currentFilterPair.First);
                                // The new filter gets the whole extension list of its pair, not
                                // only the extension of this file.
                                filter.Filter = (string)currentFilterPair.Second;
                                return true;
                            }

                            return false;
                        }
                    }
                }
            }
            
            // Reached when the file has no extension or the extension is in none of the lists.
            return false;
        }
    }

    /// <summary>
    /// Custom functionality for CVI UI callback wizard generation.
    /// </summary>
    internal class CviUiCallback
    {
        // This info comes from cviuir.h
        private const string PanelCallbackFormat   = "int __cdecl {0}(int panel, int event, void* callbackData, int eventData1, int eventData2);";
        /// <summary>
        /// Each format takes the callback name as its only argument and yields one C prototype
        /// ending in a semicolon.
        /// </summary>
        private const string ControlCallbackFormat = "int __cdecl {0}(int panel, int control, int event, void* callbackData, int eventData1, int eventData2);";
        private const string MenuBarCallbackFormat = "void __cdecl {0}(int menuBarHandle, int menuItemID, void* callbackData, int panelHandle);";
        private const string ToStringFormat1 = " (Type: ";
        private const string ToStringFormat2 = ")";
        private const string NullCallbackError = "The specified UIR callback name is null.";
        private const string EmptyCallbackError = "The specified callback name is empty.";
        private const string CallbackStateError = "Unreachable State - Unaccounted UIR callback type.";

        /// <summary>
        /// The options for the CVI User Interface callback type.
        /// </summary>
        internal enum CallbackTypes : int
        {
            Panel,
            Control,
            MenuBar,
        };

        /// <summary>
        /// Set once by the constructor and never changed; the name is stored as given, without
        /// checks.
        /// </summary>
        private string _callbackName;
        private CallbackTypes _callbackType;

        public CviUiCallback(string callbackName, CallbackTypes callbackType)
        {
            _callbackName = callbackName;
            _callbackType = callbackType;
        }

        public string Name
        {
            get { return _callbackName; }
        }

        public CallbackTypes CallbackType
        {
            get { return _callbackType; }
        }

        /// <summary>
        /// For a Control callback named "QuitCallback" this gives "int __cdecl QuitCallback(int
        /// panel, int control, int event, void* callbackData, int eventData1, int eventData2);".
        /// </summary>
        public string Declaration
        {
            get
            {
                string result = string.Empty;

                // A value outside the three enum members leaves the result as an empty string.
                switch (_callbackType)
                {
                    case CallbackTypes.Panel:
                        result = String.Format(PanelCallbackFormat, _callbackName);
                        break;
                    case CallbackTypes.Control:
                        result = String.Format(ControlCallbackFormat, _callbackName);
                        break;
                    case CallbackTypes.MenuBar:
                        // Menu bar callbacks return void and take the menu bar handle, menu item
                        // ID, callback data and panel handle.
                        result = String.Format(MenuBarCallbackFormat, _callbackName);
                        break;
                }

                return result;
            }
        }        
    }
}
