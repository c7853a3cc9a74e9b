using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// Raw P/Invoke declarations of the Win32 functions that the add-in calls.
    /// </summary>
    internal sealed class Win32Dll
    {
        private Win32Dll()
        {
        }

        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        extern public static bool InternetCheckConnection(string url, int flags, int reserved);
    }
}
