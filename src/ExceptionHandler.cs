using System;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// Reports a failure to the user through the error dialog.
    /// </summary>
    internal static class ExceptionHandler
    {
        /// <summary>
        /// Shows the error dialog for the exception, modal, owned by the IDE's main window once
        /// the DTE is set.
        /// </summary>
        public static void HandleException(Exception exception)
        {
            using (ErrorDialog dialog = new ErrorDialog(exception))
            {
                if (VsDTE.IsInitialized)
                {
                    dialog.ShowDialog(VsDTE.WindowHandle);
                }
                else
                {
                    dialog.ShowDialog();
                }
            }
        }
    }
}
