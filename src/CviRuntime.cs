using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// Static wrapper over cvirte.dll. Each entry point that catches DllNotFoundException rethrows
    /// it as CviException with the "runtime not installed" message.
    /// </summary>
    internal sealed class CviRuntime
    {
        /// <summary>
        /// Runtime return codes are compared against this value. The two Get...Length methods
        /// require exactly zero, and the others accept any non-negative result.
        /// </summary>
        const int Success = 0;

        // The control's do not exist and/or attribute value is 
        // invalid.
        const int InvalidId = -13;

        const string NullPanelError = "The panel file name is null.";
        const string EmptyPanelError = "The panel file name is empty.";

        private CviRuntime()
        {
        }

        /// <summary>
        /// Raw P/Invoke declarations. The attribute constants are passed straight to the runtime
        /// and must keep the values cvirte.dll expects.
        /// </summary>
        private sealed class CviRte
        {
            // Constants required by the Cvirte.dll
            public const int ATTR_CALLBACK_NAME = 511;
            public const int ATTR_CALLBACK_NAME_LENGTH = 512;
            public const int ATTR_REPORT_LOAD_FAILURE = 1405;
            public const int ATTR_ALLOW_MISSING_CALLBACKS = 1410;

            private const string ImportedDll = "cvirte.dll";

            [DllImport(ImportedDll, CharSet= CharSet.None)]
            extern public static int DiscardMenuBar(int menuBarHandle);

            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int GetMenuBarAttribute(int menuBarHandle, int menuOrMenuItemId, int menuBarAttribute, ref int attributeValue);

            /// <summary>
            /// The runtime writes the name into this buffer. Callers size it from the matching
            /// _LENGTH attribute plus one for the terminator.
            /// </summary>
            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int GetMenuBarAttribute(int menuBarHandle, int menuOrMenuItemId, int menuBarAttribute, StringBuilder attributeValue);

            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int LoadMenuBar(int destinationPanelHandle, string filename, int menuBarResourceId);

            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int GetCtrlAttribute(int panelHandle, int controlId, int controlAttribute, ref int attributeValue);

            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int GetCtrlAttribute(int panelHandle, int controlId, int controlAttribute, StringBuilder attributeValue);

            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int GetPanelHandleFromTabPage(int panelHandle, int controlId, int index, ref int tabPanelHandle);

            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int DiscardPanel(int panelHandle);

            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int GetPanelAttribute(int panelHandle, int panelAttribute, ref int attributeValue);
            
            /// <summary>
            /// CharSet.None marshals the string as ANSI, the same as CharSet.Ansi.
            /// </summary>
            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int GetPanelAttribute(int panelHandle, int panelAttribute, StringBuilder attributeValue);
            
            [DllImport(ImportedDll, CharSet = CharSet.None)]
            extern public static int LoadPanel (int parentPanelHandle, string filename, int panelResourceId);

            // External Methods
            [DllImport(ImportedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.None)]
            extern public static int SetSystemAttribute(int systemAttribute, int attributeValue);
        }

        #region Static Methods, Interface with the CVIRTE

        /// <summary>
        /// Specifies whether or not the LoadPanel function
        /// is allowed to continue if it has trouble finding
        /// a specific callback.
        /// </summary>
        /// <param name="allowMissingCallbacks">true or false.</param>
        public static void SetAllowMissingCallbacks(bool allowMissingCallbacks)
        {
            // We use the SetSystemAttribute since ATTR_DYNAMIC_UIR_CALLBACK_RESOLUTION_BEHAVIOR 
            // is not avaible in the CVI 7.1      
            try
            {
                // The runtime takes the flag as an int: 1 for true, 0 for false.
                CviRte.SetSystemAttribute(CviRte.ATTR_ALLOW_MISSING_CALLBACKS, allowMissingCallbacks ? 1 : 0);
            }
            catch(System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }

        /// <summary>
        /// Sets whether the runtime reports panel load failures, using the same 1/0 mapping.
        /// </summary>
        public static void SetReportLoadFailure(bool reportLoadFailure)
        {
            try
            {
                CviRte.SetSystemAttribute(CviRte.ATTR_REPORT_LOAD_FAILURE, reportLoadFailure ? 1 : 0);
            }
            catch (System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }

        /// <summary>
        /// Calls LoadPanel( ), which loads the specified UIR into memory.
        /// </summary>
        /// <param name="parentPanelHandle"></param>
        /// <param name="filename"> a string containing the name of the UIR file to load into memory</param>
        /// <param name="panelResourceId">
        /// A unique control ID for the panel to use with the userInterfaceMgr_DuplicateRsrcIDHandler 
        /// callback associated with the UIR file. If you pass this parameter, then the panel ID is only 
        /// valid in the process and thread in which it was loaded. In addition, if you pass this 
        /// parameter, you must call the DiscardPanel ( ) function before terminating the process; 
        /// otherwise, you may experience unpredictable results.
        /// </param>
        /// <returns>
        /// panelHandle
        /// </returns>
        public static int LoadPanel(int parentPanelHandle, string filename, int panelResourceId)
        {
            // A null, empty or absent file becomes CviException here instead of a runtime error
            // code.
            if (filename == null || filename == String.Empty || !File.Exists(filename))
            {
                throw new CviException(Resources.CviProject_InvalidUirFile);
            }

            try
            {
                // The handle or error code is returned unchanged. Callers must treat a negative
                // result as failure.
                return CviRte.LoadPanel(parentPanelHandle, filename, panelResourceId);
            }
            catch (System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }

        /// <summary>
        /// Calls the GetPanelAttribute to retrieve the name of the panel
        /// callback.
        /// </summary>
        /// <param name="panelHandle"></param>
        /// <param name="callbackName"></param>
        /// <returns>True if callback attribute assigned to the panel; false otherwise.</returns>
        public static bool GetPanelCallbackName(int panelHandle, out string callbackName)
        {
            // callbackName stays empty whenever the method returns false.
            callbackName = String.Empty;

            try
            {
                bool ret = false;
                int   length = 0;

                // First we need to retrieve the length of the callback string name
                if(CviRte.GetPanelAttribute(panelHandle, CviRte.ATTR_CALLBACK_NAME_LENGTH, ref length) >= Success)
                {
                    // Now get the callback name, if any exist
                    if (length > 0)
                    {
                        // One extra character for the terminating null. For example, length 12
                        // gives capacity 13. TrimNullCharacters strips what is left after the
                        // name.
                        StringBuilder buffer = new StringBuilder(length + 1);
                        if(CviRte.GetPanelAttribute(panelHandle, CviRte.ATTR_CALLBACK_NAME, buffer) >= Success)
                        {
                            StringUtil.TrimNullCharacters(buffer);
                            callbackName = buffer.ToString();
                            ret = true;
                        }
                    }
                }
                return ret;
            }
            catch (System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }

        /// <summary>
        /// Calls DiscardPanel( ), which discards the panel and all of its controls from memory.
        /// </summary>
        /// <param name="panelHandle">the panel handle that DiscardPanel ( ) discards</param>
        public static void DiscardPanel(int panelHandle)
        {
            try
            {
                // In case we are disposing the project, this will remove all panel resources
                if (CviRte.DiscardPanel(panelHandle) < Success)
                {
                    throw new CviException(Resources.CviProject_UnableToDiscardPanel);
                }
            }
            catch (System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }

        /// <summary>
        /// Calls GetCtrlAttribute to retrieve the length of the control string
        /// callback.
        /// </summary>
        /// <param name="panelHandle"></param>
        /// <param name="callbackLength"></param>
        /// <returns>If the control does not exist, returns false; true otherwise.</returns>
        public static bool GetCtrlCallbackLength(int panelHandle, int controlId, out int callbackLength)
        {
            callbackLength = 0;
            int ret = CviRte.GetCtrlAttribute(panelHandle, controlId, CviRte.ATTR_CALLBACK_NAME_LENGTH, ref callbackLength);
            // Only an exact Success counts. InvalidId means the control is absent and returns
            // false, any other code throws, and the length is reset to 0 on every failure.
            if (ret != Success)
            {
                callbackLength = 0;
                if (ret != InvalidId)
                {
                    throw new CviException(Resources.CviProject_UnableToRetrieveUirAttribute);
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Calls the GetCtrlAttribute to retrieve the name of the control
        /// callback
        /// </summary>
        /// <param name="panelHandle"></param>
        /// <param name="controlId"></param>
        /// <param name="callbackName"></param>
        /// <param name="callbackLength"></param>
        /// <returns>False if no callback exist and true otherwise</returns>
        public static bool GetCtrlCallbackName(int panelHandle, int controlId, out string callbackName, int callbackLength)
        {
            callbackName = String.Empty;

            // If there are no callback associated with the control
            if (callbackLength <= 0)
            {
                return false;
            }
            try
            {
                StringBuilder buffer = new StringBuilder(callbackLength + 1);
                if (CviRte.GetCtrlAttribute(panelHandle, controlId, CviRte.ATTR_CALLBACK_NAME, buffer) < Success)
                {
                    return false;
                }
                StringUtil.TrimNullCharacters(buffer);
                callbackName = buffer.ToString();
                return true;
            }
            catch (System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }

        public static bool GetTabPanel(int panelHandle, int tabControlId, int tabIndex, out int tabPanelHandle)
        {
            // Starts at 0. False is returned for any negative runtime code.
            tabPanelHandle = 0;
            try
            {
                if (CviRte.GetPanelHandleFromTabPage(panelHandle, tabControlId, tabIndex, ref tabPanelHandle) < Success)
                {
                    return false;
                }
                return true;
            }
            catch (System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }
        /// <summary>
        /// Calls LoadMenuBar( ) to load the original menu bar from the UIR file
        /// and copy the result to a destination panel.
        /// </summary>
        /// <param name="destinationPanelHandle"></param>
        /// <param name="filename"></param>
        /// <param name="menuBarResourceId"></param>
        /// <returns></returns>
        public static int LoadMenuBar(int destinationPanelHandle, string filename, int menuBarResourceId)
        {

            if (filename == null || filename == String.Empty || !File.Exists(filename))
            {
                throw new CviException(Resources.CviProject_InvalidUirFile);
            }
            try
            {
                return CviRte.LoadMenuBar(destinationPanelHandle, filename, menuBarResourceId);
            }
            catch (System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }

        public static bool GetMenuBarCallbackLength(int menuBarHandle, int menuOrMenuItemId, out int callbackLength)
        {
            callbackLength = 0;
            int ret = CviRte.GetMenuBarAttribute(menuBarHandle, menuOrMenuItemId, CviRte.ATTR_CALLBACK_NAME_LENGTH, ref callbackLength);
            if (ret != Success)
            {
                callbackLength = 0;
                // ATTR_INVALID_MENU_BAR_ID_ERROR is thrown when a panel already has a menu bar assigned.
                // ATTR_INVALID_MENU_ITEM_ID_ERROR is thrown when a menu item doesn't exist.
                if (menuOrMenuItemId != 0 && ret != InvalidId)
                {
                    throw new CviException(Resources.CviProject_UnableToRetrieveUirAttribute);
                }
                return false;
            }
            return true;
        }

        public static bool GetMenuBarCallbackName(int menuBarHandle, int menuOrMenuItemId, out string callbackName, int callbackLength)
        {
            callbackName = String.Empty;

            // If there are no callback associated with the control
            if (callbackLength <= 0)
            {
                return false;
            }
            try
            {
                // Same sizing as the control case: the length plus one for the terminator.
                StringBuilder buffer = new StringBuilder(callbackLength + 1);
                if (CviRte.GetMenuBarAttribute(menuBarHandle, menuOrMenuItemId, CviRte.ATTR_CALLBACK_NAME, buffer) < Success)
                {
                    return false;
                }
                StringUtil.TrimNullCharacters(buffer);
                callbackName = buffer.ToString();
                return true;
            }
            catch (System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }

        /// <summary>
        /// Calls DiscardMenuBar( ) to  discards the menu bar from memory.
        /// </summary>
        /// <param name="menuBarHandle"></param>
        /// <returns></returns>
        public static void DiscardMenuBar(int menuBarHandle)
        {
            try
            {
                // A failed discard throws, matching DiscardPanel.
                if (CviRte.DiscardMenuBar(menuBarHandle) < Success)
                {
                    throw new CviException(Resources.CviProject_UnableToDiscardMenu);
                }
            }
            catch (System.DllNotFoundException e)
            {
                throw new CviException(Resources.CviProject_RuntimeNotInstalled, e);
            }
        }
        #endregion
    }
}
