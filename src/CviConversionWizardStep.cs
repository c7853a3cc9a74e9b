/*
 * Supplies the conversion wizard's single dialog step: a resource title and description, a help
 * keyword, and a control built around the shared options object, so that values edited in the
 * control reach the wizard.
 */
namespace NationalInstruments.Cvi.VS2008
{
  internal class CviConversionWizardStep : WizardStep
  {
    private CviConversionWizardOptions _options;

    public CviConversionWizardStep(CviConversionWizardOptions options)
      : base(Config.HelpKeywords.ConversionWizardHelpKeyword)
    {
      _options = options;
    }

    public override string Title
    {
      get { return Resources.CviConversionWizard_StepWindow_Title; }
    }

    public override string Description
    {
      get { return Resources.CviConversionWizard_StepWindow_Description; }
    }

    public override WizardStepControl CreateControl()
    {
      return new CviConversionWizardStepControl(_options);
    }
  }
}
