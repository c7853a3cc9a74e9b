// FunctionPanel.cs
//
// Defines global constants and utility methods to manipulate function
// panels
//

using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace NationalInstruments.Cvi.VS2008
{
	// Class to encapsulate function panel utilities
	internal class FunctionPanel
	{
		// The first 4 bytes of a function panel identify the file.
		// In int form this value is 1946026426
		private const int FpMagicNumber = 1946026426;
		private const int FpMagicNumberOffset = 0;

		// the 4 bytes at this offset specify the version of the function panel
		private const int FpMajorVersionOffset = 4;

		// this offset specifies the offset of the list of panels that the current
		// panel autoloads
		private const int FpAutoLoadListOffset = 36;

		// These extra offsets specify the location of the description text.
		// Version 4 panels use the first offset, versions 5 and 9 the second.
		private const int Fp4DescriptionOffset = 84;
		private const int Fp5DescriptionOffset = 104;

		// bytes / int
		private const int IntByteSize = 4;

		// filename prefix of VXI-PnP drivers.
		// Both 'C:' & 'c:' should be OK
		private const String VxiPnpDirPrefix = @"C:\VXIPNP";
		private const String ImplIncExtension = ".h";
		private const String ImplCExtension = ".c";
		private const String ImplLibExtension = ".lib";
		private const String ImplObjExtension = ".obj";
		private const String BackslashSeparator = @"\";

		// error messages
		private const String NullPanelError = "The specified function panel file name is null.";
		private const String EmptyPanelError = "The specified function panel file name is empty.";
		private const String NullCollectionError = "The List<string> to collect the panel list is null.";
		private const String NullListError = "The CVI project file list is null.";
		private const String NullFileError = "Specified file name is null.";
		private const String EmptyFileError = "Specified file name is empty.";
		private const String NullParentError = "The parent function panel name is null.";
		private const String EmptyParentError = "The parent function panel name is empty.";
		private const String NullPanelNameError = "The function panel name is null.";
		private const String EmptyPanelNameError = "The function panel name is empty.";
		private const String BufferSizeError = "Byte array must have 4 elements to convert to an integer.";

		// This private constructor helps ensure the class is static.
		// This constructor is never called.
		private FunctionPanel() {}

		// ----------------------------------------------------------
		// IsValid
		//
		// Reads the first 4 bytes in the binary .fp file and compares
		// it to FpMagicNumber to determine if the object is actually a
		// valid function panel binary file
		//
		//  If it is invalid, then the method returns false.
		// The method returns true if and only if it is valid.
		// ----------------------------------------------------------
		public static bool IsValid(String filename)
		{
			// validate filename
			if (filename == null ||
				filename == String.Empty ||
				!File.Exists(filename))
			{
				return false;
			}

			bool success = false;
			try
			{
				// open file with read permission
				using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					// read 4 bytes from the beginning of file
					byte[] buffer = new byte[IntByteSize];
					fs.Seek(FpMagicNumberOffset, SeekOrigin.Begin);
					// The byte count Read returns is not checked. A file shorter than 4 bytes
					// leaves zeros in the buffer, which cannot equal the magic number, so it is
					// reported as invalid.
					fs.Read(buffer, 0, IntByteSize);
					fs.Close();

					// convert the byte array to an int
					int fileId = BigToLittleInt32(buffer);

					// compare the retrieved value to the magic number.
					success = (fileId == FpMagicNumber);
				}
			}
			catch(Exception)
			{
				success = false;
			}

			return success;
		}

		// ----------------------------------------------------------
		// IsSupported
		//
		// Verifies that the function panel is valid and has a supported
		// file format version.
		// ----------------------------------------------------------
		public static bool IsSupported(String filename)
		{
			// validate filename
			if (filename == null ||
				filename == String.Empty ||
				!File.Exists(filename))
			{
				return false;
			}

			// check for fp validity
			if (!IsValid(filename))
			{
				return false;
			}

			// get file format version
			int version;
			if (!GetVersion(filename, out version))
			{
				return false;
			}

			return IsSupportedVersion(version);
		}

		// ----------------------------------------------------------
		// GetAutoLoadedPanels
		//
		// This function returns the list of auto loaded subpanels. A
		// subpanel (or a nested subpanel) is included in the specified
		// list if and only if it is found on disk.
		//
		// This function clears the output file list if the specified
		// function panel is invalid or an auto-loaded panel cannot
		// be found.
		//
		// The recurse parameter will recursively parse auto-loaded function
		// panels if it is true. This parameter defaults to true.
		// ----------------------------------------------------------
		public static bool GetAutoLoadedPanels(String filename, List<String> fps, bool recurse)
		{
			// validate args
			if (filename == null ||
				filename == String.Empty ||
				!File.Exists(filename) ||
				fps == null)
			{
				return false;
			}

			// IsSupported checks for validity and format
			if (!IsSupported(filename))
			{
				return false;
			}

			bool success = false;
			try
			{
				using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					// read the offset of the auto-load list
					byte[] autoLoadBuffer = new byte[IntByteSize];
					fs.Seek(FpAutoLoadListOffset, SeekOrigin.Begin);
					fs.Read(autoLoadBuffer, 0, IntByteSize);

					// convert the byte array to an int
					int autoLoadListOffset = BigToLittleInt32(autoLoadBuffer);

					// is there a autolist to process?
					if (autoLoadListOffset > 0)
					{
						// get the local panel count
						byte[] localPanelBuffer = new byte[IntByteSize];
						// The stored value is an absolute file position. Zero or a negative value
						// means there is no list, and nothing is read.
						fs.Seek(autoLoadListOffset, SeekOrigin.Begin);
						fs.Read(localPanelBuffer, 0, IntByteSize);
						int localPanelCount = BigToLittleInt32(localPanelBuffer);
						
						// parse the function panels
						for (int i = 0; i < localPanelCount; i++)
						{
							// read the function panel name size
							byte[] fpSizeBuffer = new byte[IntByteSize];
							fs.Read(fpSizeBuffer, 0, IntByteSize);
							int fpSize = BigToLittleInt32(fpSizeBuffer);

							// read the function panel name
							byte[] fpNameBuffer = new byte[fpSize];
							// The name is taken as ASCII with no terminator trimmed. A negative
							// size makes the array allocation throw, and a short read leaves
							// trailing zero bytes in the name. Both end in the catch below.
							fs.Read(fpNameBuffer, 0, fpSize);

							// convert the buffer into a string
							String fpName = (new ASCIIEncoding()).GetString(fpNameBuffer);

							// get the path of the panel and add it to the list if found
							String fpAutoLoadPath;
							if (GetFunctionPanelPath(filename, fpName, out fpAutoLoadPath))
							{
								// add this autoload panel
								bool listed = StringUtil.CollectionContainsNoCase(fps, fpAutoLoadPath);
								if (!listed)
								{
									fps.Add(fpAutoLoadPath);
								}

								// check if we need to recursively process; a panel already
								// listed has been processed, so cycles end here
								if (recurse && !listed)
								{
									// Recursion passes the same list, so panels from every level
									// collect in one list. A nested failure throws here, and the
									// catch below clears the whole list, not just this level's
									// entries.
									if (!GetAutoLoadedPanels(fpAutoLoadPath, fps, true))
									{
										// error parsing the panels so rollback
										throw new CviException(Resources.UnExpectedError);
									}
								}
							}
							else
							{
								// error finding the function panel
								throw new CviException(Resources.UnExpectedError);
							}
						} // end for each function panel
					} // end if autoloadpanellistfound
					fs.Close();
				}
				success = true;
			}
			catch(Exception)
			{
				// Any failure empties the caller's list, including entries that were in it before
				// the call.
				fps.Clear();
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Same as calling with recurse true.
		/// </summary>
		public static bool GetAutoLoadedPanels(String filename, List<String> fps)
		{
			return GetAutoLoadedPanels(filename, fps, true);
		}

		/// <summary>
		/// compiled is derived from type. Only .lib and .obj files get the compiled-output
		/// subdirectory added.
		/// </summary>
		struct FPImplementationType
		{
			public CviProjectFile.ProjectFileType type;
			public bool compiled;
			public String ext;
			public String vxiPnpSubdir;

			public FPImplementationType(CviProjectFile.ProjectFileType fileType, String extension, String subdir)
			{
				type = fileType;
				compiled = (type == CviProjectFile.ProjectFileType.Library) ||
					(type == CviProjectFile.ProjectFileType.Object);
				ext = extension;
				vxiPnpSubdir = subdir;
			}
		}

		// ----------------------------------------------------------
		// GetFunctionPanelFiles
		//
		// Retrieves the header and source (if it exists) of a Function
		// Panel. If the auto-generated header and source are found,
		// the paths are added to the specified list with excluded filesflag
		// set depending on the value of the "exclude" argument.
		//
		// headerFound is true if and only if fp's auto-generated header
		// is found.
		// implFound is true if and only if fp's auto-generated source
		// is found.
		// ----------------------------------------------------------
		public static bool GetFunctionPanelFiles(String filename, List<CviProjectFile> projectFiles, bool exclude, out bool headerFound, out bool implFound)
		{
			// default values
			headerFound = false;
			implFound = false;

			// validate filename
			if (filename == null ||
				filename == String.Empty ||
				projectFiles == null)
			{
				return false;
			}

			// The auto-generated header for my_panel.fp is my_panel.h.
			// The auto-generated implementation file for my_panel.fp
			// is my_panel.c, my_panel.lib or my_panel.obj.
			// If the auto-generated header is found, then it needs to be added
			// to the current project.

			// gets the path of the auto-generated panel header
			String fpHeader;
			if (GetHeader(filename, out fpHeader))
			{
				CviProjectFile file = new CviProjectFile();
				file.Exclude = exclude;
				file.FileType = CviProjectFile.ProjectFileType.Include;
				file.Path = fpHeader;
				projectFiles.Add(file);
				headerFound = true;
			}

			// ----- find the implementation possibilities, 64-bit then 32-bit

			String fpImpl;
			CviProjectFile.ProjectFileType fpImplType = CviProjectFile.ProjectFileType.Unknown;
			if (GetImplementation(filename, true, out fpImpl, out fpImplType))
			{
				CviProjectFile file = new CviProjectFile();
				file.Exclude = exclude;
				file.FileType = fpImplType;
				file.Path = fpImpl;
				projectFiles.Add(file);
				implFound = true;
			}

			// A C source found by the first lookup serves both bitnesses, so the 32-bit lookup is
			// skipped only in that case.
			if (fpImplType != CviProjectFile.ProjectFileType.CSource && GetImplementation(filename, false, out fpImpl, out fpImplType))
			{
				CviProjectFile file = new CviProjectFile();
				file.Exclude = exclude;
				file.FileType = fpImplType;
				file.Path = fpImpl;
				projectFiles.Add(file);
				implFound = true;
			}
			// True only when both the header and at least one implementation were found. Files
			// found before a miss stay in projectFiles.
			return (headerFound && implFound);
		}

		public static bool GetFunctionPanelFiles(String filename, List<CviProjectFile> projectFiles, out bool headerFound, out bool implFound)
		{
			return GetFunctionPanelFiles(filename, projectFiles, false, out headerFound, out implFound);
		}

		public static bool GetHeader(string filename, out string header)
		{
			header = string.Empty;
			if (filename == null ||
				filename == string.Empty ||
				!System.IO.File.Exists(filename))
			{
				return false;
			}

			String path = string.Empty;
			// A panel under the VXI-PnP prefix gets its header from the configured VXI-PnP include
			// path, not from the panel's own directory.
			if (IsInVxiPnpDir(filename))
			{
				path = Config.VxiPnp.VxiPnpIncludePath;
			}
			else
			{
				path = StringUtil.EnsureTrailingBackslash(Path.GetDirectoryName(filename));
			}

			// generate the path of the auto-generated header file
			String fpName = Path.GetFileNameWithoutExtension(filename);
			String headerPath = path + fpName + ImplIncExtension;

			// the auto-generated header path for my_panel.fp is my_panel.h
			if (File.Exists(headerPath))
			{
				header = Path.GetFullPath(headerPath);
				return true;
			}

			return false;
		}

		public static bool GetImplementation(string filename, bool for64Bit, out string impl, out CviProjectFile.ProjectFileType implType)
		{
			impl = string.Empty;
			implType = CviProjectFile.ProjectFileType.Unknown;
			if (filename == null ||
				filename == string.Empty ||
				!System.IO.File.Exists(filename))
			{
				return false;
			}

			String fpDir = StringUtil.EnsureTrailingBackslash(Path.GetDirectoryName(filename));
			String fpName = Path.GetFileNameWithoutExtension(filename);
			bool vxiPnp = IsInVxiPnpDir(filename);
			bool implFound = false;
			String implPath = String.Empty;
			CviProjectFile.ProjectFileType implProjectFileType = CviProjectFile.ProjectFileType.Unknown;

			// Lookup goes in array order and stops at the first match, so a .c beside the panel
			// wins over a .lib or .obj. For a VXI-PnP panel named my_panel on 64-bit, the paths
			// are VxiPnpPath + "my_panel\my_panel.c", then VxiPnpPath +
			// "lib_x64\Msc\my_panel.lib", then VxiPnpPath + "my_panel\Msc\my_panel.obj".
			FPImplementationType[] implementationTypes = {
				new FPImplementationType(CviProjectFile.ProjectFileType.CSource, ImplCExtension, fpName + BackslashSeparator),
				new FPImplementationType(CviProjectFile.ProjectFileType.Library, ImplLibExtension, for64Bit ? Config.VxiPnp.Lib64 : Config.VxiPnp.Lib),
				new FPImplementationType(CviProjectFile.ProjectFileType.Object, ImplObjExtension, fpName + BackslashSeparator)
			};

			// attempt to find the exact implementation
			foreach (FPImplementationType it in implementationTypes)
			{
				String dir = vxiPnp ? Config.VxiPnp.VxiPnpPath + it.vxiPnpSubdir : fpDir;
				if (it.compiled)
				{
					// VXI-PnP compiled files always sit under Msc whatever the bitness. Local
					// compiled files go under msvc64 or msvc.
					dir += vxiPnp ? Config.VxiPnp.Msc : for64Bit ? Config.CVI.Msvc64DirStr : Config.CVI.MsvcDirStr;
				}

				implPath = dir + fpName + it.ext;
				if (File.Exists(implPath))
				{
					implProjectFileType = it.type;
					implFound = true;
					break;
				}
			}

			// for the 32-bit target also look for compiled implementations
			// beside the panel
			if (!for64Bit && !implFound && !vxiPnp)
			{
				foreach (FPImplementationType it in implementationTypes)
				{
					if (it.compiled)
					{
						implPath = fpDir + fpName + it.ext;
						if (File.Exists(implPath))
						{
							implProjectFileType = it.type;
							implFound = true;
							break;
						}
					}
				}
			}

			if (implFound)
			{
				impl = Path.GetFullPath(implPath);
				implType = implProjectFileType;
			}

			return implFound;
		}

		// ----------------------------------------------------------
		// GetDescription
		//
		// Initializes the specified string with the 40 char description string
		// in a function panel if the function panel is valid.
		// Function panel files with versions 4, 5, and 9 have supported descriptions.
		//
		// Return true if the description is successfully retrieved.
		// ----------------------------------------------------------
		public static bool GetDescription(String filename, out String fpDescription)
		{
			// default value
			fpDescription = String.Empty;

			// validate filename
			if (filename == null ||
				filename == String.Empty ||
				!File.Exists(filename))
			{
				return false;
			}


			bool success = true;

			try
			{
				int version;
				bool versionRetrieved = GetVersion(filename, out version);
				if (versionRetrieved && IsSupportedVersion(version))
				{
					using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
					{
						// The description takes 41 bytes. Text after the first NUL is cut off, and
						// with no NUL all 41 bytes are kept.
						byte[] buffer = new byte[41];

						// seek the description based on the version
						int offset;
						switch(version)
						{
							case 4:
								offset = Fp4DescriptionOffset;
								break;
							case 5:
							case 9:
								offset = Fp5DescriptionOffset;
								break;
							default:
								// Never reached, because IsSupportedVersion already limits version
								// to 4, 5 or 9. It must be kept in step with that check.
								throw new CviException(Resources.CviProject_UnsupportedFpFileFormat, filename);
						}

						fs.Seek(offset, SeekOrigin.Begin);
						fs.Read(buffer, 0, 41);

						// convert the byte array to a string
						fpDescription = (new ASCIIEncoding()).GetString(buffer);

						int nullByteIndex = fpDescription.IndexOf('\0');
						if (nullByteIndex >= 0)
						{
							fpDescription = fpDescription.Substring(0, nullByteIndex);
						}

						fs.Close();
					}
				}
				else
				{
					fpDescription = String.Empty;
					success = false;
				}

			}
			catch(Exception)
			{
				fpDescription = String.Empty;
				success = false;
			}

			return success;
		}

		// ----------------------------------------------------------
		// GetVersion
		//
		// The first 8 bytes form a function panel file are the 4 byte
		// .fp file tag and an 4 byte file format version.
		//
		// This function opens the specified file and retrieves the
		// file format version.
		//
		// return false when the file cannot be read
		// ----------------------------------------------------------
		public static bool GetVersion(String filename, out int fpVersion)
		{
			// default value
			fpVersion = 0;

			// validate filename
			if (filename == null ||
				filename == String.Empty ||
				!File.Exists(filename))
			{
				return false;
			}

			bool success = true;
			try
			{
				// open file with read permission
				using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					// read the 4 version bytes
					fs.Seek(FpMajorVersionOffset, SeekOrigin.Begin);
					byte[] buffer = new byte[IntByteSize];
					fs.Read(buffer, 0, IntByteSize);

					// convert the byte array to an int
					fpVersion = BigToLittleInt32(buffer);
					fs.Close();
				}
			}
			catch(Exception)
			{
				fpVersion = 0;
				success = false;
			}

			return success;
		}

		private static bool IsInVxiPnpDir(String filename)
		{
			if (filename == null || filename == String.Empty)
			{
				return false;
			}

			// filename must be longer than the prefix
			if (filename.Length < VxiPnpDirPrefix.Length)
			{
				return false;
			}

			// Only the start of the string is compared, without regard to case, so
			// "c:\vxipnp\x.fp" matches. It also matches any other path that starts with those
			// characters, such as "C:\VXIPNPother\x.fp".
			String prefix = filename.Substring(0, VxiPnpDirPrefix.Length);

			return StringUtil.CompareNoCase(prefix, VxiPnpDirPrefix);
		}

		// ----------------------------------------------------------
		// GetFunctionPanelPath
		//
		// The specified function panel name is searched for in the same
		// directory as the parent. If the panel is not found there, the
		// highest version CVI directory and then the VXI-PnP directory
		// are searched. The first matching panel's path is returned.
		//
		// This function returns false if the panel cannot be found or
		// if a null or empty argument is passed into the funcion.
		// ----------------------------------------------------------
		private static bool GetFunctionPanelPath(string parentFp, String fpName, out string fpPath)
		{
			// default value
			fpPath = String.Empty;

			// validate args
			if (parentFp == null ||
				parentFp == String.Empty ||
				fpName == null ||
				fpName == String.Empty)
			{
				return false;
			}

			bool success = true;

			String fpDir = StringUtil.EnsureTrailingBackslash(Path.GetDirectoryName(parentFp));
			fpPath = fpDir + fpName;

			// Does panel exist in the same dir as parent?
			if (!File.Exists(fpPath) &&

				// Does panel exist in the highest version CVI dir?
				!IoUtil.FindFileInPath(Config.CVI.HighestVersionCVIDir, fpName, out fpPath) &&
	
				// Does panel exist in the VXI-PnP dir?
				!IoUtil.FindFileInPath(Config.VxiPnp.VxiPnpPath, fpName, out fpPath))
			{
				fpPath = String.Empty;
				success = false;
			}

			return success;
		}

		// ----------------------------------------------------------
		// IsSupportedVersion
		//
		// This function is used internally to determine whether a
		// specified function panel version implies a file format that
		// is supported
		//
		// return false if the specified function panel version does
		// not correspond to a supported function panel
		// ----------------------------------------------------------
		private static bool IsSupportedVersion(int version)
		{
			return (version == 4 || version == 5 || version == 9);
		}

		// Convert a buffer of Big Endian bytes to an Int
		// Used when legacy .fp, UIR, PRJ formats don't conform
		// to host byteorder.
		private static int BigToLittleInt32(byte[] buffer)
		{
			// Bytes are read most significant first, so { 0x00, 0x00, 0x00, 0x05 } yields 5.
			// Each byte is promoted to int, so the shifts stay in 32 bits; a first byte of 0x80 or
			// above gives a negative result. Fewer than 4 elements throws
			// IndexOutOfRangeException.
			return (buffer[0] << 24) + (buffer[1] << 16) + (buffer[2] << 8) + buffer[3];
		}
	}
}
