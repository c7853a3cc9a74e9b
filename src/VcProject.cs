using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.VisualStudio.VCProjectEngine;

namespace NationalInstruments.Cvi.VS2008
{
	/// <summary> Represents a Visual C++ project. </summary>
	internal class VcProject
	{
		/// <summary> Constructs the project from a VSProject reference. </summary>
		public VcProject(Microsoft.VisualStudio.VCProjectEngine.VCProject project)
		{
			_vcProject = project;
		}

		/// <summary> Gets the path to the PCH file (note that this will only return a full path). </summary>
		public string PchPath
		{
			get
			{
				VcConfiguration config = GetConfiguration();
				// the project owns the file entry for its pch
				IVCCollection items = _vcProject.Items as IVCCollection;
				// Items is cast with "as", so a project that does not expose a collection fails
				// here with a CviException instead of a cast error.
				if (items == null)
					throw new CviException(Resources.ItemCollectionReferenceError);
				// The lookup uses the pch name from the first configuration only; when the project
				// has no such entry we fall back to stdafx.h beside the project.
				VCFile configPchFile = items.Item (config.PchFile) as VCFile;
				// if we got a file object, we can get the full path from it
				if (configPchFile != null)
					return configPchFile.FullPath;
				// otherwise we need to attempt to use the project directory and default pch
				string defaultPch = StringUtil.EnsureTrailingBackslash (_vcProject.ProjectDirectory) + DefaultPch;
				if (File.Exists (defaultPch))
					return defaultPch;
				// Callers must be ready for this: there is no null result, only a full path or an
				// exception.
				throw new CviException(Resources.UnableToDeterminePchFile);
			}
		}

		/// <summary> Get whether we output an executable (use catch-all if invalid config or fails). </summary>
		public bool IsExe
		{
			get
			{
				try
				{
					VcConfiguration config = GetConfiguration();
					return config.IsExe;
				}
				catch (CviException)
				{
					// A missing project or configuration reads as "not this kind", so IsExe, IsDll
					// and IsStaticLibrary can all be false together.
					return false;
				}
			}
		}

		/// <summary> Get whether we output a dll (use catch-all if invalid config or fails). </summary>
		public bool IsDll
		{
			get
			{
				try
				{
					VcConfiguration config = GetConfiguration();
					return config.IsDll;
				}
				catch (CviException)
				{
					return false;
				}
			}
		}

		/// <summary> Get whether we output a static library (use catch-all if invalid config or fails). </summary>
		public bool IsStaticLibrary
		{
			get
			{
				try
				{
					VcConfiguration config = GetConfiguration();
					return config.IsStaticLibrary;
				}
				catch (CviException)
				{
					return false;
				}
			}
		}

		/// <summary> Gets the projects directory (as a full path). </summary>
		public string Directory
		{
			get
			{
				return StringUtil.EnsureTrailingBackslash (_vcProject.ProjectDirectory);
			}
		}

		/// <summary> Gets the underlying DTE project. </summary>
		public Microsoft.VisualStudio.VCProjectEngine.VCProject Project
		{
			get
			{
				return _vcProject;
			}
		}

		/// <summary> Gets whether this is a CVI targeted project (so has a right library). </summary>
		public bool IsCvi
		{
			get
			{
				if (_vcProject == null)
					return false;
				bool isCvi = false;
				// examine any configuration (it seems that this is always the case)
				IVCCollection configurations = (IVCCollection) _vcProject.Configurations;
				// Any configuration that links a runtime library marks the whole project, and the
				// scan stops at the first match.
				foreach (VCConfiguration config in configurations)
				{
					// get tool info
					VcConfiguration vcConfig;
					try
					{
						vcConfig = new VcConfiguration (config);
						if (vcConfig.LinkerTool == null)
							continue;
					}
					catch (CviException)
					{
						// A configuration that fails to wrap is skipped rather than failing the
						// whole check.
						continue;
					}

					// see if we find a cvi library in the libs
					if (vcConfig.LinkerTool.AdditionalDependencies != null)
					{
						// Dependencies may be split by commas, semicolons or spaces; a quoted path
						// that contains spaces would split into pieces and fail to match.
						string [] libs = vcConfig.LinkerTool.AdditionalDependencies.Split (',', ';', ' ');
						foreach (string lib in libs)
						{
							string testLib = lib.Trim ();
							if (testLib == string.Empty) continue;
							// compare against cvi libs
							foreach (string cviLib in cviLibs)
							{
								// A match must be a whole bare library name; "lib\cvirt.lib" with
								// a folder prefix does not count.
								if (StringUtil.CompareNoCase (testLib, cviLib))
								{
									isCvi = true;
									break;
								}
							}
							if (isCvi) break;
						}
						if (isCvi) break;
					}
				}
				return isCvi;
			}
		}

