/*
 * Applies an XSLT stylesheet to an XML data file and writes the result to a new output file,
 * passing the string parameters collected through AddParam. GenerateFileFromTemplate checks the
 * three paths, loads the data and the stylesheet, and lets subclasses alter the loaded data
 * through PreprocessDocument before the transform. A CviException gets the three paths attached
 * and is rethrown. Any other failure deletes the output file and is wrapped in a new CviException.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.IO;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// A class to provide Xslt transform common operations.
    /// </summary>
    internal class XslProcessor
    {
        private const string DataFileOutput = "dataFile: ";
        private const string TemplateFileOutput = "\r\ntemplateFile: ";
        private const string OutputFileOutput = "\r\noutputFile: ";

        private const string NullParamNameError = "Param name is null.";
        private const string EmptyParamNameError = "Param name is empty.";
        private const string NullParamValueError = "Param value is null.";

        private const string NullDataFileError      = "Data file is null.";
        private const string EmptyDataFileError     = "Data file is empty.";
        private const string NullTemplateFileError  = "Template file is null.";
        private const string EmptyTemplateFileError = "Template file is empty.";
        private const string NullOutputFileError    = "Output file is null.";
        private const string EmptyOutputFileError   = "Output file is empty.";

        /// <summary>
        /// These parameters are shared by every GenerateFileFromTemplate call on this instance.
        /// </summary>
        private XsltArgumentList _params;

        #region Public Interface
        public XslProcessor()
        {
            _params = new XsltArgumentList();
        }

        /// <summary>
        /// Exposes the list so callers can add parameters that AddParam cannot, such as ones with a
        /// namespace or non-string values.
        /// </summary>
        public XsltArgumentList Params
        {
            get { return _params; }
        }

        public void AddParam(string paramName, string paramValue)
        {
            // Null or empty names and null values are dropped silently. An empty string value is
            // still added.
            if (paramName == null || paramName == String.Empty || paramValue == null)
            {
                return;
            }
            // The empty namespace URI lets the stylesheet refer to the parameter by its plain
            // name.
            _params.AddParam(paramName, String.Empty, paramValue);
        }

        // Throws ArgumentException, CviException
        public void GenerateFileFromTemplate(string dataFile, string templateFile, string outputFile)
        {
            try
            {
                // These ArgumentExceptions are caught by the general handler below, so the caller
                // receives them wrapped in a CviException.
                if (dataFile == null || dataFile == String.Empty)
			        throw new ArgumentException();

			    if (templateFile == null ||templateFile == String.Empty)
                    throw new ArgumentException();

			    if (outputFile == null || outputFile == String.Empty)
                    throw new ArgumentException();

                if (!File.Exists(dataFile))
                {
                    throw new CviException(Resources.ProjectDataFileNotFound);
                }

                if (!File.Exists(templateFile))
                {
                    throw new CviException(Resources.ProjectTemplateFileNotFound);
                }

                // The existing file is not replaced. Because this is a CviException, the first
                // catch rethrows it without deleting the file.
                if (File.Exists(outputFile))
                {
                    throw new CviException(Resources.ProjectFileAlreadyExists);
                }

                XmlDocument data = new XmlDocument();
                XslTransform template = new XslTransform();

                // With no resolver, external resources referenced by the data file are not fetched
                // while it loads.
                data.XmlResolver = null;
                data.Load(dataFile);
                template.Load(templateFile);

                // Runs on the in-memory document only, after loading and before the transform. The
                // data file on disk is unchanged.
                PreprocessDocument(data);

                using (StreamWriter outputFileWriter = new StreamWriter(outputFile, false))
                {
                    template.Transform(data, _params, outputFileWriter, null);
                    outputFileWriter.Close();
                }
            }
            catch( CviException e )
            {
                // Adds the three paths to the same exception, and the bare throw keeps its
                // original stack trace.
                e.Details = DataFileOutput + dataFile + TemplateFileOutput + templateFile + OutputFileOutput + outputFile;
                throw;
            }
            catch (Exception e)
            {
                // A transform that fails partway leaves no partial output file behind.
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
                String debugInfo = e.Message + "\n" + DataFileOutput + dataFile + TemplateFileOutput + templateFile + OutputFileOutput + outputFile;
                throw new CviException(Resources.UnableToGenerateFileFromTemplate, debugInfo, e);
            }
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Does nothing by default; it is an override point for subclasses.
        /// </summary>
        public virtual void PreprocessDocument(XmlDocument doc)
        {
        }

        #endregion
    }
}
