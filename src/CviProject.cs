/*
 * Loads a CVI project file, which is INI-style text made of bracketed sections and key = value
 * lines, into a two-level SortedList, then derives the project's build settings from it. Load
 * resets all state and has ParseProjectFile fill _projectSections. It then runs the Extract
 * methods in a fixed order; each reads through the LookupValue-based Get*Value helpers and writes
 * into fields that the read-only properties expose. File sections become CviProjectFile entries
 * whose paths are resolved against the project folder or the CVI and VXIPlug&Play directories from
 * Config, and duplicates are dropped case-insensitively. Header and UIR folders feed the include
 * path list. Two static helpers build default include and linker search paths without needing a
 * loaded project.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.VCProjectEngine;

namespace NationalInstruments.Cvi.VS2008
{
    #region Cvi Project Class

    /// <summary>
    /// Holds one parsed project; a single instance can be reloaded, because Load clears everything
    /// before parsing the next file.
    /// </summary>
    internal class CviProject
    {
        #region Internal Constants

        /// <summary>
        /// Console is not a .prj target string of its own: it is an Executable target whose Flags
        /// value has ConsoleAppFlag set (see ExtractProjectHeaderInfo).
        /// </summary>
        internal enum TargetType
        {
            Exe,
            Dll,
            Lib,
            Console
        }

        /// <summary>
        /// Maps the three "Runtime Support" strings of the Create Executable section; a missing or
        /// unrecognised value falls back to Full.
        /// </summary>
        internal enum RuntimeSupport
        {
            Full,
            InstrOnly,
            LvRealTime
        }
        #endregion

        #region Constants

        /// <summary>
        /// Section and key names exactly as they appear in the .prj text; lookups compare them
        /// against the parsed keys without trimming or case folding.
        /// </summary>
        private const string ProjectHeaderSection       = "Project Header";
        private const string ProjectVersionKey          = "Version";
        private const string ProjectTargetTypeKey       = "Target Type";
        private const string ProjectFlagsKey            = "Flags";
        
        /// <summary>
        /// Target Type values; any other string is treated as Executable by
        /// ExtractProjectHeaderInfo.
        /// </summary>
        private const string ProjectTargetTypeExe       = "Executable";
        private const string ProjectTargetTypeDll       = "Dynamic Link Library";
        private const string ProjectTargetTypeLib       = "Static Library";

        /// <summary>
        /// Keys read from each "File NNNN" section by ExtractProjectFiles and GetProjectFilePath.
        /// </summary>
        private const string FileTypeKey                = "File Type";
        private const string FilePathIsRelKey           = "Path Is Rel";
        private const string FilePathRelToKey           = "Path Rel To";
        private const string FilePathRelToOverrideKey   = "Path Rel To Override";
        private const string FilePathRelPathKey         = "Path Rel Path";
        private const string FilePathKey                = "Path";
        private const string FileExcludeKey             = "Exclude";
        private const string FileProjectFlagsKey        = "Project Flags";

        /// <summary>
        /// File Type strings mapped by GetProjectFileType; unlisted strings also become Unknown.
        /// </summary>
        private const string FileTypeCSource            = "CSource";
        private const string FileTypeInclude            = "Include";
        private const string FileTypeLibrary            = "Library";
        private const string FileTypeUir                = "User Interface Resource";
        private const string FileTypeFp                 = "Function Panel";
        private const string FileTypeObject             = "Object";
        private const string FileTypeUnknown            = "Unknown";

        /// <summary>
        /// "Path Rel To" base names; GetProjectFilePath and GetRelPathDir both switch on these to
        /// pick a base directory from the project folder, Config.CVI or Config.VxiPnp.
        /// </summary>
        private const string FileRelToProject           = "Project";
        private const string FileRelToCvi               = "CVI";
        private const string FileRelToCviShared         = "CVI Shared";
        private const string FileRelToCviVersionedAppData = "CVI Public Local";
        private const string FileRelToCviSharedAppData  = "CVI Public Global";
        private const string FileRelToVxiPnp            = "VXIPlug&Play";
        private const string FileRelToVxiPnpKbase       = "VXIPlug&Play kbase";

        private const string RunOptionsSection          = "Run Options";
        private const string RunOptionsBaseAddrKey      = "Image Base Address";
        
        private const string CompilerDefinesSection     = "Compiler Defines";
        private const string CompilerDefinesKey         = "Compiler Defines";

        /// <summary>
        /// For include paths, the suffix follows the numbered key, e.g. "Include Path 3 Rel To";
        /// IncludeKeyMatcher splits that into number 3 and context "Rel To".
        /// </summary>
        private const string IncludePathsSection        = "Include Paths";
        private const string IncludePathsIsRelSuffix    = "Is Rel";
        private const string IncludePathsRelToSuffix    = "Rel To";
        private const string IncludePathsRelPathSuffix  = "Rel Path";
        private const string IncludePathsDirKey         = "Include Path";

        private const string CreateExeSection           = "Create Executable";
        private const string CreateExeRuntimeKey        = "Runtime Support";
        private const string CreateExeFullRuntime       = "Full Runtime Support";
        private const string CreateExeInstrDriver       = "Instrument Driver Support Only";
        private const string CreateExeLvRuntime         = "LabVIEW RealTime Support Only";

        /// <summary>
        /// Booleans are recognised only as these exact strings; "true" or "1" makes GetBoolValue
        /// report failure.
        /// </summary>
        private const string TrueValue                  = "True";
        private const string FalseValue                 = "False";
        /// <summary>
        /// Project versions are compared as plain integers, so a Version value below 600 is
        /// rejected by ExtractProjectHeaderInfo.
        /// </summary>
        private const int    LowestCviVersionSupported = 600;
        /// <summary>
        /// Bit tested in the header Flags value; for example Flags = 1040 gives 1040 &amp; 0x400 =
        /// 1024, which is non-zero, so the Executable becomes Console.
        /// </summary>
        private const int    ConsoleAppFlag              = 0x00000400;

        /// <summary>
        /// Named regex groups shared by the patterns below and by the code that reads the matches.
        /// </summary>
        private const string SectionGroup               = "Section";
        private const string KeyGroup                   = "Key";
        private const string ValueGroup                 = "Value";
        private const string LineGroup                  = "Line";
        private const string SymbolGroup                = "Symbol";
        private const string NumGroup                   = "Num";
        private const string ContextGroup               = "Context";

        private const string NewlineString              = "\r\n";
        /// <summary>
        /// OutputFormat pairs the project file path with a section name for exception details, e.g.
        /// "C:\proj\a.prj (Project Header)".
        /// </summary>
        private const string OutputFormat               = "{0} ({1})";
        private const string SeparatorString            = "    {0}"+NewlineString;
        private const string VersionString              = "Version: {0}"+NewlineString;
        private const string TargetString               = "Target Type: {0}"+NewlineString;
        private const string ImageBaseString            = "Image Base Address: {0}"+NewlineString;
        private const string RuntimeString              = "Runtime Support: {0}"+NewlineString;
        private const string CompilerString             = "Compiler Defines:"+NewlineString;
        private const string IncludeString              = "Include Paths:"+NewlineString;
        private const string ProjectString              = "Project Files:"+NewlineString;
        private const string PathString                 = "    Path: {0}"+NewlineString;
        private const string ExcludeString              = "    Exclude: {0}"+NewlineString;
        private const string FileTypeString             = "    File Type: {0}" + NewlineString + NewlineString;

        /// <summary>
        /// CVI stores paths with forward slashes; these are swapped for backslashes before the
        /// paths are used on Windows.
        /// </summary>
        private const string CviPathSeparator           = @"/";
        private const string Win32PathSeparator         = @"\";

        /// <summary>
        /// Regex replacement that rebuilds a matched CVI path from its Drive and Path groups,
        /// turning "/c/dir" into "c:/dir".
        /// </summary>
        private const string DriveString                = "${Drive}:${Path}";

        private const string NullProjectError           = "The specified CVI project file is null.";
        private const string EmptyProjectError          = "The specified CVI project file is empty.";
        private const string NullSectionsError          = "The project sections collection is null.";
        private const string TargetStateError           = "Unreachable State - Unaccounted CVI project target type.";
        private const string RuntimeStateError          = "Unreachable State - Unaccounted CVI project runtime support option.";
        private const string FileStateError             = "Unreachable State - Unaccounted CVI project file type.";
        private const string PathStateError             = "Unreachable State - Unaccounted CVI project relative path.";

        #endregion

        #region Static Regular Expressions

        /// <summary>
        /// Matches a whole trimmed line such as "[File 0001]" and captures "File 0001"; the lazy
        /// group stops at the first closing bracket that ends the line.
        /// </summary>
        private static readonly Regex SectionMatcher = new Regex(@"^\[(?<" + SectionGroup + @">.+?)\]$");
        /// <summary>
        /// Splits "key = value" lines; the key is lazy so an optional trailing "LineNNNN" token is
        /// split off. For example 'Compiler Defines Line0001 = "/DFOO"' gives key "Compiler
        /// Defines", line "Line0001" and value /DFOO, with the surrounding quotes dropped.
        /// </summary>
        private static readonly Regex KeyValueMatcher = new Regex(@"^(?<" + KeyGroup + @">.+?)(?:\s+(?<" + LineGroup + @">Line\d{4}))?" + @"\s*=\s*" + @"\x22" +@"?(?<" + ValueGroup + @">.*?)" + @"\x22" + @"?\s*$");
        /// <summary>
        /// Unanchored, so any section name containing "File" plus four digits, with or without
        /// brackets, counts as a file section.
        /// </summary>
        private static readonly Regex FileSectionNameMatcher = new Regex(@"\[?File\s+\d{4}\]?");
        /// <summary>
        /// Recognises CVI absolute paths of the form "/&lt;drive letter&gt;/seg/seg"; "/c/Program
        /// Files/x.h" gives Drive "c" and Path "/Program Files/x.h", while "C:\x.h" or a relative
        /// path does not match.
        /// </summary>
        private static readonly Regex PathMatcher = new Regex(@"^/(?<" + @"Drive" + @">[a-zA-Z])(?<" + @"Path" + @">(?:/[^/]+)*)$");
        /// <summary>
        /// Collects every "/D" switch up to the next whitespace, so "/DFOO /DBAR=1" yields FOO and
        /// BAR=1; other switches are ignored.
        /// </summary>
        private static readonly Regex CompilerDefineMatcher = new Regex(@"/D(?<" + SymbolGroup + @">\S+)");
        /// <summary>
        /// "Include Path 2" gives Num 2 and no context; "Include Path 2 Rel Path" gives Num 2 and
        /// context "Rel Path".
        /// </summary>
        private static readonly Regex IncludeKeyMatcher = new Regex(@"^Include Path (?<" + NumGroup + @">\d+)(?:\s+(?<" + ContextGroup + @">.*))?$");

        #endregion

        #region Private Members

        /// <summary>
        /// Section name to an inner SortedList of key to string value, filled by ParseProjectFile
        /// and read by every Extract and Get*Value method.
        /// </summary>
        private SortedList          _projectSections;
        private string              _cviProjectFile;
        /// <summary>
        /// Folder of the project file passed through EnsureTrailingBackslash, so "Project"-relative
        /// paths are appended to it directly.
        /// </summary>
        private string              _cviProjectDir;
        private int                 _cviVersion;
        private TargetType          _targetType;
        private List<CviProjectFile> _projectFiles;
        /// <summary>
        /// Stays -1 after Clear unless the Run Options section supplies a positive base address.
        /// </summary>
        private int                 _imageBaseAddress;
        private List<string>        _compilerDefines;
        private List<string>        _includePaths;
        private RuntimeSupport      _runtime;
        /// <summary>
        /// Filenames of function panels recorded by ExtractAssociatedFpFiles when FunctionPanel
        /// reports a problem with their companion files.
        /// </summary>
        private List<string>        _fpMissingHeaders;
        private List<string>        _fpMissingImplementations;

        #endregion

        #region Constructors

        /// <summary>
        /// The collections must exist before Clear runs, because Clear empties each of them rather
        /// than creating them.
        /// </summary>
        public CviProject()
        {
            _projectSections = new SortedList();
            _projectFiles = new List<CviProjectFile>();
            _compilerDefines = new List<string>();
            _includePaths = new List<string>();
            _fpMissingHeaders = new List<string>();
            _fpMissingImplementations = new List<string>();

            Clear();
        }

        #endregion

        #region Public Properties

        public string PrjFile
        {
            get { return _cviProjectFile; }
        }

        public string PrjDir
        {
            get { return _cviProjectDir; }
        }

        public int Version
        {
            get { return _cviVersion; }
        }

        public TargetType Target
        {
            get { return _targetType; }
        }

        /// <summary>
        /// Returns the live list, so callers see, and can alter, the instance's state until the
        /// next Load clears it.
        /// </summary>
        public List<CviProjectFile> ProjectFiles
        {
            get { return _projectFiles; }
        }

        public int ImageBaseAddress
        {
            get { return _imageBaseAddress; }
        }

        public List<string> CompilerDefines
        {
            get { return _compilerDefines; }
        }

        public List<string> IncludePaths
        {
            get { return _includePaths; }
        }

        public RuntimeSupport Runtime
        {
            get { return _runtime; }
        }

        /// <summary>
        /// Scans the resolved files and stops at the first UIR entry; false for an empty list or
        /// before any Load.
        /// </summary>
        public bool HasUirFiles
        {
            get 
            {
                bool result = false;

                foreach(CviProjectFile projectFile in _projectFiles)
                {
                    if (projectFile.FileType == CviProjectFile.ProjectFileType.Uir)
                    {
                        result = true;
                        break;
                    }
                }

                return result;
            }
        }

        public List<string> FPsMissingHeaders
        {
            get { return _fpMissingHeaders; }
        }

        public List<string> FPsMissingImplementations
        {
            get { return _fpMissingImplementations; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// For each of the four CVI base folders it always adds the include folder, whether or not
        /// it exists on disk; the toolslib folder and its immediate subfolders (one level only, no
        /// recursion) are added only when toolslib exists. The order follows searchPaths,
        /// highest-version CVI folder first.
        /// </summary>
        public static List<string> GetDefaultIncludePaths()
        {
			string[] searchPaths = { Config.CVI.HighestVersionCVIDir, Config.CVI.SharedCVIDir, Config.CVI.HighestVersionCVIAppDataDir, Config.CVI.SharedCVIAppDataDir };

			var pathList = new List<string>();
            foreach (string searchPath in searchPaths)
            {
                string path = searchPath + Config.CVI.IncludePathStr;
                pathList.Add(path);

                var toolslibPath = searchPath + Config.CVI.ToolslibDirStr;

	            if(!Directory.Exists(toolslibPath)) continue;

				pathList.Add(toolslibPath.EnsureTrailingBackslash());
				var toolsSubdirectories = Directory.GetDirectories(toolslibPath);
				foreach(var toolsSubdirectory in toolsSubdirectories)
				{
					pathList.Add(toolsSubdirectory.EnsureTrailingBackslash());
				}
            }

            return pathList;
        }

        /// <summary>
        /// Builds one extlib path per CVI base folder for the configuration's platform. Platforms
        /// other than x64, matched by exact name, also get the plain extlib folder right after each
        /// platform folder, giving eight entries instead of four.
        /// </summary>
        public static List<string> GetDefaultLinkerInputPaths(VCConfiguration config)
        {
            string[] searchPaths = {
				Config.CVI.HighestVersionCVIDir, Config.CVI.SharedCVIDir,
				Config.CVI.HighestVersionCVIAppDataDir, Config.CVI.SharedCVIAppDataDir
            };
            
            List<string> pathList = new List<string>();
            bool is64bit = ((VCPlatform)config.Platform).Name == "x64";
            foreach(string searchPath in searchPaths)
            {
                string path = searchPath + Config.CVI.ExtLibDirStr + Config.CVI.PlatformDirStr((VCPlatform)config.Platform);
                pathList.Add(path);
                // 32-bit projects may need to fall back on the extlib path
                if(!is64bit)
                {
                    path = searchPath + Config.CVI.ExtLibDirStr;
                    pathList.Add(path);
                }
            }

            return pathList;
        }

        /// <summary>
        /// Order matters: ParseProjectFile must run first because every Extract step reads
        /// _projectSections and GetProjectFilePath needs _cviProjectDir. Files are extracted before
        /// the .prj include paths, so header and UIR folders lead _includePaths. An exception from
        /// a later step leaves the fields that earlier steps filled in place.
        /// </summary>
        public void Load(string projectFile)
        {
            // Null, empty or non-existent paths are rejected before any state is touched.
            if (projectFile == null || projectFile == String.Empty || !File.Exists(projectFile))
            {
                throw new CviException(Resources.CviProject_InvalidCviProjectFile, projectFile);
            }

            Clear();

            ParseProjectFile(projectFile);
            ExtractProjectHeaderInfo();
            ExtractProjectFiles();
            ExtractProjectRunOptions();
            ExtractProjectCompilerDefines();
            ExtractProjectIncludePaths();
            ExtractProjectExecutableInfo();
        }

        public bool HasSection(string sectionName)
        {
            return _projectSections.ContainsKey(sectionName);
        }

        /// <summary>
        /// Returns true only when the key exists and holds exactly "True" or "False"; any other
        /// value reports failure with sectionValue left false.
        /// </summary>
        public bool GetBoolValue(string sectionName, string sectionKey, out bool sectionValue)
        {
            bool result = false;
            sectionValue = false;

            string valueString;
            if (LookupValue(sectionName, sectionKey, out valueString))
            {
                if (TrueValue == valueString)
                {
                    sectionValue = true;
                    result = true;
                }
                else if (FalseValue == valueString)
                {
                    sectionValue = false;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Any stored value, including an empty string, counts as found.
        /// </summary>
        public bool GetStringValue(string sectionName, string sectionKey, out string sectionValue)
        {
            bool result = false;
            sectionValue = String.Empty;

            string valueString;
            if (LookupValue(sectionName, sectionKey, out valueString))
            {
                sectionValue = valueString;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Succeeds only when the stored string is a CVI drive path (see
        /// ConvertCviPathToWin32Path); on any failure pathValue is reset to empty.
        /// </summary>
        public bool GetPathValue(string sectionName, string sectionKey, out string pathValue)
        {
            bool result = false;
            pathValue = String.Empty;

            string pathString;
            if (GetStringValue(sectionName, sectionKey, out pathString))
            {
                if (!ConvertCviPathToWin32Path(pathString, out pathValue))
                {
                    pathValue = String.Empty;
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Int32.Parse uses decimal digits only, so "0x400", an empty value or one beyond Int32
        /// range makes this return false with sectionValue 0 instead of throwing.
        /// </summary>
        public bool GetIntValue(string sectionName, string sectionKey, out int sectionValue)
        {
            bool    result  = false;
            sectionValue    = 0;

            string valueString;
            if (LookupValue(sectionName, sectionKey, out valueString))
            {
                try
                {
                    sectionValue = Int32.Parse(valueString);
                    result = true;
                }
                catch (Exception)
                {
                    // no action required
                }
            }

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads line by line, tracking the most recent section header; key lines before the first
        /// header and lines matching neither pattern are skipped. Any exception, including a
        /// repeated single-valued key, clears all state and is rethrown wrapped in a CviException.
        /// </summary>
        private void ParseProjectFile(string projectFile)
        {
            if (!File.Exists(projectFile))
            {
                throw new CviException(Resources.CviProject_InvalidCviProjectFile, projectFile);
            }

            _cviProjectFile = projectFile;
            // Project-relative paths are later built by plain concatenation onto this directory.
            _cviProjectDir = Path.GetDirectoryName(projectFile).EnsureTrailingBackslash();

            try
            {
                using (StreamReader reader = new StreamReader(projectFile))
                {
                    string line;
                    string currentSection = null;

                    while ((line = reader.ReadLine()) != null)
                    {
                        // Trim the line
                        line = line.Trim();

                        // Skip blank lines
                        if (line == string.Empty)
                        {
                            continue;
                        }

                        // Does this match the section header pattern?
                        Match sectionMatch = SectionMatcher.Match(line);
                        if (sectionMatch.Success)
                        {
                            //	[section name]
                            string section = sectionMatch.Groups[SectionGroup].Value.Trim();
                            // A header like "[ ]" is skipped without changing currentSection, so
                            // the keys after it still go into the previous section.
                            if (section == string.Empty)
                            {
                                continue;
                            }

                            // Save this line's section for the next line
                            currentSection = section;

                            // If we haven't seen this section before, add an empty sorted list
                            if (!HasSection(currentSection))
                            {
                                // A section name that appears again reuses its existing list, so
                                // its keys merge with the earlier ones.
                                _projectSections.Add(currentSection, new SortedList());
                            }
                        }
                        else
                        {
                            // Does this match the key value pattern?
                            Match keyValueMatch = KeyValueMatcher.Match(line);
                            // A key = value line before any section header has nowhere to go and
                            // is dropped.
                            if (keyValueMatch.Success && currentSection != null)
                            {
                                //	[section name]
                                //	key = value
                                //	key2 LineXXXX = "value" | value
                                GroupCollection groups = keyValueMatch.Groups;

                                //	extract the key
                                string key = groups[KeyGroup].Value.Trim();
                                if (key == string.Empty)
                                {
                                    continue;
                                }

                                //	extract the value
                                string value = groups[ValueGroup].Value.Trim();

                                //  does the key contain a line index?
                                string lineIndex = groups[LineGroup].Value.Trim();
                                if (lineIndex == string.Empty)
                                {
                                    //  single valued entry
                                    SortedList sect = (SortedList) _projectSections[currentSection];
                                    // SortedList.Add throws on a duplicate key, so two plain
                                    // entries with the same key in one section abort the parse
                                    // through the catch below.
                                    sect.Add(key, value);
                                }
                                else
                                {
                                    // multi-valued entry
                                    SortedList sect = (SortedList) _projectSections[currentSection];
                                    
                                    // Continuation lines share one key, and their values are
                                    // joined in file order with no separator: "Line0001" with "/DA
                                    // " and "Line0002" with "/DB" store "/DA/DB", because each
                                    // value was trimmed.
                                    if (!sect.ContainsKey(key))
                                    {
                                        sect.Add(key, value);
                                    }
                                    else
                                    {
                                        sect[key] = sect[key] + value;
                                    }
                                }
                            }
                        }
                    }

                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Discards the partial parse so no half-filled sections remain for the caller.
                Clear();
                throw new CviException(Resources.CviProject_UnableToParseProjectFile, projectFile, ex);
            }
        }

        /// <summary>
        /// Version and Target Type are mandatory and throw when missing; Flags is optional and only
        /// checked for Executable targets.
        /// </summary>
        private void ExtractProjectHeaderInfo()
        {
            //	Version
            if (!GetIntValue(ProjectHeaderSection, ProjectVersionKey, out _cviVersion))
            {
                throw new CviException(Resources.CviProject_UnableToDetermineProjectVersion, String.Format(OutputFormat, _cviProjectFile, ProjectHeaderSection));
            }

            //  project must be greater than or equal to v6.0
            if (_cviVersion < LowestCviVersionSupported)
            {
                throw new CviException(Resources.CviProject_ProjectVersionBelowSix, String.Format(OutputFormat, _cviProjectFile, ProjectHeaderSection));
            }

            //	Target Type
            string targetType;
            if (!GetStringValue(ProjectHeaderSection, ProjectTargetTypeKey, out targetType))
            {
                throw new CviException(Resources.CviProject_UnableToDetermineTargetType, String.Format(OutputFormat, _cviProjectFile, ProjectHeaderSection));
            }

            switch (targetType)
            {
                case ProjectTargetTypeExe:
                    {
                        _targetType = TargetType.Exe;

                        //  is this project a console app?
                        int flags;
                        if (GetIntValue(ProjectHeaderSection, ProjectFlagsKey, out flags))
                        {
                            if ((flags & ConsoleAppFlag) > 0)
                            {
                                _targetType = TargetType.Console;
                            }
                        }
                    }
                    break;
                case ProjectTargetTypeDll:
                    _targetType = TargetType.Dll;
                    break;
                case ProjectTargetTypeLib:
                    _targetType = TargetType.Lib;
                    break;
                // Unrecognised target strings are treated as plain executables without looking at
                // Flags.
                default:
                    _targetType = TargetType.Exe;
                    break;
            }
        }

        /// <summary>
        /// _projectSections is sorted by name, so zero-padded sections run in order ("File 0001"
        /// before "File 0002"). A missing Exclude or File Type falls back to false and Unknown;
        /// path resolution throws for unresolvable entries.
        /// </summary>
        private void ExtractProjectFiles()
        {
            bool exclude;
            string fileType;
            CviProjectFile.ProjectFileType projectFileType;

            foreach (string sectionKey in _projectSections.Keys)
            {
                if (FileSectionNameMatcher.IsMatch(sectionKey))
                {
                    // extract the exlude flag
                    if (!GetBoolValue(sectionKey, FileExcludeKey, out exclude))
                    {
                        exclude = false;
                    }

                    // extract the file type
                    if (!GetStringValue(sectionKey, FileTypeKey, out fileType))
                    {
                        fileType = FileTypeUnknown;
                    }

                    //  convert the file type value to an enum
                    projectFileType = GetProjectFileType(fileType);

                    // Function panels are not added directly; their companion files, and those of
                    // the panels they load, go through ExtractAssociatedFpFiles.
                    if (projectFileType == CviProjectFile.ProjectFileType.Fp)
                    {
                        //	extract the full path
                        string filename = GetProjectFilePath(sectionKey);

                        //	check if the full path doesn't exist. If it doesn't exist, we might have loaded a CVI8.x/9.x project.
                        //  CVI8.x/9.x projects assume platform-specific files are located in the default platform directory (e.g. formatio.fp lives in "lib\formatio\formatio.fp" instead of "lib\formatio\msvc\formatio.fp").
                        if(!File.Exists(filename))
                        {
                            //  try to resolve the file path and see if we can find something
                            string newName = Config.CVI.FindMissingFile(filename);
                            
                            // FindMissingFile returns null when no replacement is found; the
                            // unresolved name then goes on to the validation below.
                            if(newName != null)
                            {
                                //  found a converted file path (e.g. "lib\formatio\formatio.fp" becomes "lib\formatio\msvc\formatio.fp")
                                filename = newName;
                            }
                        }                            

                        //	validate the FP
                        if (!FunctionPanel.IsValid(filename))
                        {
                            // Any FP that fails validation aborts the whole Load.
                            throw new CviException(Resources.CviProject_InvalidFpFile, filename);
                        }

                        //	check that the FP file format is supported
                        if (!FunctionPanel.IsSupported(filename))
                        {
                            throw new CviException(Resources.CviProject_UnsupportedFpFileFormat, filename);
                        }

                        // extract the Fp and its associated files
                        ExtractAssociatedFpFiles(filename, exclude);

                        // extract panels linked to callbacks of the Fp and its associated files
                        List<string>    linkedPanels = new List<string>();

                        // linked panels are loaded autmatically from the Fp module (don't require exclusion checking or inclof an associated header/project file)
                        FunctionPanel.GetAutoLoadedPanels(filename, linkedPanels);

                        // Each linked panel is expanded like the FP itself and inherits its
                        // exclusion flag.
                        foreach (string panelFilename in linkedPanels)
                        {
                            ExtractAssociatedFpFiles(panelFilename, exclude);
                        }
                    }
                    else
                    {
                        //  extract the full path; relative paths are handled by this method
                        string filename = GetProjectFilePath(sectionKey);

                        //  create a new project file and add it to the list
                        CviProjectFile projectFile  = new CviProjectFile();
                        projectFile.Exclude         = exclude;
                        projectFile.FileType        = projectFileType;
                        // Non-FP entries are normalised with GetFullPath so duplicate checks
                        // compare canonical paths.
                        projectFile.Path            = Path.GetFullPath(filename);

                        AddExtractedProjectFile(projectFile);
                    }
                }
            }
        }

        /// <summary>
        /// Include and UIR files contribute their folder to the include paths. Library and Object
        /// files are first looked for in an Msvc subfolder if missing; when found, a counterpart
        /// for the other bitness is looked for in a sibling folder of the file's folder, and
        /// otherwise in a subfolder beneath it. Any counterpart is added before the original. The
        /// original entry is always added last, subject only to the duplicate check, whether or not
        /// it exists.
        /// </summary>
        private void AddExtractedProjectFile(CviProjectFile projectFile)
        {
            // headers, binaries, object files and UIRs need to be parsed and add specific logic
            if (projectFile.FileType == CviProjectFile.ProjectFileType.Include || projectFile.FileType == CviProjectFile.ProjectFileType.Uir)
            {
                AddFileDirToIncludePath(projectFile.Path);
            }
            else if (projectFile.FileType == CviProjectFile.ProjectFileType.Library || projectFile.FileType == CviProjectFile.ProjectFileType.Object)
            {
                // legacy support libraries (i.e. lib/formatio/formatio.lib, lib/ansi_c/ansi_c.lib, etc.) may have moved to platform specific directories
                // search for common support functions in platform specific directories
                if (!File.Exists(projectFile.Path))
                {
                    // Retries with Config.CVI.MsvcDirStr inserted between the folder and the file
                    // name; the path is replaced only if that file exists.
                    string testFilename = Path.GetDirectoryName(projectFile.Path).EnsureTrailingBackslash() + Config.CVI.MsvcDirStr + Path.GetFileName(projectFile.Path);
                    if (File.Exists(testFilename)) projectFile.Path = testFilename;
                }

                // only add the other platform's library to the project if the library exists after these adjustments
                if (File.Exists(projectFile.Path))
                {
                    // Goes up one level so the counterpart is looked for in a sibling platform
                    // folder of the file's current folder.
                    string testFilename = Path.GetDirectoryName(projectFile.Path);
                    testFilename = Path.GetDirectoryName(testFilename);
                    testFilename = testFilename.EnsureTrailingBackslash();
                    // Is32BitBinary picks the folder name to try, Msvc64DirStr for a 32-bit file
                    // and MsvcDirStr otherwise.
                    testFilename += projectFile.Is32BitBinary ? Config.CVI.Msvc64DirStr : Config.CVI.MsvcDirStr;
                    testFilename += Path.GetFileName(projectFile.Path);

                    if (File.Exists(testFilename))
                    {
                        CviProjectFile newProjectFile = new CviProjectFile();
                        newProjectFile.Exclude = projectFile.Exclude;
                        newProjectFile.FileType = projectFile.FileType;
                        newProjectFile.Path = testFilename;

                        AddProjectFileUnlessAlreadyAdded(newProjectFile);
                    }
                    else
                    {
                        // Second attempt: the platform folder directly beneath the file's own
                        // folder.
                        testFilename = Path.GetDirectoryName(projectFile.Path);
                        testFilename = testFilename.EnsureTrailingBackslash();
                        testFilename += projectFile.Is32BitBinary ? Config.CVI.Msvc64DirStr : Config.CVI.MsvcDirStr;
                        testFilename += Path.GetFileName(projectFile.Path);

                        if (File.Exists(testFilename))
                        {
                            CviProjectFile newProjectFile = new CviProjectFile();
                            newProjectFile.Exclude = projectFile.Exclude;
                            newProjectFile.FileType = projectFile.FileType;
                            newProjectFile.Path = testFilename;

                            AddProjectFileUnlessAlreadyAdded(newProjectFile);
                        }
                    }
                }
            }

            // The duplicate check keeps the first entry for a path, so a counterpart already added
            // by an earlier file is not added again.
            AddProjectFileUnlessAlreadyAdded(projectFile);
        }

        /// <summary>
        /// Asks FunctionPanel for the companion files of one FP or panel and runs each through
        /// AddExtractedProjectFile, so their folders and library counterparts are handled like
        /// ordinary project files.
        /// </summary>
        private void ExtractAssociatedFpFiles(string filename, bool exclude)
        {
            //  extract the associated FP files, adding them to the project
            List<CviProjectFile> fpFiles = new List <CviProjectFile>();
            bool missingHeaders, missingImplementations;
            // When the call returns false, the filename goes into each missing list whose out flag
            // came back false.
            if (!FunctionPanel.GetFunctionPanelFiles(filename, fpFiles, exclude, out missingHeaders, out missingImplementations))
            {
                if (!missingHeaders) _fpMissingHeaders.Add(filename);
                if (!missingImplementations) _fpMissingImplementations.Add(filename);
            }

            //  add the FP files, unless they've already been added
            foreach (CviProjectFile projectFile in fpFiles)
            {
                AddExtractedProjectFile(projectFile);
            }
        }

        /// <summary>
        /// The base address is optional; zero, negative or unparsable values leave it at the -1
        /// that Clear set.
        /// </summary>
        private void ExtractProjectRunOptions()
        {
            int value;
            if (!GetIntValue(RunOptionsSection, RunOptionsBaseAddrKey, out value))
            {
                // optional setting - no error
                return;
            }

            if (value > 0)
            {
                _imageBaseAddress = value;
            }
        }

        /// <summary>
        /// Optional section; when present, the stored string (continuation lines already joined) is
        /// scanned for /D switches, and the defines are appended in the order they appear.
        /// </summary>
        private void ExtractProjectCompilerDefines()
        {
            string compilerDefineStr;
            if (!GetStringValue(CompilerDefinesSection, CompilerDefinesKey, out compilerDefineStr))
            {
                // optional setting - no error
                return;
            }

            MatchCollection matches = CompilerDefineMatcher.Matches(compilerDefineStr);
            foreach (Match match in matches)
            {
                _compilerDefines.Add(match.Groups[SymbolGroup].Value);
            }
        }

        /// <summary>
        /// Regroups the flat "Include Path N ..." keys by N, then resolves each group. Groups
        /// without "Is Rel", or with it not equal to "True", use the plain "Include Path N" value
        /// as a CVI drive path. Relative groups need both "Rel To" and "Rel Path". Each path is
        /// added only if not already present, ignoring case.
        /// </summary>
        private void ExtractProjectIncludePaths()
        {
            // get the include path section, exit if it doesn't exist
            if (!_projectSections.ContainsKey(IncludePathsSection)) return;
            SortedList rawIncludeSection = _projectSections[IncludePathsSection] as SortedList;
            if (rawIncludeSection == null) return;

            // format the raw section data into indexed groups, the key is the match number (index)
            SortedList formattableIncludePaths = new SortedList();
            foreach (string key in rawIncludeSection.Keys)
            {
                Match includeMatch = IncludeKeyMatcher.Match(key);
                // Keys not of the "Include Path N" form, e.g. stray entries in this section, are
                // ignored.
                if (!includeMatch.Success) continue;

                int num = Int32.Parse(includeMatch.Groups[NumGroup].Value);
                string contextStr = includeMatch.Groups[ContextGroup].Value;

                // The groups are keyed by number, so include paths are appended below in the
                // order of the .prj ("2" before "10").
                if (!formattableIncludePaths.ContainsKey(num)) formattableIncludePaths.Add(num, new SortedList());
                SortedList indexedPath = (SortedList) formattableIncludePaths[num];

                if (contextStr == string.Empty)
                {
                    // The plain "Include Path N" key carries the absolute directory and is filed
                    // under IncludePathsDirKey so the groups are uniform.
                    indexedPath.Add(IncludePathsDirKey, rawIncludeSection[key]);
                }
                else
                {
                    indexedPath.Add(contextStr, rawIncludeSection[key]);
                }
            }

            // parse the formatted include paths and add them to the list, if they don't already exist
            foreach (SortedList indexedPath in formattableIncludePaths.Values)
            {
                // handle absolute paths
                if (!indexedPath.ContainsKey(IncludePathsIsRelSuffix))
                {
                    if (indexedPath.ContainsKey(IncludePathsDirKey))
                    {
                        string includeDir;
                        // Values not in "/c/..." form fail conversion and are silently skipped.
                        bool isDirValid = ConvertCviPathToWin32Path((string)indexedPath[IncludePathsDirKey], out includeDir);
                        if (isDirValid && !StringUtil.CollectionContainsNoCase(_includePaths, includeDir)) _includePaths.Add(includeDir);
                    }
                    continue;
                }
                
                // Only the exact string "True" marks a relative path; any other value is handled
                // as absolute below.
                bool isRel = (string)indexedPath[IncludePathsIsRelSuffix] == TrueValue;

                // handle absolute paths that specify being relative
                if (!isRel)
                {
                    if (indexedPath.ContainsKey(IncludePathsDirKey))
                    {
                        string includeDir;
                        bool isDirValid = ConvertCviPathToWin32Path((string)indexedPath[IncludePathsDirKey], out includeDir);
                        if (isDirValid && !StringUtil.CollectionContainsNoCase(_includePaths, includeDir)) _includePaths.Add(includeDir);
                    }
                    continue;
                }

                // handle relative paths
                if (indexedPath.ContainsKey(IncludePathsRelToSuffix) && indexedPath.ContainsKey(IncludePathsRelPathSuffix))
                {
                    string pathRelTo = (string)indexedPath[IncludePathsRelToSuffix];
                    string relPath = (string)indexedPath[IncludePathsRelPathSuffix];

                    // extract the absolute path from the CVI constant
                    string includeDir = string.Empty;
                    // An unknown "Rel To" name, or a Config lookup that throws CviException, skips
                    // this entry.
                    if (GetRelPathDir(pathRelTo, out includeDir))
                    {
                        // GetFullPath also normalises ".." and forward slashes: project folder
                        // "C:\proj\" with Rel Path "../inc" gives "C:\inc".
                        includeDir = Path.GetFullPath(includeDir + relPath);
                        includeDir = includeDir.EnsureTrailingBackslash();
                        if (!StringUtil.CollectionContainsNoCase(_includePaths, includeDir)) _includePaths.Add(includeDir);
                    }
                    // Relative groups missing either "Rel To" or "Rel Path" are dropped without
                    // error.
                    continue;
                }
            }
        }

        /// <summary>
        /// Absent or unrecognised runtime strings both map to Full, the same value Clear leaves.
        /// </summary>
        private void ExtractProjectExecutableInfo()
        {
            string runtimeOption;
            if (!GetStringValue(CreateExeSection, CreateExeRuntimeKey, out runtimeOption))
            {
                //  the runtime support key does not exist
                _runtime = RuntimeSupport.Full;
                return;
            }

            switch (runtimeOption)
            {
                case CreateExeFullRuntime:
                    _runtime = RuntimeSupport.Full;
                    break;
                case CreateExeInstrDriver:
                    _runtime = RuntimeSupport.InstrOnly;
                    break;
                case CreateExeLvRuntime:
                    _runtime = RuntimeSupport.LvRealTime;
                    break;
                default:
                    _runtime = RuntimeSupport.Full;
                    break;
            }
        }

        /// <summary>
        /// Case-sensitive exact match against the File Type constants; everything else, including a
        /// missing type, is Unknown.
        /// </summary>
        private CviProjectFile.ProjectFileType GetProjectFileType(string fileType)
        {
            CviProjectFile.ProjectFileType  result  = CviProjectFile.ProjectFileType.Unknown;

            switch (fileType)
            {
                case FileTypeCSource:
                    result = CviProjectFile.ProjectFileType.CSource;
                    break;
                case FileTypeInclude:
                    result = CviProjectFile.ProjectFileType.Include;
                    break;
                case FileTypeLibrary:
                    result = CviProjectFile.ProjectFileType.Library;
                    break;
                case FileTypeUir:
                    result = CviProjectFile.ProjectFileType.Uir;
                    break;
                case FileTypeFp:
                    result = CviProjectFile.ProjectFileType.Fp;
                    break;
                case FileTypeObject:
                    result = CviProjectFile.ProjectFileType.Object;
                    break;
                case FileTypeUnknown:
                    result = CviProjectFile.ProjectFileType.Unknown;
                    break;
                default:
                    result = CviProjectFile.ProjectFileType.Unknown;
                    break;
            }
            
            return result;
        }

        /// <summary>
        /// A missing or non-boolean "Path Is Rel" means absolute: the "Path" value must be a CVI
        /// drive path to an existing file, or this throws. For relative paths, "Path Rel To
        /// Override" wins over "Path Rel To". Rel Path is appended to the chosen base, e.g.
        /// "Project" with "src/main.c" under "C:\proj\" gives "C:\proj\src\main.c". Relative
        /// results are not checked for existence except through the VXIPlug&amp;Play search.
        /// </summary>
        private string GetProjectFilePath(string sectionKey)
        {
            // note: the "Path Is Rel" property is optional, paths default to being absolute

            // determine whether the path is absolute or relative, if the key doesn't exist assume the path is absolute
            bool isRel;
            bool status = GetBoolValue(sectionKey, FilePathIsRelKey, out isRel);

            string filename = String.Empty;

            // status false covers both a missing key and a value other than "True"/"False".
            if (!status || !isRel)
            {
                //  extract the absolute path, return the absolute path
                if (!GetPathValue(sectionKey, FilePathKey, out filename))
                {
                    throw new CviException(Resources.CviProject_UnableToDetermineProjectFilePath, String.Format(OutputFormat, _cviProjectFile, sectionKey));
                }
                
                // old projects sometimes define the path using the CVI path style, convert it to a WIN32 path style
                filename = filename.Replace(CviPathSeparator, Win32PathSeparator);

                // make sure the file exists
                if(!File.Exists(filename))
                {
                    throw new CviException(Resources.CviProject_UnableToDetermineProjectFilePath, String.Format(OutputFormat, _cviProjectFile, sectionKey));
                }
            }
            else
            {
                string pathRelTo;
                // extract the relative path, converting it to an absolute path
                // first, try the overridden "relative to" path; if it doesn't exist, try the standard "relative to" path
                if (!GetStringValue(sectionKey, FilePathRelToOverrideKey, out pathRelTo) && !GetStringValue(sectionKey, FilePathRelToKey, out pathRelTo))
                {
                    throw new CviException(Resources.CviProject_UnableToDetermineProjectFilePath, String.Format(OutputFormat, _cviProjectFile, sectionKey));
                }

                string relPath;
                if (!GetStringValue(sectionKey, FilePathRelPathKey, out relPath))
                {
                    throw new CviException(Resources.CviProject_UnableToDetermineProjectFilePath, String.Format(OutputFormat, _cviProjectFile, sectionKey));
                }

                // clean up the filename and convert it to a Win32 path type
                relPath = relPath.Replace(CviPathSeparator, Win32PathSeparator);

                switch(pathRelTo)
                {
                    case FileRelToProject:
                        {
                            filename = _cviProjectDir + relPath;
                        }
                        break;
                    case FileRelToCvi:
                        {
                            filename = Config.CVI.HighestVersionCVIDir + relPath;
                        }
                        break;
                    case FileRelToCviShared:
                        {
                            filename = Config.CVI.SharedCVIDir + relPath;
                        }
                        break;
                    case FileRelToCviVersionedAppData:
                        {
                            filename = Config.CVI.HighestVersionCVIAppDataDir + relPath;
                        }
                        break;
                    case FileRelToCviSharedAppData:
                        {
                            filename = Config.CVI.SharedCVIAppDataDir + relPath;
                        }
                        break;
                    // Only the file name part of Rel Path is searched for; any folders in it are
                    // ignored.
                    case FileRelToVxiPnp:
                        {
                            // must locate relPath in VXIPnP search paths
                            if (!IoUtil.FindFileInPath(Config.VxiPnp.VxiPnpPath, Path.GetFileName(relPath), out filename))
                            {
                                throw new CviException(Resources.CviProject_UnableToDetermineProjectFilePath, String.Format(OutputFormat, _cviProjectFile, sectionKey));
                            }
                        }
                        break;
                    case FileRelToVxiPnpKbase:
                        {
                            // must locate relPath in VXIPnP search paths
                            if(!IoUtil.FindFileInPath(Config.VxiPnp.VxiPnpKBasePath, Path.GetFileName(relPath), out filename))
                            {
                                throw new CviException(Resources.CviProject_UnableToDetermineProjectFilePath, String.Format(OutputFormat, _cviProjectFile, sectionKey));
                            }
                        }
                        break;
                    // An unknown base name leaves filename empty, which the check below turns into
                    // an exception.
                    default:
                        break;
                }
                
                if (filename == String.Empty)
                {
                    throw new CviException(Resources.CviProject_UnableToDetermineProjectFilePath, String.Format(OutputFormat, _cviProjectFile, sectionKey));
                }
            }

            return filename;
        }

        /// <summary>
        /// Shared lookup behind every Get*Value method: false with an empty value when either the
        /// section or the key is absent.
        /// </summary>
        private bool LookupValue(string sectionName, string sectionKey, out string sectionValue)
        {
            bool result = false;
            sectionValue = String.Empty;

            if (HasSection(sectionName))
            {
                SortedList section = (SortedList) _projectSections[sectionName];
                if (section.ContainsKey(sectionKey))
                {
                    sectionValue = (string) section[sectionKey];
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns only the base directory for a "Rel To" name; unlike GetProjectFilePath, both
        /// VXIPlug&amp;Play names map to the configured path itself rather than searching it for a
        /// file.
        /// </summary>
        private bool GetRelPathDir(string pathRelTo, out string path)
        {
            bool    result  = true;
            path            = string.Empty;

            try
            {
                switch(pathRelTo)
                {
                    case FileRelToProject:
                        path = _cviProjectDir;
                        break;
                    case FileRelToCvi:
                        path = Config.CVI.HighestVersionCVIDir;
                        break;
                    case FileRelToCviShared:
                        path = Config.CVI.SharedCVIDir;
                        break;
                    case FileRelToCviVersionedAppData:
                        path = Config.CVI.HighestVersionCVIAppDataDir;
                        break;
                    case FileRelToCviSharedAppData:
                        path = Config.CVI.SharedCVIAppDataDir;
                        break;
                    case FileRelToVxiPnp:
                        path = Config.VxiPnp.VxiPnpPath;
                        break;
                    case FileRelToVxiPnpKbase:
                        path = Config.VxiPnp.VxiPnpKBasePath;
                        break;
                    default:
                        path = String.Empty;
                        result = false;
                        break;
                }
            }
            catch (CviException)
            {
                path = String.Empty;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Adds the file's folder once, ignoring case, so many headers in one folder add a single
        /// entry.
        /// </summary>
        private void AddFileDirToIncludePath(string filename)
        {
            string  includeDir = Path.GetDirectoryName(filename).EnsureTrailingBackslash();
            if (!StringUtil.CollectionContainsNoCase(_includePaths, includeDir))
            {
                _includePaths.Add(includeDir);
            }
        }

        /// <summary>
        /// Linear case-insensitive scan over every stored path; returns false and keeps the
        /// existing entry when the path is already present.
        /// </summary>
        private bool AddProjectFileUnlessAlreadyAdded(CviProjectFile projectFile)
        {
            // perform a case insensitive comparison over all of the project paths to avoid files being added 
            // multiple times.

            foreach(CviProjectFile item in _projectFiles)
            {
                if (StringUtil.CompareNoCase(projectFile.Path, item.Path)) return false;
            }

            _projectFiles.Add(projectFile);
            return true;
        }

        /// <summary>
        /// "/c/dir/x.h" becomes "c:/dir/x.h" through DriveString and then "c:\dir\x.h"; a result
        /// with no extension, such as "/c/dir" becoming "c:\dir", is treated as a folder and given
        /// a trailing backslash. Paths not matching PathMatcher return false with an empty result.
        /// </summary>
        private bool ConvertCviPathToWin32Path(string cviPath, out string win32Path)
        {
            win32Path = string.Empty;

            // Extract the drive letter path components of cviPath (if it exists)
            if(!PathMatcher.IsMatch(cviPath))
            {
                // not a CVI path
                return false;
            }

            // Create a Win32 path string out of the cviPath string
            win32Path = PathMatcher.Replace(cviPath, DriveString).Replace(CviPathSeparator, Win32PathSeparator);
            if (!Path.HasExtension(win32Path)) win32Path = win32Path.EnsureTrailingBackslash();
            return true;
        }

        /// <summary>
        /// Inner section lists are emptied before the outer list is cleared. _imageBaseAddress goes
        /// back to its -1 "not set" value, and the target and runtime return to Exe and Full.
        /// Called by the constructor, by Load before parsing and by ParseProjectFile on failure.
        /// </summary>
        private void Clear()
        {
            foreach (object section in _projectSections.Values)
            {
                SortedList subSection = section as SortedList;
                if (subSection != null)
                {
                    subSection.Clear();
                }
            }

            // clear the sections
            _projectSections.Clear();
            _projectFiles.Clear();
            _compilerDefines.Clear();
            _includePaths.Clear();
            _fpMissingHeaders.Clear();
            _fpMissingImplementations.Clear();

            // reset the globals
            _cviProjectFile     = String.Empty;
            _cviProjectDir      = String.Empty;
            _cviVersion         = 0;
            _targetType         = TargetType.Exe;
            _imageBaseAddress   = -1;
            _runtime            = RuntimeSupport.Full;
        }
        #endregion
    }
    #endregion
}
