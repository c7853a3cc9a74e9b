using System;
using System.Text;
using System.IO;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// A file of a CVI project. Detects whether the file
    /// is a 32-bit or 64-bit binary (.OBJ or .LIB)
    /// </summary>
    class CviProjectFile
    {
        #region Internal Types

        /// <summary>
        /// Determines the type of the file
        /// </summary>
        internal enum ProjectFileType
        {
            CSource = 0,
            Include,
            Library,
            Uir,
            Fp,
            Object,
            Unknown,
        }

        #endregion

        #region Private Members

        private string _path;
        private ProjectFileType _fileType;
        /// <summary>
        /// The file is not opened until a bitness property is read, and after that the result is
        /// cached.
        /// </summary>
        private bool _exclude;

        // Cached information about bitness - clear this whenever updating the filename
        private bool _binaryBitnessCached;
        private bool _is32BitBinary;
        private bool _is64BitBinary;

        #endregion

        #region Constructors

        public CviProjectFile()
        {
            _path = String.Empty;
            _fileType = ProjectFileType.Unknown;
            _exclude = false;
            _binaryBitnessCached = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get/Set the Path. Updates bitness cache.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set 
            { 
                _path = value;
                // Changing the path clears the cache, so the next bitness read opens the new file.
                // Changing FileType does not clear it, so the type must be set before the first
                // read.
                _binaryBitnessCached = false;
            }

        }

        /// <summary>
        /// Get/Set the FileType.
        /// </summary>
        public ProjectFileType FileType
        {
            get { return _fileType; }
            set { _fileType = value; }
        }

        /// <summary>
        /// Get/Set the Exclude
        /// </summary>
        public bool Exclude
        {
            get { return _exclude; }
            set { _exclude = value; }
        }

        /// <summary>
        /// Returns whether this is .lib or .obj.
        /// </summary>
        public bool IsBinary
        {
            get { return (_fileType == ProjectFileType.Object) || (_fileType == ProjectFileType.Library); }
        }

        /// <summary>
        /// Returns whether this is .lib or .obj for a 32-bit platform.
        /// </summary>
        public bool Is32BitBinary
        {
            get 
            {
                // The first read opens the file. An I/O failure leaves both flags false, and that
                // result is cached just like a valid one.
                if (!_binaryBitnessCached)
                {
                    CacheBinaryBitness();
                }
                return _is32BitBinary; 
            }
        }

        /// <summary>
        /// Returns whether this is .lib or .obj for a 64-bit platform.
        /// </summary>
        public bool Is64BitBinary
        {
            get 
            {
                if (!_binaryBitnessCached)
                {
                    CacheBinaryBitness();
                }
                return _is64BitBinary; 
            }
        }

        /// <summary>
        /// Opens the binary and determines the format and whether it is 32-bit or 64-bit.
        /// </summary>
        private void CacheBinaryBitness()
        {
            // First check if it is 64-bit.  If not, the default is 32-bit.
            _is64BitBinary = (Is64BitLibrary() || Is64BitObj());
            // A binary whose machine type is unreadable or unknown counts as 32-bit. A non-binary
            // file is neither, so both flags are false.
            _is32BitBinary = (!_is64BitBinary && IsBinary);

            // Don't check again later
            _binaryBitnessCached = true;
        }

        /// <summary>
        /// Opens the lib and determines whether it is 32-bit or 64-bit.
        /// </summary>
        private bool Is64BitLibrary()
        {
           
            // These are the definitions for a 64-bit machine.

            // Defines the signature of the library file
            const string archSignature = "!<arch>\n";

            // Defines the size of the .library block header
            const int headerSize = 60;

            // The expected Machine Name for a 64-bit architecture
            const ushort machineType64 = 0x8664;

            // if not an lib, return false
            if (_fileType != ProjectFileType.Library)
            {
                return false;
            }

            FileStream fs = null;
            try
            {
                int     count;
                int     headerFileSizeInBytes;
                ushort  opMagicNumber;
                byte[]  headerBuffer = new byte[100];
                
                // Open a binary reader on the current lib file
                fs = new FileStream(Path, FileMode.Open, FileAccess.Read);

                // If it does not have the proper signature, then it is not a valid .lib file
                count = fs.Read(headerBuffer, 0, archSignature.Length);

                // An archive starts with the 8-byte text "!<arch>\n", and each member header is 60
                // bytes ending in a backquote and a newline.
                if ((count != archSignature.Length) || 
                    (!ASCIIEncoding.ASCII.GetString(headerBuffer, 0, count).Equals(archSignature)))
                {
                    return false;
                }

                // Verify that the first header is correct
                count = fs.Read(headerBuffer, 0, headerSize);

                // Verify the terminator is correct
                if ((count != headerSize) ||
                    (!ASCIIEncoding.ASCII.GetString(headerBuffer, headerSize-2, 2).Equals("`\n")))
                {
                    return false;
                }

                // Find the first header file size in bytes - an ASCII representation exists at headerSize - 10 - 2 in the buffer
                headerFileSizeInBytes = int.Parse(ASCIIEncoding.ASCII.GetString(headerBuffer, headerSize-10-2, 10));

                // If the size of the header was odd, the length of the extra data is even.  This affixes the
                // length of what we are searching to be even.
                if (headerFileSizeInBytes % 2 != 0)
                {
                    // Archive members start on even offsets. For example, a size of 181 is rounded
                    // to 182 before seeking past it.
                    headerFileSizeInBytes++;
                }

                // Advance to the next header file, which begins after the first header content
                fs.Seek(headerFileSizeInBytes, SeekOrigin.Current);

                // If it does not have the proper signature, then it is not a valid .lib file
                count = fs.Read(headerBuffer, 0, headerSize);

                // Verify the terminator is correct
                if ((count != headerSize) ||
                    (!ASCIIEncoding.ASCII.GetString(headerBuffer, headerSize-2, 2).Equals("`\n")))
                {
                    return false;
                }

                // Skip the first four bytes of the member
                count = fs.Read(headerBuffer, 0, 4);

                if (count != 4)
                {
                    return false;
                }

                // Read the size of the header and string files
                count = fs.Read(headerBuffer, 0, 4);

                if (count != 4)
                {
                    return false;
                }
                // This is read as a little-endian Int32. The seek then goes to that value plus 60,
                // counted from the start of the file.
                int headerAndStringSizeInBytes = BitConverter.ToInt32(headerBuffer, 0);
                
                // Skip the actual header file and string file (to get to the actual first file entry)
                fs.Seek(headerAndStringSizeInBytes + headerSize, SeekOrigin.Begin);

                // Read Magic number from COFF Header
                count = fs.Read(headerBuffer, 0, 2);
                if (count != 2)
                {
                    return false;
                }

                opMagicNumber = BitConverter.ToUInt16(headerBuffer,0);
                // The value 0x0000 followed by 0xFFFF marks an import-object header. Its machine
                // field comes after the next 2-byte word, which is skipped here.
                if (opMagicNumber == 0x0000)
                {
                    // Read remaing bytes and then read machine type
                    count = fs.Read(headerBuffer, 0, 2);
                    if (count != 2)
                    {
                        return false;
                    }
                    ushort signature = BitConverter.ToUInt16(headerBuffer, 0);
                    if (signature != 0xFFFF)
                    {
                        return false;
                    }

                    count = fs.Read(headerBuffer, 0, 2);
                    if (count != 2)
                    {
                        return false;
                    }

                    count = fs.Read(headerBuffer, 0, 2);
                    if (count != 2)
                    {
                        return false;
                    }

                    opMagicNumber = BitConverter.ToUInt16(headerBuffer, 0);
                }

                // Close the stream
                fs.Close();
              
                // If the value is the machine type for x64, return it.
                return (opMagicNumber == machineType64);
            }
            catch
            {
                return false;
            }
            finally
            {
                // Every early return and failure closes the file too.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Opens the .obj and determines whether it is x86 or x64.
        /// </summary>
        private bool Is64BitObj()
        {
            // if not an .obj, return false
            if (_fileType != ProjectFileType.Object)
            {
                return false;
            }

            // The expected Machine Name for a 64-bit architecture
            const ushort machineType64 = 0x8664;
            // Only the first 2 bytes are used. In a COFF object these are the Machine field, and
            // 0x8664 means x64.
            byte[] buffer = new byte[20];

            FileStream fs = null;
            try
            {
                // Open a binary reader on the current obj file
                fs = new FileStream(Path, FileMode.Open, FileAccess.Read);

                // Read Magic number from COFF Header
                if (fs.Read(buffer, 0, 2) != 2)
                {
                    return false;
                }

                ushort machine = BitConverter.ToUInt16(buffer, 0);

                // Close the stream
                fs.Close();

                // If the value is the machine type for x64, return it.
                return (machine == machineType64);
            }
            catch
            {
                return false;
            }
            finally
            {
                // Every early return and failure closes the file too.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        #endregion

    } // CviProjectFile
} // NationalInstruments.Cvi.VS2008
