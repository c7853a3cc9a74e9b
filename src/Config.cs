/*
 * Locates CVI, VXIPNP framework and Visual Studio 2008 wizard directories from the registry, and
 * builds linker library lists from them. Most directory properties read a registry value on first
 * use, check that the folder exists, throw CviException if it does not, and cache the
 * backslash-terminated result in a static field so later calls skip the registry; a failed lookup
 * leaves the field unset and is retried on the next access. The highest installed CVI version is
 * found by scanning version subkeys under the CVI install key, and that result feeds the install
 * directory and the versioned app-data directory. GetAdditionalLibs combines library files found
 * under the extlib folders of four CVI directories with the current user's registered libraries,
 * expanded by GetExpandedUserLibraries, then prunes runtime and entry-point libraries according to
 * runtime support and target type.
 */
namespace NationalInstruments.Cvi.VS2008
{
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio.VCProjectEngine;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Provides methods and constants about the CVI directory, registry settings, and installed tools.
    /// </summary>
    internal sealed class Config
    {
        /// <summary>
        /// Private so Config is never instantiated; it only holds the nested classes and the static
        /// cache fields they share.
        /// </summary>
        private Config() {}

        #region Public Constants

        /// <summary>
        /// Help keywords that launch the appropriate CVI documentation pages.
        /// </summary>
        internal class HelpKeywords
        {
            /// <summary>
            /// The keyword for the Conversion Wizard help documentation.
            /// </summary>
            public const string ConversionWizardHelpKeyword = "FConvertCVIToCPP";
            
            /// <summary>
            /// The keyword for the Project Wizard help documentation.
            /// </summary>
            public const string ProjectWizardHelpKeyword = "FCreateNewProjectCVI";
        }

        #endregion Public Constants

        #region Private Members
        
        /// <summary>
        /// Cached directory results shared by the nested classes; null means not resolved yet, and
        /// a property only stores a value after its existence check passes, so a failed lookup is
        /// retried on the next access.
        /// </summary>
        private static string _highestVersionCVIDir        = null;
        private static string _sharedCVIDir                = null;
        private static string _highestVersionCVIAppDataDir = null;
        private static string _sharedCVIAppDataDir         = null;
        private static string _wizardDir                   = null;

        // Default Minimum CVI Version.
        private static double _highestCviVersion           = 0;
        /// <summary>
        /// Filled together by FindHighestInstalledVersion for the winning subkey: the key name as
        /// written, e.g. "9.0", the same name without dots, "90", and its VersionYear value when
        /// present. Empty means the scan has not succeeded yet.
        /// </summary>
        private static string _highestCviVersionRegKeyStr  = string.Empty;
        private static string _highestCviVersionStr        = string.Empty;
        private static string _highestCviVersionYearStr    = string.Empty;

        #endregion Private Members

        #region VXIPNP Details

        /// <summary>
        /// Resolves include and library folders under the VXIPNP framework path read from HKLM; the
        /// base path is cached and the derived paths build on it, so a missing base folder makes
        /// every derived property throw.
        /// </summary>
        internal class VxiPnp
        {
            #region Public Constants
            
            /// <summary>
            /// The registry key for the VXI Plug&amp;Play framework.
            /// </summary>
            public const string CurrentVersion = @"SOFTWARE\VXIPNP_Alliance\VXIPNP\CurrentVersion\";

            public const string FrameworkPath = @"FRAMEWORK_PATH";
            public const string KBase = @"\kbase";
            public const string Include = @"Include\";
            public const string Lib = @"Lib\";
            public const string Lib64 = @"lib_x64\";
            public const string Msc = @"Msc\";

            #endregion Public Constants
            
            #region Private Members
            
            private static string _vxiPnpPath;
            private static string _vxiPnpIncludePath;
            private static string _vxiPnpLibPath;

            #endregion Private Members
            
            #region Public Static Properties

            public static string VxiPnpPath
            {
                get
                {
                    // The registry is read on each access until a path has passed the existence
                    // check; after that the cached value is returned.
                    if (_vxiPnpPath == null)
                    {
                        //  Get the VXIPNP path in a locale invariant manner.

                        string tempVxiPnpPath = RegistryUtil.GetStringValue(Registry.LocalMachine, CurrentVersion, FrameworkPath);

                        // If the registry value is null or empty, EnsureTrailingBackslash leaves
                        // it as is and Directory.Exists returns false, so that case ends in the
                        // VxiPnpDirNotFound exception below.
                        tempVxiPnpPath = StringUtil.EnsureTrailingBackslash(tempVxiPnpPath);

                        if (!Directory.Exists(tempVxiPnpPath))
                        {
                            throw new CviException(Resources.VxiPnpDirNotFound);
                        }

                        _vxiPnpPath = tempVxiPnpPath;
                    }
                    
                    return _vxiPnpPath;
                }
            }

