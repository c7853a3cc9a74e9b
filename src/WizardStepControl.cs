// WizardStepControl.cs
//
// Base class that supports port of wizard step to .NET UserControl.
//

using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NationalInstruments.Cvi.VS2008
{
	/// <summary>
	/// Base user control for one wizard step; derived steps can override the virtual hooks below.
	/// </summary>
	public class WizardStepControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Stays null until the WizardDialog property is set, and nothing in this class assigns it.
		/// </summary>
		private WizardDialog _wizardDialog;

		public WizardStepControl()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.ClientSize = new System.Drawing.Size(496, 376);
			this.Name = "WizardStepWindow";
			this.Text = string.Empty;
		}

		public WizardDialog WizardDialog
		{
			set
			{
				_wizardDialog = value;
			}
			get
			{
				return _wizardDialog;
			}
		}

		/// <summary>
		/// Ignores action and suggestion and passes only the exception on to the shared handler.
		/// </summary>
		protected virtual void HandleException(Exception exception, string action, string suggestion)
		{
			ExceptionHandler.HandleException(exception);
		}

		/// <summary>
		/// Does nothing by default, so overriding it is optional.
		/// </summary>
		public virtual void BeforeShow()
		{}
	}
}
