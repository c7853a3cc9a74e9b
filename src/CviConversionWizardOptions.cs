/*
 * Holds the project path option for the conversion wizard; the path starts as an empty string, not
 * null.
 */
using System;

namespace NationalInstruments.Cvi.VS2008
	{
    class CviConversionWizardOptions
			{
      public CviConversionWizardOptions()
        {
        _projectPath = String.Empty;
        }
      public string ProjectPath
        {
        set { _projectPath = value; }
        get { return _projectPath; }
        }


			private string _projectPath;
		}
	}