            public static string VxiPnpKBasePath
            {
                get
                {
                    // Not cached: the folder is checked on every access, and reading VxiPnpPath
                    // first may itself throw.
                    string tempVxiPnpKBasePath = VxiPnpPath + KBase;

                    if (!Directory.Exists(tempVxiPnpKBasePath))
                    {
                        throw new CviException(Resources.VxiPnpKbaseDirNotFound);
                    }

                    return tempVxiPnpKBasePath;
                }
            }

            public static string VxiPnpIncludePath
            {
                get
                {
                    if (_vxiPnpIncludePath == null)
                    {
                        // VxiPnpPath ends in a backslash, so appending Include\ gives a folder
                        // path that also ends in one.
                        string tempVxiPnpIncludePath = VxiPnpPath + Include;

                        if (!Directory.Exists(tempVxiPnpIncludePath))
                        {
                            throw new CviException(Resources.VxiPnpIncludeDirNotFound);
                        }

                        _vxiPnpIncludePath = tempVxiPnpIncludePath;
                    }
                    
                    return _vxiPnpIncludePath;
                }
            }

            public static string VxiPnpLibPath
            {
                get
                {
                    if (_vxiPnpLibPath == null)
                    {
                        // Builds <framework>\Lib\Msc\; this is the only library folder the
                        // property checks.
                        string tempVxiPnpLibPath = VxiPnpPath + Lib + Msc;
  
                        if (!Directory.Exists(tempVxiPnpLibPath))
                        {
                            throw new CviException(Resources.VxiPnpLibDirNotFound);
                        }

                        _vxiPnpLibPath = tempVxiPnpLibPath;
                    }
                    
                    return _vxiPnpLibPath;
                }
            }

            #endregion Public Static Properties
        }
        #endregion VXIPNP Details

        #region CVI Details
        /// <summary>
        /// Static queries about the CVI installation: finding the highest installed version,
        /// resolving its install, shared and app-data directories, and assembling linker inputs
        /// from them. All state lives in Config's static fields.
        /// </summary>
        internal class CVI
        {
            #region Private Constants
            
            private const string Wildcard                 = "*";
            private const string LibraryExt               = ".lib";
            private const string ObjectExt                = ".obj";
            private const string QuoteEntity              = "&quot;";
            /// <summary>
            /// These file names are lowercase because GetAdditionalLibs lowercases the collected
            /// names and then uses these constants with case-sensitive Contains and Remove.
            /// </summary>
            private const string ToolBoxObj               = "toolbox.obj";
            private const string FpCustomLib              = "fpcustom.lib";
            private const string CviRtLib                 = "cvirt.lib";
            private const string CviLvRtLib               = "cvi_lvrt.lib";
            private const string InstrSupLib              = "instrsup.lib";
            private const string DataSocketLib            = "dataskt.lib";
            private const string CviWMainLib              = "cviwmain.lib";

            private const string CVIDirName               = "CVI";

            // Registry key that contains CVI Library paths.
            private const string LibrariesKey             = @"\Libraries\";

            // Registry key and values that point to the shared and public app data directories.
            private const string NICommonInstallerKey     = @"Software\National Instruments\Common\Installer";
            /// <summary>
            /// Values under NICommonInstallerKey in HKLM: the public app-data root and the shared
            /// root, each of which gets a CVI folder appended.
            /// </summary>
            private const string PubAppDataValueStr       = "NIPUBAPPDATADIR";
            private const string SharedDirValueStr        = "NISHAREDDIR";
            
            // Registry key for CVI Install.
            private const string CviKey                   = @"Software\National Instruments\CVI\";
            /// <summary>
            /// Read from the winning version subkey; when present it names the versioned app-data
            /// folder instead of the dotless version.
            /// </summary>
            private const string VersionYearValueStr      = "VersionYear";
            private const string MsvcCompatibilityValueStr= "Msvc";

            private const string MaxVersionStr            = "f1"; // The format for _maxVersion.
            private const string BackslashStr             = @"\";
            private const char Backslash                  = '\\';

            #endregion Private Constants

            #region Public Constants

