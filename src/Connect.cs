using System;
using System.Runtime.InteropServices;
using EnvDTE;
using Extensibility;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// The object through which Visual Studio loads and unloads the add-in.
    /// </summary>
    [ComVisible(true)]
    [ProgId("NationalInstruments.Cvi.VS2008.Connect")]
    public class Connect : IDTExtensibility2
    {
        public Connect()
        {
        }

        /// <summary>
        /// Hands the IDE and the add-in to AddInManager, which refreshes the UIR callback tables
        /// at each build from then on.
        /// </summary>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            AddInManager.Connect((_DTE)application, (AddIn)addInInst);
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            AddInManager.Disconnect();
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }
    }
}
