/*
 * Describes one wizard page and passes the caller's options object, by reference, into each
 * control it creates, so the page and its controls share one instance.
 */
namespace NationalInstruments.Cvi.VS2008
{
	/// <summary> Wizard step for all wizard options. </summary>
	internal class CviProjectWizardStep : WizardStep
	{
		private CviProjectWizardOptions _options;

		public CviProjectWizardStep(CviProjectWizardOptions options): base(Config.HelpKeywords.ProjectWizardHelpKeyword)
		{
			_options = options;
		}

		public override string Title
		{
			get
			{
				return Resources.CviProjectWizard_StepWindow_Title;
			}
		}

		public override string Description
		{
			get
			{
				return Resources.CviProjectWizard_StepWindow_Description;
			}
		}

		/// <summary>
		/// Each call builds a new control, and all of them are bound to the same options instance.
		/// </summary>
		public override WizardStepControl CreateControl ()
		{
			return new CviProjectWizardStepControl(_options);
		}
	}
}