            /// <summary>
            /// Relative folder fragments ending in a backslash, meant to be appended to the
            /// backslash-terminated directories returned by the properties below.
            /// </summary>
            public const string IncludePathStr   = @"include\";
            public const string ExtLibDirStr     = @"extlib\";
            public const string MsvcDirStr       = @"msvc\";
            public const string Msvc64DirStr     = @"msvc64\";
            public const string ToolslibDirStr   = @"toolslib\";
            public const string ToolboxDirStr    = @"toolbox\";
            public const string ProjectExtStr    = @".prj";

            /// <summary>
            /// Each installed version has a subkey named by its version under this key, holding an
            /// InstallDir value.
            /// </summary>
            public const string CviInstallKeyStr = @"SOFTWARE\National Instruments\CVI";
            public const string CviInstallValueStr = "InstallDir";

            // Registry key and value that hold the VC++ 9.0 Wizards.
            public const string VS2008VCKeyStr = @"SOFTWARE\Microsoft\VisualStudio\9.0\Setup\VC";
            /// <summary>
            /// Read from HKLM by WizardDirectory; VCWizards\ is appended to the returned directory.
            /// </summary>
            public const string VS2008VCValueStr = "ProductDir";
            public const string VS2008VCWizardsDir = @"VCWizards\";

            public const string MsvcCompatibilityKeyStr = "CompatibilityMode";
            public const string ChangeCompatibilityKeyStr = "ChangeCompatibilityModeTo";

            #endregion Public Constants

            #region Private Members
            
