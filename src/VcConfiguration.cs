/*
 * Wraps a Visual C++ build configuration and caches its compiler and linker tools, which are
 * looked up once by name in the constructor. The properties then answer questions about the
 * configuration: whether _DEBUG is defined, whether the output is an application, DLL or static
 * library, whether MFC is used, and which precompiled-header file applies.
 * AllConfigurationsSupportMfc builds one wrapper per configuration in a collection and reports
 * whether every one of them uses MFC.
 */
using System;
using System.Diagnostics;

using Microsoft.VisualStudio.VCProjectEngine;

namespace NationalInstruments.Cvi.VS2008
{
  /*
   *      VcConfiguration.cs contains the .NET wrappers for the various
   *      interfaces used to manipulate the compiler switches, linker switches,
   *      and the build configuration.
   */
  // Because several other programs use VcConfiguration, its accessibility is set to
  // internal for the sake of easy code sharing.
  internal class VcConfiguration
  {
    // No need to retrieve Compiler or Linker tools repeatedly.
    private const string CompilerToolName = "VCCLCompilerTool";
    private const string LinkerToolName = "VCLinkerTool";

    private const string DebugSymbol = "_DEBUG";
    private const char SeparatorChar = ';';

    private const string DebugCondition = "DEBUG";
    private const string UnknownSettingFormat = "VcConfiguration unrecognized {0} setting: {1}";
    private const string UnknownCompilerSetting = "compiler";
    private const string UnknownLinkerSetting = "linker";
    private const string ConfigCollectionNullError = "Configuration collection is null.";
    private const string CompilerSettingNullError = "Compiler setting is null.";
    private const string CompilerSettingEmptyError = "Compiler setting is empty.";
    private const string CompilerSettingsCollectionNullError = "Compiler settings collection is null.";
    private const string LinkerSettingNullError = "Linker setting is null.";
    private const string LinkerSettingEmptyError = "Linker setting is empty.";
    private const string LinkerSettingsCollectionNullError = "Linker settings collection is null.";
    private const string LinkerDependencyNullError = "Linker dependency is null.";
    private const string LinkerDependencyEmptyError = "Linker dependency is empty.";
    private const string LibCollectionNullError = "Libs collection is null.";
    private const string LibDependencyNullError = "Lib dependency is null.";
    private const string LibDependencyEmptyError = "Lib dependency is empty.";

    private VCConfiguration _vcConfig;
    private VCCLCompilerTool _vcCompiler;
    private VCLinkerTool _vcLinker;

    public VcConfiguration(VCConfiguration configuration)
    {
      if (configuration == null) {
        throw new CviException(Resources.ConfigurationReferenceError);
      }

      _vcConfig = configuration;

      // A configuration without a tools collection, or without a compiler tool, is rejected here.
      // The linker tool is not checked, so LinkerTool can be null.
      IVCCollection tools = _vcConfig.Tools as IVCCollection;
      if (tools == null) {
        throw new CviException(Resources.ConfigurationToolsReferenceError);
      }

      _vcCompiler = tools.Item(CompilerToolName) as VCCLCompilerTool;
      if (_vcCompiler == null) {
        throw new CviException(Resources.CompilerConfigurationReferenceError);
      }

      _vcLinker = tools.Item(LinkerToolName) as VCLinkerTool;
    }

    #region Accessors
    public VCCLCompilerTool CompilerTool
    {
      get { return _vcCompiler; }
    }

    public VCLinkerTool LinkerTool
    {
      get { return _vcLinker; }
    }

    public bool IsDebug
    {
      get
      {
        bool isDebug = false;
        // The match is exact and case-sensitive on each ';'-separated entry. "WIN32;_DEBUG;X"
        // counts as debug, while " _DEBUG" with a leading space or "_debug" does not.
        string[] preprocessorDefinitions = _vcCompiler.PreprocessorDefinitions.Split(SeparatorChar);
        foreach (string definition in preprocessorDefinitions) {
          if (definition == DebugSymbol) {
            isDebug = true;
            break;
          }
        }
        return isDebug;
      }
    }

    public bool IsRelease
    {
      // Release is defined only as "not debug", so any configuration lacking an exact _DEBUG entry
      // counts as release.
      get { return !this.IsDebug; }
    }

    public bool IsExe
    {
      get { return _vcConfig.ConfigurationType == ConfigurationTypes.typeApplication; }
    }

    public bool IsDll
    {
      get { return _vcConfig.ConfigurationType == ConfigurationTypes.typeDynamicLibrary; }
    }

    public bool IsStaticLibrary
    {
      get { return _vcConfig.ConfigurationType == ConfigurationTypes.typeStaticLibrary; }
    }

    public bool IsMfcConfiguration
    {
      get
      {
        // Both dynamic and static MFC linkage count as using MFC.
        return (_vcConfig.useOfMfc == useOfMfc.useMfcDynamic || _vcConfig.useOfMfc == useOfMfc.useMfcStatic);
      }
    }

    public string PchFile
    {
      get
      {
        return _vcCompiler.PrecompiledHeaderThrough;
      }
    }

    #endregion

    /// <summary>
    /// A null collection gives false, while an empty collection gives true because the loop never
    /// runs. Items are fetched by 1-based index. The loop stops at the first configuration without
    /// MFC. Building each wrapper throws if a configuration lacks its tools or compiler.
    /// </summary>
    public static bool AllConfigurationsSupportMfc(IVCCollection configs)
    {
      if (configs == null)
        return false;

      bool allConfigurationsSupportMfc = true;
      for (int currentConfigIndex = 1; currentConfigIndex <= configs.Count; ++currentConfigIndex) {
        VCConfiguration config = configs.Item(currentConfigIndex) as VCConfiguration;

        if (config == null)
          throw new CviException(Resources.ConfigurationReferenceError);

        VcConfiguration vcConfig = new VcConfiguration(config);

        if (!vcConfig.IsMfcConfiguration) {
          allConfigurationsSupportMfc = false;
          break;
        }
      }

      return allConfigurationsSupportMfc;
    }

    /// <summary>
    /// Calls to this method are compiled only when the DEBUG symbol is defined. When it is called,
    /// it always throws, naming the setting and whether it belongs to the compiler or the linker.
    /// </summary>
    [Conditional("DEBUG")]
    private static void ShowUnknownSetting(string setting, bool isCompiler)
    {
      throw new CviException(string.Format(UnknownSettingFormat,
          isCompiler ? UnknownCompilerSetting : UnknownLinkerSetting, setting));
    }
  }
}
