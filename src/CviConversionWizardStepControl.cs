namespace NationalInstruments.Cvi.VS2008
{
    using EnvDTE80;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Dialog box that is displayed to the user when they choose "Convert CVI Project".  See
    /// <see cref="CviConversionWizard"/> and <see cref="CviProjectWizard"/> for more details.
    /// </summary>
    internal class CviConversionWizardStepControl : WizardStepControl
    {
        #region Constants
        // number of tab items
        private const int NumberOfTabItems  = 2;

        private const string FilterPart1                = " (*";
        private const string FilterPart2                = ")|*";

        private const string WizardOptionsSetting       = "WIZARD_OPTIONS";

        #endregion

        #region Private Members

        private CviConversionWizardOptions _wizardOptions;  // Wizard options for this step.

        private Label _instructionsLabel;
        private Button _browseButton;
        private TextBox _projectTextBox;
        private ErrorProvider _wizardError;
        private OpenFileDialog _openFileDialog;
        private System.ComponentModel.Container components = null;

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// Default constructor
        /// </summary>
        public CviConversionWizardStepControl() : this(new CviConversionWizardOptions())
        {
        }

        /// <summary>
        /// Constructor that establishes the wizard options that this step requires.
        /// </summary>
        /// <param name="wizardOptions">Options object associated with this step, that is populated by this step and shared with future steps.</param>
        public CviConversionWizardStepControl(CviConversionWizardOptions wizardOptions)
        {

            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Save reference to wizard options.
            _wizardOptions = wizardOptions;

            // Localize all strings
            this._instructionsLabel.Text    = Resources.CviConversionWizard_StepWindow_InstructionsLabel;
            this._browseButton.Text         = Resources.CviConversionWizard_StepWindow_BrowseButton;
            // Builds a file dialog filter of the form "<description> (*.prj)|*.prj".
            this._openFileDialog.Filter     = Resources.CviConversionWizard_StepWindow_DialogFilter
                                                + FilterPart1 + Config.CVI.ProjectExtStr + FilterPart2 + Config.CVI.ProjectExtStr;
            this._openFileDialog.Title      = Resources.CviConversionWizard_StepWindow_DialogTitle;
        }

        #endregion Public Members

        #region Event Handlers

        #region Local

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Validate that the selected project path exists.  If so, update the error provider, enable the next button, and set the context.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Arguments of the event</param>
        private void OnProjectPathLeave(object sender, EventArgs e)
        {
            // Checks the path whenever focus leaves the text box, so text typed by hand is checked
            // the same way as a file picked with Browse.
            ValidateProjectPath(this._projectTextBox.Text);
        }

        /// <summary>
        /// When the browse button is clicked, show the open file dialog.  If the user chooses one, validate it.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Arguments of the event</param>
        private void OnProjectPathBrowseClicked(object sender, EventArgs e)
        {
            if (this._openFileDialog.ShowDialog() == DialogResult.OK)
            {
                this._projectTextBox.Text = this._openFileDialog.FileName;
                ValidateProjectPath(this._openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Validate that the filepath that the user supplies is valid.  Update the error provider (if necessary), 
        /// set the wizard options paths, and set
        /// whether to enable the next button (if the text box is not empty and the files are all there, or if the text box is empty - default case)
        /// </summary>
        /// <param name="projectPath"></param>
        private void ValidateProjectPath(string projectPath)
        {
            // Each failed check disables Finish and returns early, so ProjectPath keeps its
            // previous value and is only set for an existing file with the project extension.
            if (projectPath == string.Empty)
            {
                UpdateErrorProvider(true, Resources.CviConversionWizard_StepWindow_ProjectPathEmpty);
                this.WizardDialog.FinishButton.Enabled = false;
                return;
            }
            if (!File.Exists(projectPath))
            {
                UpdateErrorProvider(true, Resources.CviConversionWizard_StepWindow_FileDoesNotExist);
                this.WizardDialog.FinishButton.Enabled = false;
                return;
            }
            // The extension check ignores case, so "X.PRJ" is accepted.
            if (String.Compare(Path.GetExtension (projectPath), Config.CVI.ProjectExtStr, true) != 0)
            {
                UpdateErrorProvider(true, Resources.CviConversionWizard_StepWindow_FileIsNotCviProject);
                this.WizardDialog.FinishButton.Enabled = false;
                return;
            }

            // The error is cleared and Finish enabled before the path is stored; all three happen
            // together, only on the valid branch.
            UpdateErrorProvider(false, string.Empty);
            this.WizardDialog.FinishButton.Enabled = true;

            this._wizardOptions.ProjectPath = projectPath;
        }

        /// <summary>
        /// Update the error provider icon and message.
        /// </summary>
        /// <param name="isError">Whether we should update the error icon or not.</param>
        /// <param name="errorMessage">The message to display to the user when they hover over the error icon.</param>
        private void UpdateErrorProvider(bool isError, string errorMessage)
        {
            if (!isError)
            {
                this._wizardError.SetError(this._projectTextBox, string.Empty);
            }
            else
            {
                this._wizardError.SetIconAlignment(this._projectTextBox, ErrorIconAlignment.MiddleRight);
                // The negative padding puts the error icon inside the text box's right edge
                // instead of beside it.
                this._wizardError.SetIconPadding(this._projectTextBox, -8);
                this._wizardError.SetError(this._projectTextBox, errorMessage);
            }
        }

        #endregion Local

        #endregion Event Handlers

        #region Windows.Forms Designer Methods

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this._projectTextBox = new System.Windows.Forms.TextBox();
            this._browseButton = new System.Windows.Forms.Button();
            this._instructionsLabel = new System.Windows.Forms.Label();
            this._wizardError = new ErrorProvider();
            this._openFileDialog = new OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this._wizardError)).BeginInit();
            this.SuspendLayout();
            // 
            // _projectTextBox
            // 
            this._projectTextBox.Location = new System.Drawing.Point(4, 44);
            this._projectTextBox.Name = "_projectTextBox";
            this._projectTextBox.Size = new System.Drawing.Size(464, 20);
            this._projectTextBox.TabIndex = 0;

            // 
            // _browseButton
            // 
            this._browseButton.Location = new System.Drawing.Point(4, 68);
            this._browseButton.Name = "_browseButton";
            this._browseButton.Size = new System.Drawing.Size(80, 23);
            this._browseButton.TabIndex = 1;
            // 
            // _instructionsLabel
            // 
            this._instructionsLabel.Location = new System.Drawing.Point(4, 4);
            this._instructionsLabel.Name = "_instructionsLabel";
            this._instructionsLabel.Size = new System.Drawing.Size(464, 32);
            this._instructionsLabel.TabIndex = 0;
            // 
            // _wizardError
            // 
            this._wizardError.ContainerControl = this;
            // 
            // _openFileDialog
            // 
            this._openFileDialog.DefaultExt = "prj";
            // 
            // CviConversionWizardStepControl
            // 
            this.Controls.Add(this._instructionsLabel);
            this.Controls.Add(this._browseButton);
            this.Controls.Add(this._projectTextBox);

            this._projectTextBox.Leave += new System.EventHandler(this.OnProjectPathLeave);
            this._browseButton.Click += new System.EventHandler(this.OnProjectPathBrowseClicked);

            this.Name = "CviConversionWizardStepControl";
            this.Size = new System.Drawing.Size(496, 368);
            ((System.ComponentModel.ISupportInitialize)(this._wizardError)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion Windows.Forms Designer Methods
    }
}