            /// <summary>
            /// Scans the version subkeys and keeps the one with the largest numeric value,
            /// recording its key name, dotless name and year string in the shared fields. Any
            /// failure, including an absent CVI key or no usable subkey, is rethrown as a
            /// CviException carrying only the original message.
            /// </summary>
            private static void FindHighestInstalledVersion()
            {
                try
                {
                    // The using block disposes the key even when an exception leaves early.
                    using (RegistryKey cviKey = Registry.LocalMachine.OpenSubKey(CviInstallKeyStr)) 
                    {
                        if (cviKey == null)
                        {
                            throw new CviException(Resources.CviRegistryKeyNotFound);
                        }

                        string[] subKeys = cviKey.GetSubKeyNames();
                        foreach (string key in subKeys)
                        {
                            try
                            {
                                double currVersion = 0;
                                int power = 1;

                                // Split into at most two parts, so only the first dot separates
                                // the whole part from the fractional part.
                                string[] tempVersionArray = key.Split(new Char[] {'.'}, 2);
                                foreach (string vPart in tempVersionArray)
                                {
                                    // The first part counts in full and the second is divided by
                                    // 10: "9.0" gives 9 + 0/10 = 9.0 and "8.5" gives 8 + 5/10 =
                                    // 8.5. Double.Parse throws on a non-numeric part, and the
                                    // catch below skips that key.
                                    currVersion += (Double.Parse(vPart) / power);
                                    power *= 10;
                                }

                                // Strict comparison: of two keys with the same value, the first
                                // one met is kept.
                                if (currVersion > _highestCviVersion)
                                {
                                    _highestCviVersion         = currVersion;
                                    _highestCviVersionRegKeyStr = key;
                                    // E.g. key "9.0" is stored as "90".
                                    _highestCviVersionStr       = key.Replace(".", string.Empty);
                                    // A missing subkey throws here, which skips this key.
                                    using (RegistryKey versionKey = cviKey.OpenSubKey(key))
                                    if (versionKey.GetValue(VersionYearValueStr) != null)
                                    {
                                        _highestCviVersionYearStr = (String)versionKey.GetValue(VersionYearValueStr);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Don't do anything.  Move onto the next key.
                            }
                        }

                        // Close the registry before exiting.
                        cviKey.Close();

                        // Still 0 means no subkey parsed to a positive version, so the version
                        // cannot be determined.
                        if (_highestCviVersion == 0)
                        {
                            throw new CviException(Resources.UnableToDetermineInstalledCviVersion);
                        }
                    }                   
                }
                catch (Exception e)
                {
                    // Wraps everything, including the CviExceptions thrown above, into a new
                    // CviException with the same message; the inner exception is not attached.
                    throw new CviException(e.Message);
                }
            }

            #endregion Private Members

            #region Properties

            /// <summary>
            /// Runs the registry scan on first use; while the scan keeps failing, every access
            /// retries it and throws.
            /// </summary>
            public static double HighestInstalledVersion
            {
                get {
                    if (_highestCviVersion == 0) {
                        FindHighestInstalledVersion();
                    }
                    return _highestCviVersion;
                }
            }
            
            public static string HighestInstalledVersionRegKeyStr
            {
                get {
                    // Each of these accessors triggers the same scan, which fills all the version
                    // fields at once, so whichever is read first loads the others.
                    if (_highestCviVersionRegKeyStr.Equals(string.Empty)) {
                        FindHighestInstalledVersion();
                    }
                    return _highestCviVersionRegKeyStr;
                }
            }

            public static string HighestInstalledVersionStr
            {
                get {
                    if (_highestCviVersionStr.Equals(string.Empty)) {
                        FindHighestInstalledVersion();
                    }
                    return _highestCviVersionStr;
                }
            }

            public static string HighestInstalledVersionYearStr
            {
                get {
                    // Checking the version string here means a scan that found no VersionYear
                    // value is not repeated on every access; an empty year is then returned.
                    if (_highestCviVersionStr.Equals(string.Empty)) {
                        FindHighestInstalledVersion();
                    }
                    return _highestCviVersionYearStr;
                }
            }
            #endregion

            // This is the CVI directory that we use the libraries and such based on the highest version installed.
            public static string HighestVersionCVIDir
            {
                get
                {
                    if (_highestVersionCVIDir == null)
                    {
                        try
                        {
                            // E.g. the CVI install key + \ + "9.0"; resolving
                            // HighestInstalledVersionRegKeyStr may run the version scan.
                            string cviSubKeyPath = (CviInstallKeyStr + BackslashStr + HighestInstalledVersionRegKeyStr);
                            string tempHighestVersionCVIDir = RegistryUtil.GetStringValue(Registry.LocalMachine, cviSubKeyPath, CviInstallValueStr);
                            
                            if (!Directory.Exists(tempHighestVersionCVIDir))
                            {
                                throw new CviException(Resources.CviInstallDirNotFound);
                            }

                            // Cached only after the existence check, with a trailing backslash so
                            // the relative fragments above can be appended.
                            _highestVersionCVIDir = StringUtil.EnsureTrailingBackslash(tempHighestVersionCVIDir);
                        }
                        catch (Exception e)
                        {
                            // We'll catch generic exceptions here, because this is loaded during installation of CVI directly after it installs.
                            // So it's a timing thing where the registry key might be set.
                            throw new CviException(e.Message, e);
                        }
                    }
                    return _highestVersionCVIDir;
                }
            }

            public static string SharedCVIDir
            {
                get
                {
                    if (_sharedCVIDir == null)
                    {
                        try {
                            // Get the shared directory from the registry.
                            string niShare = RegistryUtil.GetStringValue(Registry.LocalMachine, NICommonInstallerKey, SharedDirValueStr);
                            if (!Directory.Exists(niShare)) {
                                throw new CviException(Resources.NISharedDirNotFound);
                            }

                            // Gives <NISHAREDDIR>\CVI\, with the backslash added both before CVI
                            // and at the end.
                            string tempSharedCVIDir = StringUtil.EnsureTrailingBackslash(niShare) + CVIDirName;
                            _sharedCVIDir = StringUtil.EnsureTrailingBackslash(tempSharedCVIDir);
                        } catch (Exception e) {
                            throw new CviException(e.Message, e);
                        }
                    }                    
                    return _sharedCVIDir;
                }
            }

            public static string HighestVersionCVIAppDataDir
            {
                get
                {
                    if (_highestVersionCVIAppDataDir == null)
                    {
                        try {
                            // Get the public app data directory from the registry.
                            string niPubAppDir = RegistryUtil.GetStringValue(Registry.LocalMachine, NICommonInstallerKey, PubAppDataValueStr);
                            if (!Directory.Exists(niPubAppDir)) {
                                throw new CviException(Resources.NIPubAppDataDirNotFound);
                            }

                            // The folder name is CVI followed by the year string, or by the
                            // dotless version such as 90 when no year is stored, e.g.
                            // <NIPUBAPPDATADIR>\CVI90\.
                            string tempSharedCVIAppDataDir = StringUtil.EnsureTrailingBackslash(niPubAppDir) + CVIDirName 
                                + (HighestInstalledVersionYearStr.Equals(string.Empty) ? HighestInstalledVersionStr : HighestInstalledVersionYearStr);
                            _highestVersionCVIAppDataDir = StringUtil.EnsureTrailingBackslash(tempSharedCVIAppDataDir);
                        } catch (Exception e) {
                            throw new CviException(e.Message, e);
                        }
                    }                    
                    return _highestVersionCVIAppDataDir;
                }
            }

            public static string SharedCVIAppDataDir
            {
                get
                {
                    if (_sharedCVIAppDataDir == null)
                    {
                        try {
                            // Get the public app data directory from the registry.
                            string niPubAppDir = RegistryUtil.GetStringValue(Registry.LocalMachine, NICommonInstallerKey, PubAppDataValueStr);
                            if (!Directory.Exists(niPubAppDir)) {
                                throw new CviException(Resources.NIPubAppDataDirNotFound);
                            }

                            // Same registry value as the versioned folder but without a version
                            // suffix: <NIPUBAPPDATADIR>\CVI\.
                            string tempSharedCVIAppDataDir = StringUtil.EnsureTrailingBackslash(niPubAppDir) + CVIDirName;
                            _sharedCVIAppDataDir = StringUtil.EnsureTrailingBackslash(tempSharedCVIAppDataDir);
                        } catch (Exception e) {
                            throw new CviException(e.Message, e);
                        }
                    }
                    return _sharedCVIAppDataDir;
                }
            }

            /// <summary>
            /// This is the Visual Studio 2008 Wizards directory.
            /// </summary>
            public static string WizardDirectory
            {
                get
                {
                    // The try wraps both the lookup and the return, turning any failure, including
                    // the CviExceptions below, into a CviException that keeps the original as its
                    // inner exception.
                    try
                    {
                        if (_wizardDir == null)
                        {
                            // The ProductDir value is used as returned and VCWizards\ is appended
                            // directly, so the second check only passes when the value already
                            // ends in a backslash.
                            string tempWizardDir = RegistryUtil.GetStringValue(Registry.LocalMachine, VS2008VCKeyStr, VS2008VCValueStr);
                            if (!Directory.Exists(tempWizardDir))
                            {
                                throw new CviException(Resources.CviProjectWizards_DirectoryNotFound);
                            }
                            tempWizardDir += VS2008VCWizardsDir;
                            if (!Directory.Exists(tempWizardDir))
                            {
                                throw new CviException(Resources.CviProjectWizards_DirectoryNotFound);
                            }

                            _wizardDir = StringUtil.EnsureTrailingBackslash(tempWizardDir);
                        }
                        return _wizardDir;
                    }
                    catch (Exception e)
                    {
                        throw new CviException(e.Message, e);
                    }
                }
            }

            // Returns the directory extension for win32 or x64.
            public static string PlatformDirStr(VCPlatform platform)
            {
                // Names are compared case-sensitively; any platform other than Win32 or x64 gets
                // an empty fragment, so callers fall back to the folder the fragment would be
                // appended to.
                if (platform.Name == "Win32")
                {
                    return MsvcDirStr;
                }
                else if (platform.Name == "x64")
                {
                    return Msvc64DirStr;
                }
                return "";
            }

            /// <summary>
            /// Returns the additional libs that the linker uses.
            /// </summary>
            /// <param name="version">The CVI version.</param>
            /// <param name="target">The target build type.</param>
            /// <returns>A string of additional libs for use by the VS linker.</returns>
            public static string GetAdditionalLibs(int version, CviProject.RuntimeSupport runtime, CviProject.TargetType target, VCConfiguration config)
            {
                // The int form is in hundredths: 900 becomes 9.0 and 850 becomes 8.5.
                double dubVersion = version / 100.0;

                return GetAdditionalLibs(dubVersion, runtime, target, config);
            }

            public static string GetAdditionalLibs(double version, RtSupportOption runtimeOption, TargetOption targetOption, VCConfiguration config)
            {
                CviProject.RuntimeSupport runtime;
                // Options are mapped to the CviProject enums; an unknown option becomes -1, which
                // equals no member, so all three runtime libraries are removed later and, for an
                // unknown target, cviwmain.lib is kept.
                switch (runtimeOption)
                {
                    case RtSupportOption.Full:
                        runtime = CviProject.RuntimeSupport.Full;
                        break;
                    case RtSupportOption.LvRt:
                        runtime = CviProject.RuntimeSupport.LvRealTime;
                        break;
                    case RtSupportOption.InstrDriver:
                        runtime = CviProject.RuntimeSupport.InstrOnly;
                        break;
                    default:
                        runtime = (CviProject.RuntimeSupport) (-1);
                        break;
                }

                CviProject.TargetType target;
                switch (targetOption)
                {
                    case TargetOption.Dll:
                        target = CviProject.TargetType.Dll;
                        break;
                    case TargetOption.Exe:
                        target = CviProject.TargetType.Exe;
                        break;
                    case TargetOption.Lib:
                        target = CviProject.TargetType.Lib;
                        break;
                    default:
                        target = (CviProject.TargetType) (-1);
                        break;
                }
                return GetAdditionalLibs(version, runtime, target, config);
            }

            /// <summary>
            /// Returns the additional libs that the linker uses.
            /// </summary>
            /// <param name="version">The CVI version.</param>
            /// <param name="target">The target build type.</param>
            /// <returns>A string of additional libs for use by the VS linker.</returns>
            public static string GetAdditionalLibs(double version, CviProject.RuntimeSupport runtime, CviProject.TargetType target, VCConfiguration config)
            {
                // Additional lib dirs will always point to extlib\msvc in CVIDIR
                string[] libDirs = {HighestVersionCVIDir, SharedCVIDir, HighestVersionCVIAppDataDir, SharedCVIAppDataDir};
                // Names are collected from the directories in the order HighestVersionCVIDir,
                // SharedCVIDir, versioned app data, shared app data, and a name already present is
                // not added again. Only file names are stored, so this order only sets where a
                // name appears in the output.
                List<string> allLibs = new List<string>();
                // Only the x64 platform counts as 64-bit; it decides whether the bare extlib
                // folder is scanned below.
                bool is64Bit = ((VCPlatform) config.Platform).Name=="x64";

                foreach (string cviDir in libDirs)
                {
                    // E.g. <CVI dir>extlib\msvc\ for Win32 or extlib\msvc64\ for x64.
                    string libDir = cviDir + ExtLibDirStr + PlatformDirStr((VCPlatform) config.Platform);
                    if (Directory.Exists(libDir))
                    {
                        string[] libs = Directory.GetFiles(libDir, Wildcard + LibraryExt);
                        foreach (string libPath in libs)
                        {
                            string lib = Path.GetFileName(libPath);
                            // The list stores the name lowercased, and the duplicate check
                            // compares it so. fpcustom.lib is always left out.
                            if (!allLibs.Contains(lib.ToLower()) && !StringUtil.CompareNoCase(lib, FpCustomLib))
                            {
                                allLibs.Add(lib.ToLower());
                            }
                        }
                    }

                    // add non-machine type libs for builds that are not 64-bit
                    string dirString = cviDir + ExtLibDirStr;
                    // For 32-bit builds the extlib folder itself is also scanned, after the
                    // platform folder; x64 builds skip it.
                    if (Directory.Exists(dirString) && !is64Bit)
                    {    
                        string[] dirFiles = Directory.GetFiles(dirString, Wildcard + LibraryExt);
                        foreach (string filePath in dirFiles)
                        {
                            string fileString = Path.GetFileName(filePath);
                            if (!allLibs.Contains(fileString.ToLower()) && !StringUtil.CompareNoCase(fileString, FpCustomLib))
                            {
                                allLibs.Add(fileString.ToLower());
                            }
                        }
                    }
                }

                // Get the UserLibraries (user-entered paths).
                List<string> userLibs = GetExpandedUserLibraries(version, config);

                // User entries are added as quoted full paths and are not checked against each
                // other, so repeated registry entries produce repeated linker inputs.
                foreach(string userLib in userLibs)
                {
                    bool isDefaultLib = false;
                    // A user library is dropped as a default only when its file name was already
                    // collected from an extlib folder and its path starts with one of the
                    // configuration's default linker input paths; otherwise it is added even when
                    // the name matches.
                    if (allLibs.Contains(Path.GetFileName(userLib).ToLower()))
                    {
                        List<string> defaultInputs = CviProject.GetDefaultLinkerInputPaths(config);
                        foreach (string defaultInput in defaultInputs) {
                            // Prefix test: compares only the first defaultInput.Length characters,
                            // case-insensitively.
                            if (StringUtil.CompareNoCaseUpToN(userLib, defaultInput, defaultInput.Length)) {
                                isDefaultLib = true;
                                break;
                            }
                        }
                    }
                    // toolbox.obj and dataskt.lib from the user list are never added.
                    if (!isDefaultLib && !StringUtil.CompareNoCase(ToolBoxObj, Path.GetFileName(userLib)) && !StringUtil.CompareNoCase(DataSocketLib, Path.GetFileName(userLib))) {
                        // Quoted so a path containing spaces stays one item in the space-separated
                        // result.
                        allLibs.Add(string.Format("\"{0}\"", userLib));
                    }
                }

                // Remove the runtime libs that don't apply to the runtime support
                if (runtime != CviProject.RuntimeSupport.Full && allLibs.Contains(CviRtLib))
                {
                    // These removals only match the bare lowercase names from the extlib scan, not
                    // the quoted user paths. E.g. Full runtime keeps cvirt.lib and drops
                    // cvi_lvrt.lib and instrsup.lib; InstrOnly keeps only instrsup.lib of the
                    // three.
                    allLibs.Remove(CviRtLib);
                }
                if (runtime != CviProject.RuntimeSupport.LvRealTime && allLibs.Contains(CviLvRtLib))
                {
                    allLibs.Remove(CviLvRtLib);
                }
                if (runtime != CviProject.RuntimeSupport.InstrOnly && allLibs.Contains(InstrSupLib))
                {
                    allLibs.Remove(InstrSupLib);
                }

                // DLLs and static libraries drop cviwmain.lib; EXE builds keep it.
                if (target == CviProject.TargetType.Dll || target == CviProject.TargetType.Lib)
                {
                    if (allLibs.Contains(CviWMainLib))
                    {
                        allLibs.Remove(CviWMainLib);
                    }
                }

                System.Text.StringBuilder retStr = new System.Text.StringBuilder();
                foreach(string lib in allLibs)
                {
                    // Each item is followed by a space, so items cvirt.lib and analysis.lib give
                    // "cvirt.lib analysis.lib "; an empty list gives an empty string.
                    retStr.Append(string.Format("{0} ", lib));
                }

                return retStr.ToString();
            }

            /// <summary>
            /// Get the user-entered libraries expanded to full paths.
            /// </summary>
            /// <param name="version"></param>
            /// <param name="config"></param>
            /// <returns></returns>
            public static List<string> GetExpandedUserLibraries(int version, VCConfiguration config)
            {
                // Same hundredths convention as GetAdditionalLibs: 900 becomes 9.0.
                double dubVersion = version / 100.0;

                return GetExpandedUserLibraries(dubVersion, config);
            }

            public static List<string> GetExpandedUserLibraries(double version, VCConfiguration config)
            {
                // Each registry entry yields at most one path, the first existing candidate in
                // this order: platform folder .lib, platform folder .obj, then for non-x64 builds
                // the entry's own folder .lib and .obj. Entries with no existing candidate are
                // dropped.
                List<string> retVal = new List<string>();
                bool is64Bit = ((VCPlatform) config.Platform).Name=="x64";
  
                List<string> strPaths = GetUserLibraries(version);
                foreach (string strPath in strPaths)
                {
                    // Entries without a backslash are skipped entirely.
                    int fileTrim = strPath.LastIndexOf(@"\");
                    if (fileTrim!=-1)
                    {
                        // Inserts the platform fragment before the file name: C:\libs\foo.fp
                        // becomes C:\libs\msvc\foo.fp for Win32.
                        string pathStr = strPath.Insert(fileTrim+1, CVI.PlatformDirStr((VCPlatform) config.Platform));
                        string libPath = pathStr;
                        
                        // Check for explicit library
                        if (!StringUtil.CompareNoCase(Path.GetExtension(libPath), LibraryExt))
                        {
                            // ChangeExtension replaces the last extension, so foo.fp becomes
                            // foo.lib; a name without an extension gets .lib added.
                            libPath = Path.ChangeExtension(libPath, LibraryExt);
                        }
                        
                        if (File.Exists(libPath))
                        {
                            retVal.Add(libPath);
                            continue;
                        }
                        
                        // Check for implicit library
                        libPath = pathStr;
                        // Restarts from the platform path so the .obj candidate is built from the
                        // entry's name, not from the .lib attempt.
                        if (!StringUtil.CompareNoCase(Path.GetExtension(libPath), ObjectExt))
                        {
                            libPath = Path.ChangeExtension(libPath, ObjectExt);
                        }
                        if (File.Exists(libPath))
                        {
                            retVal.Add(libPath);
                            continue;
                        }

                        // if not a 64-bit build, checks the original directory
                        if (!is64Bit)
                        {
                            // Fallback for 32-bit builds: the registry path as entered, without
                            // the platform folder.
                            libPath = strPath;
                            if (!StringUtil.CompareNoCase(Path.GetExtension(libPath), LibraryExt))
                            {
                                libPath = Path.ChangeExtension(libPath, LibraryExt);
                            }
                            if (File.Exists(libPath))
                            {
                                retVal.Add(libPath);
                                continue;
                            }

                            libPath = strPath;
                            if (!StringUtil.CompareNoCase(Path.GetExtension(libPath), ObjectExt))
                            {
                                libPath = Path.ChangeExtension(libPath, ObjectExt);
                            }
                            if (File.Exists(libPath))
                            {
                                retVal.Add(libPath);
                                continue;
                            }
                        }
                    }
                }

                return retVal;
            }

            /// <summary>
            /// Get the user-entered libraries.
            /// </summary>
            /// <param name="version"></param>
            /// <returns></returns>
            private static List<string> GetUserLibraries(double version)
            {
                // Formats the version the same way the registry key names are written, in any
                // locale: 9.0 becomes "9.0", not "9" or "9,0".
                string tempStrVer = version.ToString ("0.0##############", CultureInfo.InvariantCulture);
                // E.g. the CVI key + "9.0" + \Libraries\ under HKCU.
                string actualRegKeyStr = String.Format("{0}{1}{2}", CviKey, tempStrVer, LibrariesKey);
                // When the requested version has no Libraries key, the highest installed version's
                // key is used instead, which may run the version scan.
                if (!RegistryUtil.KeyExists(Registry.CurrentUser, actualRegKeyStr))
                {
                    tempStrVer = HighestInstalledVersion.ToString ("0.0##############", CultureInfo.InvariantCulture);
                    actualRegKeyStr = String.Format("{0}{1}{2}", CviKey, tempStrVer, LibrariesKey);
                }
                

                // Read from HKCU, so the list is per user.
                string[] userLibraries = RegistryUtil.GetStringValues(Registry.CurrentUser, actualRegKeyStr);

                // For some reason, VS prepends "True" and/or "False" strings to our list.  Get rid of those.
                List<string> libList = new List<string>();
                foreach (string userLibrary in userLibraries)
                {
                    // Exact, case-sensitive comparison; all other strings are kept in the order
                    // returned.
                    if (userLibrary != "True" && userLibrary != "False")
                    {
                        libList.Add(userLibrary);
                    }
                }

                return libList;
            }

            /// <summary>
            /// Returns whether the file is already provided outside of the UserLibraries.
            /// 
            /// Param: (string name) - can be either a full path or just the file name.
            /// </summary>
            /// <param name="name">A name to check whether it's in the list of user libraries</param>
            /// <returns>True if the name is in the list, false if not.</returns>
            public static bool IsUserLibrary(string name, int version)
            {
                // The int version is in hundredths, as in the int overloads above: 900 looks up "9.0".
                List<string> libraries = GetUserLibraries(version / 100.0);

                // Compares file names with their extensions removed, case-insensitively: name
                // "foo.lib" matches an entry C:\libs\foo.fp because both reduce to foo.
                foreach (string libPath in libraries) {
                    if (StringUtil.CompareNoCase(Path.ChangeExtension(Path.GetFileName(libPath), null), Path.ChangeExtension(name, null)))
                        return true;
                }
                return false;
            }

            // This is the path that we point to for the toolboxes during the conversion process.
            public static string ToolboxPath
            {
                get
                {
                    // Not cached: built from HighestVersionCVIDir and checked on every access,
                    // e.g. <CVI dir>toolslib\toolbox\.
                    string toolboxPath = HighestVersionCVIDir + ToolslibDirStr + ToolboxDirStr;
                    if (!Directory.Exists(toolboxPath))
                    {
                        throw new CviException(Resources.CviToolboxDirNotFound);
                    }
                    return toolboxPath;
                }
            }

            public static bool IsInstalled
            {
                get
                {
                    try
                    {
                        // HighestVersionCVIDir wraps every lookup failure in CviException, so an
                        // absent key or folder gives false rather than throwing.
                        return Directory.Exists(HighestVersionCVIDir);
                    }
                    catch (CviException)
                    {
                        return false;
                    }
                }
            }

            /// <summary>
            /// Check if filepath is in a valid location (in the shared dir or CVI dir).  If it is, return the actual filepath.  
            /// If not, return null.
            /// </summary>
            public static string FindMissingFile(string filepath)
            {
                // Built before the file check, so these three properties are resolved, and may
                // throw, even when filepath already exists.
                string[] dirs = {SharedCVIDir, HighestVersionCVIAppDataDir, SharedCVIAppDataDir};

                if (File.Exists(filepath))
                {
                    return filepath;
                }
                else if (StringUtil.CompareNoCaseUpToN(filepath, HighestVersionCVIDir, HighestVersionCVIDir.Length))
                {
                    // HighestVersionCVIDir ends in a backslash, so the relative part has none at
                    // its start and joins directly onto the other backslash-terminated dirs:
                    // C:\CVI\extlib\a.lib gives extlib\a.lib, tried under the shared, versioned
                    // app-data and shared app-data dirs in that order.
                    string relativePath = filepath.Substring(HighestVersionCVIDir.Length);
                    foreach(string dir in dirs)
                    {
                        if(File.Exists(dir + relativePath)) {
                            return dir + relativePath;
                        }
                    }
                }
                // Null both when the path lies outside the install dir and when no candidate
                // exists.
                return null;
            }
        }
        #endregion CVI Details
    }
}
