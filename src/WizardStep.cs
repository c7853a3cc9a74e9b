// WizardStep.cs
//
// Base class of a wizard page: its title, description, help keyword
// and the control that WizardDialog shows for it.
//

using System;

namespace NationalInstruments.Cvi.VS2008
{
	/// <summary>
	/// A page of WizardDialog. The control is created once, on first use, and kept, so the
	/// dialog adds and docks the same instance each time the page is selected.
	/// </summary>
	public abstract class WizardStep
	{
		private string _helpKeyword;
		private WizardStepControl _control;

		protected WizardStep(string helpKeyword)
		{
			_helpKeyword = helpKeyword;
		}

		public abstract string Title { get; }
		public abstract string Description { get; }
		public abstract WizardStepControl CreateControl();

		public WizardStepControl Control
		{
			get
			{
				if (_control == null)
				{
					_control = CreateControl();
				}
				return _control;
			}
		}

		/// <summary>
		/// Hands the owning dialog on to the control, which reaches the dialog's buttons through it.
		/// </summary>
		public WizardDialog WizardDialog
		{
			set
			{
				Control.WizardDialog = value;
			}
		}

		public void BeforeShow()
		{
			Control.BeforeShow();
		}

		/// <summary>
		/// The options object is shared with the wizard and kept current by the controls, so
		/// there is nothing to save here.
		/// </summary>
		public virtual void SaveWizardSettings()
		{
		}

		public void OnHelp()
		{
			try
			{
				VsDTE.DisplayTopicFromF1Keyword(_helpKeyword);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception);
			}
		}
	}
}
