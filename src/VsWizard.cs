// VsWizard.cs
//
// Base wizard object that interfaces the Visual Studio Wizard
// Object interface. Classes derived from this class will
// be visible as wizards.
//

using System;
using System.Runtime.InteropServices;
using EnvDTE;

namespace NationalInstruments.Cvi.VS2008
{
	[ComVisible(true)]
	public abstract class VsWizard
	{
		private int _hwndOwner;

		public VsWizard()
		{
		}

		protected int HwndOwner
		{
			get
			{
				return _hwndOwner;
			}
		}

		protected abstract EnvDTE.wizardResult Initialize(object[] contextParams, object[] customParams);
		protected abstract EnvDTE.wizardResult Execute();
		protected abstract void RollBack();

		// Returns wizardResult.wizardResultSuccess when the dialog is succsesfully shown.
		// Return any other value to exit the wizard.
		protected abstract EnvDTE.wizardResult ShowDialog();
		protected virtual EnvDTE.wizardResult ValidateSettings()
		{
			return EnvDTE.wizardResult.wizardResultSuccess;
		}

		/// <summary>
		/// The steps run in a fixed order: Initialize, ShowDialog, ValidateSettings, then Execute.
		/// The first result other than success is handed back in retVal, and no later step runs.
		/// </summary>
		public void Execute(object application, IntPtr hwndOwner, ref object[] contextParams, ref object[] customParams, ref EnvDTE.wizardResult retVal)
		{
			_hwndOwner = hwndOwner.ToInt32();
			if (!VsDTE.IsInitialized)
			{
				// The DTE is set only once, so any later application object passed in is ignored.
				VsDTE.SetEnvironment((EnvDTE._DTE)application);
			}

			// Allow message boxes to be shown while the wizard runs.
			bool savedSuppressUI = VsDTE.Instance.SuppressUI;
			try
			{
				VsDTE.Instance.SuppressUI = false;

				if ((retVal=Initialize(contextParams, customParams)) != wizardResult.wizardResultSuccess)
				{
					return;
				}

				if ((retVal=ShowDialog()) != wizardResult.wizardResultSuccess)
				{
					return;
				}

				if ((retVal=ValidateSettings()) != wizardResult.wizardResultSuccess)
				{
					return;
				}

				retVal=Execute();
			}
			catch (System.Exception exception)
			{
				// This will show an error message box
				RollBack();
				ExceptionHandler.HandleException(exception);
				retVal=wizardResult.wizardResultFailure;
			}
			finally
			{
				VsDTE.Instance.SuppressUI = savedSuppressUI;
			}
		}
	}
}
