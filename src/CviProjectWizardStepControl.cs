using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace NationalInstruments.Cvi.VS2008
{
    /// <summary>
    /// A Windows Forms UserControl that will be displayed as part of the CVI project
    /// wizard.  This control will be created by the NewCviProject component and added
    /// to the VsiDialogWindow.  
    /// </summary>
    [ToolboxItem(false)]
    internal partial class CviProjectWizardStepControl : WizardStepControl
    {
        #region Fields

        /// <summary>
        /// These constants are not read anywhere in this part of the class.
        /// </summary>
        private const int NumberOfTabItems          = 3;
        private const string WizardOptionsSetting   = "WIZARD_OPTIONS";

        // Internal exception error
        private const string TargetOptionStateError = "Unreachable State - Unaccounted target option.";

        // The wizard options chosen for the project being created
        private CviProjectWizardOptions _wizardOptions;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of this step control using the default project wizard options.
        /// </summary>
        public CviProjectWizardStepControl() : this(new CviProjectWizardOptions())
        {
        }

        /// <summary>
        /// Creates a new instance of this step control using the given project wizard options.
        /// </summary>
        /// <param name="wizardOptions">The wizard options to initialize the project from.</param>
        public CviProjectWizardStepControl(CviProjectWizardOptions wizardOptions)
        {
            // Required for Windows.Forms Class Composition Designer support
            InitializeComponent();

            // Store the wizard options
            _wizardOptions = wizardOptions;
            
            // Initialize UI Components
            _targetLabel.Text             = Resources.CviProjectWizard_StepWindow_TargetLabel;            
            _win32ExeRadioButton.Text     = Resources.CviProjectWizard_StepWindow_ExeRadioButton;
            _win32DllRadioButton.Text     = Resources.CviProjectWizard_StepWindow_DllRadioButton;
            _win32LibRadioButton.Text     = Resources.CviProjectWizard_StepWindow_LibRadioButton;

            _rtSupportLabel.Text          = Resources.CviProjectWizard_StepWindow_RtSupportLabel;
            // The run-time support texts are assigned here rather than in the designer, so they
            // come from the resource file.
            _fullRtSupportRadioButton.Text        = Resources.CviProjectWizard_StepWindow_FullRtSupportRadioButton;
            _instrDriverRtSupportRadioButton.Text = Resources.CviProjectWizard_StepWindow_InstrDriverRtSupportRadioButton;
            
            _codeGenLabel.Text            = Resources.CviProjectWizard_StepWindow_CodeGenLabel;
            _cppFileRadioButton.Text      = Resources.CviProjectWizard_StepWindow_CppFileRadioButton;
            _cFileRadioButton.Text        = Resources.CviProjectWizard_StepWindow_CFileRadioButton;
            _noSourceRadioButton.Text     = Resources.CviProjectWizard_StepWindow_NoSourceRadioButton;

            // Wire up event handlers
            _win32ExeRadioButton.CheckedChanged        += new EventHandler(OnExeChecked);
            _win32DllRadioButton.CheckedChanged        += new EventHandler(OnDllChecked);
            _win32LibRadioButton.CheckedChanged        += new EventHandler(OnLibChecked);

            _fullRtSupportRadioButton.CheckedChanged          += new EventHandler(OnFullRtChecked);
            _instrDriverRtSupportRadioButton.CheckedChanged   += new EventHandler(OnInstrDriverChecked);

            _cppFileRadioButton.CheckedChanged         += new EventHandler(OnCppFileChecked);
            _cFileRadioButton.CheckedChanged           += new EventHandler(OnCFileChecked);
            _noSourceRadioButton.CheckedChanged        += new EventHandler(OnNoSourceChecked);
            
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Only the designer container is disposed here; the child controls are released by the
        /// base Dispose through the Controls collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            
            base.Dispose(disposing);
        }
 
        /// <summary>
        /// The radio buttons are set from the options only once the control loads, so options
        /// passed to the constructor show up even though the handlers are already wired.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Update the UI state to set the radio buttons to match the wizard options
            SyncUiState();

            // Resize correctly
            Refresh();
        }
  
        #endregion

        #region Methods

        /// <summary>
        /// Uses the _wizardOptions variable to update the radio buttons to the appropriate state.
        /// Also, used to enable and disable certain radio buttons based on the state.
        /// </summary>
        private void SyncUiState()
        {
            // Initialize the state of the radio buttons

            // Initialize the target region
            _win32ExeRadioButton.Checked = _wizardOptions.Target == TargetOption.Exe;
            // Each assignment that checks a button raises its CheckedChanged handler, which writes
            // the options and calls this method again; the nested call sees the same values, so it
            // stops after one extra pass.
            _win32DllRadioButton.Checked = _wizardOptions.Target == TargetOption.Dll;
            _win32LibRadioButton.Checked = _wizardOptions.Target == TargetOption.Lib;
            
            // Buttons - Will unselect others upon selection and event will be fired
            _fullRtSupportRadioButton.Checked          = _wizardOptions.Runtime == RtSupportOption.Full;
            // Because the Target buttons are in a separate panel, the run-time buttons only clear
            // each other and never touch the target or code choices.
            _instrDriverRtSupportRadioButton.Checked   = _wizardOptions.Runtime == RtSupportOption.InstrDriver;

            // A Code value that matches none of the three buttons leaves all three unchecked, so
            // no source choice is shown.
            _cppFileRadioButton.Checked                = _wizardOptions.Code == CodeGenOption.CppFile;
            _cFileRadioButton.Checked                  = _wizardOptions.Code == CodeGenOption.CFile;
            _noSourceRadioButton.Checked               = _wizardOptions.Code == CodeGenOption.None;

            // Disable radio buttons depending on the target
            // Switch into target option
            switch (_wizardOptions.Target)
            {
                // Exe and Dll both enable the run-time group. Only Lib disables it, and the stored
                // Runtime value stays as it was.
                case TargetOption.Exe:
                    // No Restrictions for the exe - all radio buttons are enabled.
                    _fullRtSupportRadioButton.Enabled = true;
                    _instrDriverRtSupportRadioButton.Enabled = true;
                    break;
                case TargetOption.Dll:
                    // All buttons enabled.
                    _fullRtSupportRadioButton.Enabled = true;
                    _instrDriverRtSupportRadioButton.Enabled = true;
                    break;
                // Disabling the buttons does not clear Runtime, so switching Lib back to Exe
                // restores the earlier run-time choice.
                case TargetOption.Lib:
                    // Disable the run-time support options
                    _fullRtSupportRadioButton.Enabled = false;
                    _instrDriverRtSupportRadioButton.Enabled = false;
                    break;
            }
        }

        #endregion

        #region Evenet Handling Methods

        /// <summary>
        /// Handles Check events for the Win32 Exe Radio Button
        /// </summary>
        private void OnExeChecked(object sender, EventArgs e)
        {
            // CheckedChanged also fires on the button being cleared, so this test makes only the
            // newly selected button update the options.
            if (_win32ExeRadioButton.Checked)
            {
                _wizardOptions.Target = TargetOption.Exe;
                SyncUiState();
            }
        }

        /// <summary>
        /// Handles Check events for the Win32 Dll Radio Button
        /// </summary>
        private void OnDllChecked(object sender, EventArgs e)
        {
            if (_win32DllRadioButton.Checked)
            {
                _wizardOptions.Target = TargetOption.Dll;
                SyncUiState();
            }
        }

        /// <summary>
        /// Handles Check events for the Win32 Lib Radio Button
        /// </summary>
        private void OnLibChecked(object sender, EventArgs e)
        {
            if (_win32LibRadioButton.Checked)
            {
                _wizardOptions.Target = TargetOption.Lib;
                SyncUiState();
            }
        }

        /// <summary>
        /// Handles Check events for the RT Support Full Radio Button
        /// </summary>
        private void OnFullRtChecked(object sender, EventArgs e)
        {
            if (_fullRtSupportRadioButton.Checked)
            {
                _wizardOptions.Runtime = RtSupportOption.Full;
                SyncUiState();
            }
        }

        /// <summary>
        /// Handles Check events for the RT Support InstrDriver Radio Button
        /// </summary>
        private void OnInstrDriverChecked(object sender, EventArgs e)
        {
            if (_instrDriverRtSupportRadioButton.Checked)
            {
                _wizardOptions.Runtime = RtSupportOption.InstrDriver;
                SyncUiState();
            }
        }

        /// <summary>
        /// Handles Check events for the Code C++ Radio Button
        /// </summary>
        private void OnCppFileChecked(object sender, EventArgs e)
        {
            if (_cppFileRadioButton.Checked)
            {
                _wizardOptions.Code = CodeGenOption.CppFile;
                SyncUiState();
            }
        }

        /// <summary>
        /// Handles Check events for the Code C Radio Button
        /// </summary>
        private void OnCFileChecked(object sender, EventArgs e)
        {
            if (_cFileRadioButton.Checked)
            {
                _wizardOptions.Code = CodeGenOption.CFile;
                SyncUiState();
            }
        }

        /// <summary>
        /// Handles Check events for the Code No Source File Radio Button.
        /// </summary>
        private void OnNoSourceChecked(object sender, EventArgs e)
        {
            if (_noSourceRadioButton.Checked)
            {
                _wizardOptions.Code = CodeGenOption.None;
                SyncUiState();
            }
        }

        #endregion

    } // CviProjectWizardStepControl
} // NationalInstruments.Cvi.VS2008