		private const string DefaultPch = "stdafx.h";

		/// <summary>	"ProjectName" string key. </summary>
		private const string DspProjectName = "ProjectName";
		/// <summary>	"ProjectPath" string key. </summary>
		private const string DspProjectPath = "ProjectPath";
		private const string ProjectNullError = "VCProject instance is null.";
		/// <summary>	Regular expression for parsing project line in workspace file. </summary>
		private static readonly Regex DspProjectMatcher = new Regex ("^" +
			"Project:" +								// "Project:"
			"\\s+" +									// whitespace
			"\"(?<" + DspProjectName + ">[^\"]+)\"" +	// any character other than double-quote
			"=" +										// "="
			"\"?" +										// optional double-quote
			"(?<" + DspProjectPath + ">.+?)" +			// minimal any character
			"\"?" + 									// optional double-quote
			" - Package Owner");						// " - Package Owner"

		/// <summary> List of CVI libarary names. </summary>
		private static readonly string[] cviLibs = new string[]
			{
				"cvirt.lib", "instrsup.lib", "cvi_lvrt.lib", "cvisupp.lib"
			};

		protected Microsoft.VisualStudio.VCProjectEngine.VCProject _vcProject;

		/// <summary>
		/// Returns a name-to-full-path map sorted by name; a null, empty or missing workspace gives
		/// an empty map rather than an error.
		/// </summary>
		public static SortedList GetProjectMapFromWorkspace (string workspaceFile)
		{
			SortedList projects = new SortedList();

			if (workspaceFile == null || workspaceFile == string.Empty || !File.Exists(workspaceFile))
				return projects;

			string directory = StringUtil.EnsureTrailingBackslash (Path.GetDirectoryName(workspaceFile));
			using(StreamReader reader = new StreamReader (workspaceFile))
			{
				while (true)
				{
					string line = reader.ReadLine();
					if (line == null)
						break;
					Match projectLine = DspProjectMatcher.Match (line);
					if (projectLine.Success)
					{
						string projectName = projectLine.Groups[DspProjectName].Value;
						string relPath     = projectLine.Groups[DspProjectPath].Value;
						// make path a clean path (path is potentially dirty: C:\a\b\c\..\test\..\d\e.dsp)
						string fullPath    = Path.GetFullPath (directory + relPath);
						// project not already in list
						if (!projects.ContainsKey (projectName))
							projects.Add (projectName, fullPath);
					}
				}
				reader.Close();
			}

			return projects;
		}

		#region method GetConfiguration

		/// <summary> Gets the first build configuration. </summary>
		private VcConfiguration GetConfiguration ()
		{
			if (_vcProject == null)
				throw new CviException(Resources.ProjectReferenceError);

			// just grab the first configuration since we can't determine the active one
			IVCCollection configCol = _vcProject.Configurations as IVCCollection;
			if (configCol == null || configCol.Count == 0)
				throw new CviException(Resources.ConfigurationReferenceError);
			// The collection is 1-based, so Item(1) is the first configuration.
			return new VcConfiguration ((VCConfiguration) configCol.Item (1));
		}

		#endregion

		#region method GetCppItemFullPath

		/// <summary> Returns the full path of the project file with the given item name. </summary>
		public string GetCppItemFullPath (string name)
		{
			// ensure item is already in project
			IVCCollection files = _vcProject.Files as IVCCollection;
			// Indexes run from 1 to Count because VC collections are 1-based. Matching is exact
			// and case-sensitive; null is returned when nothing matches.
			for (int i=1; i<=files.Count; i++)
			{
				VCFile file = files.Item(i) as VCFile;
				if (file.ItemName == name)
					return file.FullPath;
			}
			return null;
		}

		/// <summary>
		/// Matches on the full path with an exact, case-sensitive compare, so the same file written
		/// in different case is not found.
		/// </summary>
		public VCFile GetCppItem (string path)
		{
			IVCCollection files = _vcProject.Files as IVCCollection;
			for (int i=1; i<=files.Count; i++)
			{
				VCFile file = files.Item(i) as VCFile;
				if (file.FullPath == path)
					return file;
			}
			return null;
		}

		#endregion

		#region method AddToProject
		/// <summary> Adds a specified file to the project. </summary>
		public void AddToProject (string path)
		{
			// Checking first keeps the same path from being added twice.
			if (GetCppItem (path) == null)
			{
				_vcProject.AddFile (path);
			}
		}
		#endregion

	}
}
