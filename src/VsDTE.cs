using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.VCProjectEngine;
using Microsoft.Win32;
using DExplore = Microsoft.VisualStudio.VSHelp.DExploreAppObj;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// Management class for some of the Visual Studio DTE utilities we need.
    /// </summary>
    /// <remarks>
    /// Anywhere you need a Visual Studio utility function, make those functions static
    /// members in this class so the rest of the code can use them without having
    /// to pass around a Project.DTE object instance.
    /// </remarks>
    internal sealed class VsDTE
    {
        // Help Constants
        public const string VSHelpKey    = @"SOFTWARE\Microsoft\VisualStudio\{0}\Help\";
        public const string HelpLink     = @"ms-help://MS.MSDN";
        public const string NiUrlStr     = @"http://www.instrumentvendor.example/";
        private const string VisualStudioVersion = "9.0";


        #region Private Members

        const string DTENullError              = "DTE instance is null.";
        const string SetDTENullError           = "Attempting to set DTE instance to null.";
        /// <summary>
        /// Null until SetEnvironment is called. Instance throws CviException while it is null, and
        /// IsInitialized checks without throwing.
        /// </summary>
        static _DTE singleton;
        /// <summary>
        /// Cached after the first non-null lookup. A failed lookup is retried on the next access.
        /// </summary>
        static IVsHelp _helpService;

        #endregion
        #region Construction

        private VsDTE()
        {
        }

        #endregion

        /// <summary>
        /// Static propery to see if VS.NET has been initialized.
        /// </summary>
        public static bool IsInitialized
        {
            get
		    {
                return singleton != null;
            }
        }

        /// <summary>
        /// Static property to get at the instance of the DTE object.
        /// </summary>
        public static _DTE Instance
        {
            get
		    {
                if (singleton == null)
                {
                    throw new CviException(Resources.EnvironmentReferenceError);
                }

                return singleton;
            }
        }

        /// <summary>
        /// Returns null when no solution is open, when ActiveSolutionProjects throws or isn't an
        /// Array, or when nothing is active and the solution holds more than one project.
        /// </summary>
        public static Project ActiveProject
        {
            get
		    {
                if (!Instance.Solution.IsOpen)
                {
                    return null;
                }

                // Yes the ActiveSolutionProjects is slow, but it is the only way I could find
                // to get at the Active Project!
                Array activeProjects = null;
                try
                {
                    activeProjects = Instance.ActiveSolutionProjects as Array;
                }
                catch
                {
                    // There are cases where this exception is thrown according to the vsip samples code.
                    return null;
                }

                if (activeProjects == null)
                {
                    return null;
                }

                if (activeProjects.Length > 0)
                {
                    return (Project)activeProjects.GetValue(0);
                }

                // If there is only one project in the solution and none of them are set as active project.
                // then we assume the user wants to create CVI module on the only project present in the solution
                Projects projs = Instance.Solution.Projects;
                if (projs.Count == 1)
                {
                    // EnvDTE collections index from 1, so this is the only project.
                    return projs.Item(1);
                }
                return null;
            }
        }

        /// <summary>
        /// Static property to see if the Visual Studio Project Engine namespace is available.
        /// </summary>
        public static bool VCProjectEngineInstalled
        {
            get
		    {
			    try
                {
                    ReferenceVCProjectEngineType();
                    return true;
                }
			    catch
			    {
                    return false;
                }
            }
        }

        private static void ReferenceVCProjectEngineType()
        {
            new object();
        }

        /// <summary>
        /// Static property to get at the handle of the Visual Studio main window,
        /// used in "ModalDlg" functions.
        /// </summary>
        internal static WindowHandle WindowHandle
        {
            get
		    {
                // Wraps the IDE main window handle so modal dialogs can be parented to it.
                return new WindowHandle(Instance.MainWindow.HWnd);
            }
        }

        public static IVsHelp HelpService
        {
            get
            {
                if (_helpService != null)
                    return _helpService;

                IComServiceProvider serviceProvider = Instance as IComServiceProvider;

                if (serviceProvider != null)
                {
                    Guid guidShell = new Guid("4A791148-19E4-11d3-B86B-00C04F79F802");
                    Guid guidSIVsHelp = new Guid("4A791148-19E4-11d3-B86B-00C04F79F802");
                    object shell = null;

                    serviceProvider.QueryService(ref guidShell, ref guidSIVsHelp, out shell);
                    if (shell != null)
                        _helpService = shell as IVsHelp;
                }

                return _helpService;
            }
        }

        #region Static Methods

        public static void SetEnvironment(_DTE environment)
        {
            singleton = environment;
        }

        public static void ShowUrl(string url)
        {
            // The connection is tested against NiUrlStr whatever url is. A failed test throws
            // before anything is opened.
            if (!Win32Dll.InternetCheckConnection(NiUrlStr, 1, 0))
            {
                throw new CviException(Resources.InternetCheckConnectionFailed);
            }
            Instance.ItemOperations.Navigate(url, vsNavigateOptions.vsNavigateOptionsNewWindow);
        }

        public static void DisplayTopicFromF1Keyword(string keyword)
        {
            // HelpLink is used as a case-insensitive regex, so its dots match any character and
            // any value name containing the pattern counts.
            Regex regularExpObj = new Regex(HelpLink, RegexOptions.IgnoreCase);
            // With version "9.0" the key is SOFTWARE\Microsoft\VisualStudio\9.0\Help\ under
            // HKEY_LOCAL_MACHINE.
            List<string> valueNames = RegistryUtil.GetStringValueNames(Registry.LocalMachine, String.Format(VSHelpKey, VisualStudioVersion));
            foreach (string valueName in valueNames)
            {
                if (regularExpObj.IsMatch(valueName))
                {
                    // MS help library is installed
                    HelpService.DisplayTopicFromF1Keyword(keyword);
                    return;
                }
            }
                        
            {
                // Fallback used when no help value name matches. If the IDExplore cast fails,
                // nothing is shown and no error is raised.
                DExplore dexplore = new DExplore();
                IDExplore idexplore = dexplore as IDExplore;
                if (idexplore != null)
                {
                    idexplore.DisplayTopicFromF1Keyword(keyword);
                }
            }
        }
        #endregion
    }
}
