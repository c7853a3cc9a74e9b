/*
 * Shows a list of WizardStep objects one at a time inside a single modal form and reports the
 * outcome as an EnvDTE wizardResult. _currentStepPos tracks the visible step. Every move first
 * calls SaveWizardSettings on the step being left, then SelectStep loads the new step's title,
 * description and control into the step panel. On the last step Next is disabled and Finish
 * becomes the accept button. Pressing Back on the first step closes the form with
 * wizardResultBackOut. The ShowDialog overloads return _result instead of a DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using EnvDTE;

namespace NationalInstruments.Cvi.VS2008
{
    public class WizardDialog : System.Windows.Forms.Form
    {
        List<WizardStep> _wizardSteps;
        /// <summary>
        /// Only OnFinish and OnBack change this from Cancel, so closing the form any other way,
        /// such as from the title bar, reports a cancelled wizard.
        /// </summary>
        wizardResult _result = EnvDTE.wizardResult.wizardResultCancel;
        /// <summary>
        /// Index into _wizardSteps of the step on screen. OnBack can briefly drive it to -1, just
        /// before the form closes.
        /// </summary>
        int _currentStepPos = 0;

        #region Control members

        protected System.Windows.Forms.Button _nextButton;
        protected System.Windows.Forms.Button _helpButton;
        protected System.Windows.Forms.Button _backButton;
        protected System.Windows.Forms.Button _finishButton;
        protected System.Windows.Forms.Button _cancelButton;
        protected System.Windows.Forms.Label _wizardDescription;
        protected System.Windows.Forms.Label _wizardTitle;
        private System.Windows.Forms.PictureBox _wizardBanner;
        private GroupBox groupBox1;
        private Panel _wizardStepPanel;
        private System.ComponentModel.Container components = null;

        #endregion

        #region Construction

        /// <summary>
        /// The list is kept by reference and is read only when the form loads, so steps added to it
        /// before then are still shown.
        /// </summary>
        public WizardDialog(string dlgTitle, List<WizardStep> wizardSteps)
        {
            InitializeComponent();
            _wizardSteps = wizardSteps;
            Text = dlgTitle;
        }

        #endregion

        #region Implementation

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Read-only property to get at the Next button.
        /// </summary>
        public Button NextButton
        {
            get { return _nextButton; }
        }

        /// <summary>
        /// Read-only property to get at the Back button.
        /// </summary>
        public Button BackButton
        {
            get { return _backButton; }
        }

        /// <summary>
        /// Read-only property to get at the Help button.
        /// </summary>
        public Button HelpButton
        {
            get { return _helpButton; }
        }

        /// <summary>
        /// Read-only property to get at the Finish button.
        /// </summary>
        public Button FinishButton
        {
            get { return _finishButton; }
        }

        /// <summary>
        /// Read-only property to get at the Cancel button.
        /// </summary>
        public Button CancelButton
        {
            get { return _cancelButton; }
        }

        /// <summary>
        /// Read-only property to get at the wizard description label control.
        /// </summary>
        public Label WizardDescription
        {
            get { return _wizardDescription; }
        }

        /// <summary>
        /// This overrides (hides) the ShowDialog() method of the framework form object
        /// because you need to always return a wizardResult value from the wizard
        /// form.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public wizardResult ShowDialog(IWin32Window parent)
        {
            // The DialogResult from the base form is discarded. The caller gets whatever the
            // button handlers stored in _result.
            base.ShowDialog(parent);
            return _result;
        }

        public wizardResult ShowDialog()
        {
            base.ShowDialog();
            return _result;
        }

        // **********************************************************************
        // Internal methods
        // **********************************************************************

        #region Win control notifications

        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            OnCancel();
        }

        private void finishButton_Click(object sender, System.EventArgs e)
        {
            OnFinish();
        }

        private void backButton_Click(object sender, System.EventArgs e)
        {
            OnBack();
        }

        private void nextButton_Click(object sender, System.EventArgs e)
        {
            OnNext();
        }

        private void helpButton_Click(object sender, System.EventArgs e)
        {
            OnHelp();
        }

        #endregion

        #region Button handlers

        public void OnCancel()
        {
            // Cancel still saves the current step's settings, just as Finish does; only the
            // reported result differs.
            _wizardSteps[_currentStepPos].SaveWizardSettings();
            _result = wizardResult.wizardResultCancel;
            Close();
        }

        public void OnFinish()
        {
            _wizardSteps[_currentStepPos].SaveWizardSettings();
            _result = wizardResult.wizardResultSuccess;
            Close();
        }

        /// <summary>
        /// The step's WizardDialog is set before BeforeShow so the step can reach this form's
        /// buttons there. The panel is cleared before adding, so it only ever holds the current
        /// step's control.
        /// </summary>
        private void SelectStep(int pos)
        {
            _wizardTitle.Text = _wizardSteps[pos].Title;
            _wizardDescription.Text = _wizardSteps[pos].Description;
            _wizardSteps[pos].WizardDialog = this;
            _wizardSteps[pos].BeforeShow();
            _wizardStepPanel.Controls.Clear();
            _wizardStepPanel.Controls.Add(_wizardSteps[pos].Control);
            _wizardSteps[pos].Control.Dock = DockStyle.Fill;
        }

        public void OnNext()
        {
            // The post-increment saves the step being left and then advances. For example, with 3
            // steps at position 0, step 0 is saved and step 1 is shown; 1 is not 2, so Next stays
            // enabled.
            _wizardSteps[_currentStepPos++].SaveWizardSettings();
            SelectStep(_currentStepPos);

            // Is it time to do the finish button yet?
            if (_currentStepPos == (_wizardSteps.Count - 1))
            {
                _nextButton.Enabled = false;
                this.AcceptButton = _finishButton;
            }
        }

        public void OnBack()
        {
            // The post-decrement saves the step being left. At position 0 this saves step 0 and
            // leaves the index at -1, which triggers the back-out branch.
            _wizardSteps[_currentStepPos--].SaveWizardSettings();

            // Are they backing out of our wizard?
            if (_currentStepPos == -1)
            {
                // Notify the VS IDE they are backing out of our wizard
                _result = wizardResult.wizardResultBackOut;
                Close();
            }
            else
            {
                SelectStep(_currentStepPos);
                // Moving back always leaves the last step, so Next is re-enabled and becomes the
                // accept button again in place of Finish.
                _nextButton.Enabled = true;
                this.AcceptButton = _nextButton;
            }
        }

        public void OnHelp()
        {
            _wizardSteps[_currentStepPos].OnHelp();
        }

        /// <summary>
        /// Returns true if they want the default processing function called
        /// to handle it.  Returns false if your function handles it.
        /// </summary>
        /// <param name="keyCode"></param>
        /// <returns></returns>
        public bool OnKeyDown(Keys keyCode)
        {
            // Escape cancels, and Return either finishes (on the last step) or advances; both
            // branches fall through to return false after acting. Only F1 returns true.
            if (keyCode == Keys.Escape)
            {
                OnCancel();
            }
            else if (keyCode == System.Windows.Forms.Keys.F1)
            {
                OnHelp();
                return true;
            }
            else if (keyCode == Keys.Return)
            {
                if (_currentStepPos == (_wizardSteps.Count - 1))
                {
                    OnFinish();
                }
                else
                {
                    OnNext();
                }
            }
            return false;
        }        

        #endregion

        #endregion

        /// <summary>
        /// With an empty step list, no step is selected and the buttons keep their designer state.
        /// </summary>
        private void WizardDialog_Load(object sender, System.EventArgs e)
        {
            if (_wizardSteps.Count < 1)
            {
                // Nothing to do - applications must add one or more wizard steps
                // to have a real wizard-like UI.
                return;
            }

            SelectStep(_currentStepPos);
            this.AcceptButton = _nextButton;

            // Is it time to do the finish button yet?
            if (_currentStepPos == (_wizardSteps.Count - 1))
            {
                // For a one-step wizard the first step is also the last, so Next is disabled from
                // the start.
                _nextButton.Enabled = false;
                this.AcceptButton = _finishButton;
            }
        }
        /// <summary>
        /// Builds the designer layout and wires each button's Click to its handler. The Cancel
        /// button also carries DialogResult.Cancel, so clicking it closes the modal form after
        /// OnCancel runs.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardDialog));
            this._nextButton = new System.Windows.Forms.Button();
            this._helpButton = new System.Windows.Forms.Button();
            this._backButton = new System.Windows.Forms.Button();
            this._finishButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._wizardDescription = new System.Windows.Forms.Label();
            this._wizardTitle = new System.Windows.Forms.Label();
            this._wizardBanner = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._wizardStepPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this._wizardBanner)).BeginInit();
            this.SuspendLayout();
            // 
            // _nextButton
            // 
            this._nextButton.Location = new System.Drawing.Point(364, 370);
            this._nextButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 3);
            this._nextButton.Name = "_nextButton";
            this._nextButton.Size = new System.Drawing.Size(74, 22);
            this._nextButton.TabIndex = 30;
            this._nextButton.Text = "&Next";
            this._nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // _helpButton
            // 
            this._helpButton.Location = new System.Drawing.Point(13, 371);
            this._helpButton.Name = "_helpButton";
            this._helpButton.Size = new System.Drawing.Size(74, 23);
            this._helpButton.TabIndex = 28;
            this._helpButton.Text = "&Help";
            this._helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // _backButton
            // 
            this._backButton.Location = new System.Drawing.Point(283, 370);
            this._backButton.Name = "_backButton";
            this._backButton.Size = new System.Drawing.Size(74, 23);
            this._backButton.TabIndex = 29;
            this._backButton.Text = "&Previous";
            this._backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // _finishButton
            // 
            this._finishButton.Location = new System.Drawing.Point(445, 370);
            this._finishButton.Margin = new System.Windows.Forms.Padding(3, 3, 1, 3);
            this._finishButton.Name = "_finishButton";
            this._finishButton.Size = new System.Drawing.Size(74, 23);
            this._finishButton.TabIndex = 31;
            this._finishButton.Text = "&Finish";
            this._finishButton.Click += new System.EventHandler(this.finishButton_Click);
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(523, 370);
            this._cancelButton.Margin = new System.Windows.Forms.Padding(2, 3, 3, 3);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(74, 23);
            this._cancelButton.TabIndex = 32;
            this._cancelButton.Text = "&Cancel";
            this._cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // _wizardDescription
            // 
            this._wizardDescription.BackColor = System.Drawing.Color.White;
            this._wizardDescription.Location = new System.Drawing.Point(14, 37);
            this._wizardDescription.Name = "_wizardDescription";
            this._wizardDescription.Size = new System.Drawing.Size(429, 36);
            this._wizardDescription.TabIndex = 36;
            // 
            // _wizardTitle
            // 
            this._wizardTitle.BackColor = System.Drawing.Color.White;
            this._wizardTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Bold))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._wizardTitle.Location = new System.Drawing.Point(13, 13);
            this._wizardTitle.Name = "_wizardTitle";
            this._wizardTitle.Size = new System.Drawing.Size(368, 24);
            this._wizardTitle.TabIndex = 35;
            // 
            // _wizardBanner
            // 
            this._wizardBanner.Image = ((System.Drawing.Image)(resources.GetObject("_wizardBanner.Image")));
            this._wizardBanner.Location = new System.Drawing.Point(0, 0);
            this._wizardBanner.Name = "_wizardBanner";
            this._wizardBanner.Size = new System.Drawing.Size(609, 77);
            this._wizardBanner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this._wizardBanner.TabIndex = 34;
            this._wizardBanner.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Location = new System.Drawing.Point(13, 362);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(584, 3);
            this.groupBox1.TabIndex = 37;
            this.groupBox1.TabStop = false;
            // 
            // _wizardStepPanel
            // 
            this._wizardStepPanel.Location = new System.Drawing.Point(13, 88);
            this._wizardStepPanel.Name = "_wizardStepPanel";
            this._wizardStepPanel.Size = new System.Drawing.Size(584, 267);
            this._wizardStepPanel.TabIndex = 37;
            // 
            // WizardDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(609, 405);
            this.Controls.Add(this._wizardStepPanel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._nextButton);
            this.Controls.Add(this._helpButton);
            this.Controls.Add(this._backButton);
            this.Controls.Add(this._finishButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._wizardDescription);
            this.Controls.Add(this._wizardTitle);
            this.Controls.Add(this._wizardBanner);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.WizardDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this._wizardBanner)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
