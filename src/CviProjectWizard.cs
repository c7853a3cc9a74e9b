/*
 * Creates a new CVI project's starter source and header files and fills in its build settings, as
 * a COM-visible wizard built on CviWizards. ShowDialog shows a single options step, and only on
 * success picks the file names and sets up configuration information. GenerateProjectFiles passes
 * those names and the chosen options to the XSL processor, renders the source and header templates
 * into the project directory and adds the results to the project. The compiler, linker and common
 * overrides fill each configuration with preprocessor definitions, quoted include and library
 * paths, libraries and the output file name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using EnvDTE;
using Microsoft.VisualStudio.VCProjectEngine;
using NationalInstruments.Internal;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// This class adds an initial user code template to a new LabWindows/CVI project. The behavior 
    /// of this class follows the IDTWizard interface that in turn is activated by an Customized 
    /// projects wizard (icw) file.
    /// </summary>
    [Guid("223C110C-0C9A-47fb-8354-E2CBAFD6095E")]
    [ProgId("NationalInstruments.Cvi.VS2008.CviProjectWizard")]
    [ComVisible(true)]
    public class CviProjectWizard : CviWizards, IDTWizard
    {
        #region Private member data

        /// <summary>
        /// Used by GetCoalescedPathsString to find and drop the separator left after the last path.
        /// </summary>
        private const char SemiColon = ';';
        private const string CFileExtension = ".c";
        private const string CppFileExtension = ".cpp";
        private const string HeaderExtension = ".h";
        /// <summary>
        /// Passed to the base constructor.
        /// </summary>
        private const string WizardName = "CviProjWiz"; //required because of inheritance from CviWizard

        private const string QuoteFormat = "\"{0}\"";
        /// <summary>
        /// Wraps one path in quotes and ends it with a separator, so C:\a becomes "C:\a";
        /// </summary>
        private const string QuoteThenSemicolonFormat = "\"{0}\";";

        /// <summary>
        /// The {0} slot is filled in SetUpCompilerOptions with _preprocessorDefinition; with FOO
        /// this gives WIN32;_DEBUG;_NI_mswin32_;FOO. The 64-bit formats add WIN64 and use
        /// _NI_mswin64_.
        /// </summary>
        private const string Debug32PreprocessorFormat = "WIN32;_DEBUG;_NI_mswin32_;{0}";
        private const string Release32PreprocessorFormat = "WIN32;NDEBUG;_NI_mswin32_;{0}";
        private const string Debug64PreprocessorFormat = "WIN32;WIN64;_DEBUG;_NI_mswin64_;{0}";
        private const string Release64PreprocessorFormat = "WIN32;WIN64;NDEBUG;_NI_mswin64_;{0}";

        /// <summary>
        /// The XSL templates read their parameters under these names, so renaming one changes what
        /// the templates receive.
        /// </summary>
        private const string ProjectNameParam = "ProjectName";
        private const string SafeProjectNameUpperParam = "SafeProjectNameUpper";
        private const string DateParam = "Date";
        private const string SourceFileParam = "SourceFile";
        private const string HeaderFileParam = "HeaderFile";
        private const string TargetParam = "Target";

        /// <summary>
        /// Template names, joined to WizardPath when the files are generated.
        /// </summary>
        private const string SourceFile = "Source.xsl";
        private const string HeaderFile = "Header.xsl";

        /// <summary>
        /// Bare file names chosen by HandlePostSelection; they stay empty when no code generation
        /// is chosen.
        /// </summary>
        private string _sourceFileName;
        private string _headerFileName;
        /// <summary>
        /// Full paths under ProjectDir, set only when the matching file is generated.
        /// </summary>
        private string _headerFile = string.Empty;
        private string _sourceFile = string.Empty;

        private XslProcessor _xslProcessor;

        private CviProjectWizardOptions _wizardOptions;

        #endregion

        #region Constructor

        public CviProjectWizard()
            : base(WizardName)
        {
            _sourceFileName = string.Empty;
            _headerFileName = string.Empty;
            _wizardOptions = new CviProjectWizardOptions();
            _xslProcessor = new XslProcessor();
        }

        #endregion

        #region Protected methods and properties

        /// <summary>
        /// Maps the chosen target to the base class's configuration type string; any value other
        /// than Exe, Dll or Lib yields an empty string.
        /// </summary>
        protected override string TargetType
        {
            get 
            {               
                string configType = string.Empty;

                switch (_wizardOptions.Target)
                {
                    case TargetOption.Exe:
                        configType = Exe;
                        break;
                    case TargetOption.Dll:
                        configType = Dll;
                        break;
                    case TargetOption.Lib:
                        configType = Lib;
                        break;
                    default:
                        break;
                }

                return configType;
            }
        }

        protected override string Debug32PreprocessorDef
        {
            get { return Debug32PreprocessorFormat; }
        }

        protected override string Release32PreprocessorDef
        {
            get { return Release32PreprocessorFormat; }
        }

        protected override string Debug64PreprocessorDef
        {
            get { return Debug64PreprocessorFormat; }
        }

        protected override string Release64PreprocessorDef
        {
            get { return Release64PreprocessorFormat; }
        }

        protected override wizardResult ShowDialog()
        {
            wizardResult result = wizardResult.wizardResultBackOut;

            List<WizardStep> userOptionsSteps = new List<WizardStep>();

            // Add the steps not stored in the .vsz file
            userOptionsSteps.Add(new CviProjectWizardStep(_wizardOptions));

            // The caption is the wizard title followed by " - " and the project name.
            using (WizardDialog dialog = new WizardDialog(Resources.CviProjectWizard_Title + " - " + ProjectName, userOptionsSteps))
            {
                result = dialog.ShowDialog();

                if (result == wizardResult.wizardResultSuccess)
                {
                    // Sets the file names that PopulateParams later passes to the templates; on
                    // cancel they stay empty.
                    HandlePostSelection();
                    SetUpConfigurationInformation();
                }
            }

            return result;
        }

        protected void PopulateParams()
        {
            _xslProcessor.AddParam(ProjectNameParam, ProjectName);
            _xslProcessor.AddParam(SafeProjectNameUpperParam, SafeProjectNameUpper);
            _xslProcessor.AddParam(SourceFileParam, _sourceFileName);
            _xslProcessor.AddParam(HeaderFileParam, _headerFileName);
            // The date is formatted with the current culture's short date pattern.
            _xslProcessor.AddParam(DateParam, DateTime.Now.ToShortDateString());
            // Passes the enum member's name, such as "Dll", not its number.
            _xslProcessor.AddParam(TargetParam, Enum.GetName(typeof(TargetOption), _wizardOptions.Target));
        }

        protected override void GenerateProjectFiles(Project project)
        {
            PopulateParams();

            // Add filters for the types of files we will generate in the wizard
            this.AddFilterForFile(project, CFileExtension);
            this.AddFilterForFile(project, HeaderExtension);

            // With CodeGenOption.None no files are written. Otherwise the source file is always
            // generated, and the header only for Dll and Lib targets.
            if (_wizardOptions.Code != CodeGenOption.None)
            {
                // The path is plain concatenation of ProjectDir and the name, with no separator
                // added here.
                _sourceFile = ProjectDir + _sourceFileName;
                // Both templates render the same data file; only the stylesheet and the output
                // path differ.
                _xslProcessor.GenerateFileFromTemplate(WizardPath + DefaultDataFile, WizardPath + SourceFile, _sourceFile);
                project.ProjectItems.AddFromFile(_sourceFile);

                if (_wizardOptions.Target != TargetOption.Exe)
                {
                    _headerFile = ProjectDir + _headerFileName;
                    _xslProcessor.GenerateFileFromTemplate(WizardPath + DefaultDataFile, WizardPath + HeaderFile, _headerFile);
                    project.ProjectItems.AddFromFile(_headerFile);
                }
            }
        }

        protected override void SetUpCompilerOptions(VCCLCompilerTool compilerTool, string preprocessorFormat, runtimeLibraryOption runtimeLibrary)
        {
            // For example, a definition of FOO with the Debug 32 format gives
            // WIN32;_DEBUG;_NI_mswin32_;FOO.
            compilerTool.PreprocessorDefinitions = string.Format(preprocessorFormat, _preprocessorDefinition);
            compilerTool.AdditionalIncludeDirectories = this.GetCoalescedIncludePathsString();
            compilerTool.RuntimeLibrary = runtimeLibrary;
        }

        protected override void SetUpLinkerOptions(VCLinkerTool linkerTool, VCConfiguration config)
        {
            // The library list depends on the highest installed CVI version, the chosen runtime
            // support, the target and the configuration.
            linkerTool.AdditionalDependencies = Config.CVI.GetAdditionalLibs(Config.CVI.HighestInstalledVersion, _wizardOptions.Runtime, _wizardOptions.Target, config);
            // Library directories are quoted and separated by semicolons in the same way as
            // include paths.
            linkerTool.AdditionalLibraryDirectories = this.GetCoalescedPathsString(CviProject.GetDefaultLinkerInputPaths(config));
        }

        protected override void SetUpPostBuildEventOptions(VCPostBuildEventTool postBuildEventTool)
        {
            // No post build event needed
        }

        protected override void SetUpCommonOptions(VCConfiguration config, VCLinkerTool linkerTool)
        {
            // With ProjectName Demo and _extension dll this gives $(OutDir)/Demo.dll.
            linkerTool.OutputFile = string.Format("$(OutDir)/{0}.{1}", ProjectName, _extension);
            config.ConfigurationType = _configurationType;
        }

        protected override void UpdateProject(Project project)
        {
            //do nothing
        }

        protected override void OpenEditor()
        {

        }
        #endregion

        #region Private methods

        /// <summary>
        /// Both C and C++ choices use a .h header. CodeGenOption.None leaves both names empty.
        /// </summary>
        private void HandlePostSelection()
        {
            if (_wizardOptions.Code == CodeGenOption.CFile)
            {
                _sourceFileName = ProjectName + CFileExtension;
                _headerFileName = ProjectName + HeaderExtension;
            }
            else if (_wizardOptions.Code == CodeGenOption.CppFile)
            {
                _sourceFileName = ProjectName + CppFileExtension;
                _headerFileName = ProjectName + HeaderExtension;
            }
        }

        /// <summary>
        /// Joins paths as quoted entries separated by semicolons; for C:\a and C:\b the result is
        /// "C:\a";"C:\b". An empty list gives an empty string, and the length check keeps the
        /// trailing-character test from reading index -1.
        /// </summary>
        private string GetCoalescedPathsString(List<string> pathsList)
        {
            StringBuilder buffer = new StringBuilder();

            foreach (string path in pathsList)
            {
                buffer.AppendFormat(CviProjectWizard.QuoteThenSemicolonFormat, path);
            }

            if (buffer.Length > 0 && buffer[buffer.Length - 1] == CviProjectWizard.SemiColon)
            {
                buffer.Remove(buffer.Length - 1, 1);
            }
            return buffer.ToString();
        }

        private string GetCoalescedIncludePathsString()
        {
            return this.GetCoalescedPathsString(CviProject.GetDefaultIncludePaths());
        }
        #endregion
    }
}
