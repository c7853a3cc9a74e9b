/*
 * Wraps a native window handle, given as an int or an IntPtr, in an IWin32Window so Windows Forms
 * calls that take an owner window can use it.
 */
using System;
using System.Windows.Forms;

namespace NationalInstruments.Cvi.VS2008
{
    class WindowHandle : IWin32Window
    {
        #region Constructors

        public WindowHandle(int hWnd)
        {
            this._windowHandle = new IntPtr(hWnd);
        }

        public WindowHandle(IntPtr hWnd)
        {
            this._windowHandle = hWnd;
        }

        #endregion

        #region Overridden methods

        public IntPtr Handle
        {
            get
            {
                return this._windowHandle;
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Set only by a constructor, so Handle always returns the value given at creation.
        /// </summary>
        private IntPtr _windowHandle;

        #endregion
    }

} // NationalInstruments.Cvi.VS2008
