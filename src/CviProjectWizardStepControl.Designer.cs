namespace NationalInstruments.Cvi.VS2008
{
	partial class CviProjectWizardStepControl
	{
		/// <summary>
		/// Each Panel is its own radio group, so selecting a button only clears the other buttons
		/// in the same panel.
		/// </summary>
		private System.Windows.Forms.Panel _targetPanel;
		private System.Windows.Forms.Label _targetLabel;
		private System.Windows.Forms.RadioButton _win32ExeRadioButton;
		private System.Windows.Forms.RadioButton _win32DllRadioButton;
		private System.Windows.Forms.RadioButton _win32LibRadioButton;
		private System.Windows.Forms.Panel _rtSupportPanel;
		private System.Windows.Forms.Label _rtSupportLabel;
		private System.Windows.Forms.RadioButton _fullRtSupportRadioButton;
		private System.Windows.Forms.RadioButton _instrDriverRtSupportRadioButton;
		private System.Windows.Forms.Panel _codeGenPanel;
		private System.Windows.Forms.Label _codeGenLabel;
		private System.Windows.Forms.RadioButton _cppFileRadioButton;
		private System.Windows.Forms.RadioButton _cFileRadioButton;
		private System.Windows.Forms.RadioButton _noSourceRadioButton;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this._rtSupportPanel = new System.Windows.Forms.Panel();
			this._instrDriverRtSupportRadioButton = new System.Windows.Forms.RadioButton();
			this._fullRtSupportRadioButton = new System.Windows.Forms.RadioButton();
			this._rtSupportLabel = new System.Windows.Forms.Label();
			this._codeGenPanel = new System.Windows.Forms.Panel();
			this._noSourceRadioButton = new System.Windows.Forms.RadioButton();
			this._cFileRadioButton = new System.Windows.Forms.RadioButton();
			this._cppFileRadioButton = new System.Windows.Forms.RadioButton();
			this._codeGenLabel = new System.Windows.Forms.Label();
			this._targetPanel = new System.Windows.Forms.Panel();
			this._win32LibRadioButton = new System.Windows.Forms.RadioButton();
			this._win32DllRadioButton = new System.Windows.Forms.RadioButton();
			this._win32ExeRadioButton = new System.Windows.Forms.RadioButton();
			this._targetLabel = new System.Windows.Forms.Label();
			this._rtSupportPanel.SuspendLayout();
			this._codeGenPanel.SuspendLayout();
			this._targetPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _rtSupportPanel
			// 
			this._rtSupportPanel.Controls.Add(this._instrDriverRtSupportRadioButton);
			this._rtSupportPanel.Controls.Add(this._fullRtSupportRadioButton);
			this._rtSupportPanel.Controls.Add(this._rtSupportLabel);
			this._rtSupportPanel.Location = new System.Drawing.Point(244, 4);
			this._rtSupportPanel.Name = "_rtSupportPanel";
			this._rtSupportPanel.Size = new System.Drawing.Size(232, 104);
			this._rtSupportPanel.TabIndex = 1;
			// 
			// _instrDriverRtSupportRadioButton
			// 
			this._instrDriverRtSupportRadioButton.Location = new System.Drawing.Point(24, 56);
			this._instrDriverRtSupportRadioButton.Name = "_instrDriverRtSupportRadioButton";
			this._instrDriverRtSupportRadioButton.Size = new System.Drawing.Size(200, 19);
			this._instrDriverRtSupportRadioButton.TabIndex = 1;
			this._instrDriverRtSupportRadioButton.TabStop = true;
			// 
			// _fullRtSupportRadioButton
			// 
			this._fullRtSupportRadioButton.Location = new System.Drawing.Point(24, 32);
			this._fullRtSupportRadioButton.Name = "_fullRtSupportRadioButton";
			this._fullRtSupportRadioButton.Size = new System.Drawing.Size(200, 19);
			this._fullRtSupportRadioButton.TabIndex = 0;
			this._fullRtSupportRadioButton.TabStop = true;
			// 
			// _rtSupportLabel
			// 
			this._rtSupportLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._rtSupportLabel.Location = new System.Drawing.Point(8, 8);
			this._rtSupportLabel.Name = "_rtSupportLabel";
			this._rtSupportLabel.Size = new System.Drawing.Size(216, 16);
			this._rtSupportLabel.TabIndex = 0;
			// 
			// _codeGenPanel
			// 
			this._codeGenPanel.Controls.Add(this._noSourceRadioButton);
			this._codeGenPanel.Controls.Add(this._cFileRadioButton);
			this._codeGenPanel.Controls.Add(this._cppFileRadioButton);
			this._codeGenPanel.Controls.Add(this._codeGenLabel);
			this._codeGenPanel.Location = new System.Drawing.Point(4, 124);
			this._codeGenPanel.Name = "_codeGenPanel";
			this._codeGenPanel.Size = new System.Drawing.Size(232, 104);
			this._codeGenPanel.TabIndex = 2;
			// 
			// _noSourceRadioButton
			// 
			this._noSourceRadioButton.Location = new System.Drawing.Point(24, 80);
			this._noSourceRadioButton.Name = "_noSourceRadioButton";
			this._noSourceRadioButton.Size = new System.Drawing.Size(200, 19);
			this._noSourceRadioButton.TabIndex = 2;
			this._noSourceRadioButton.TabStop = true;
			// 
			// _cFileRadioButton
			// 
			this._cFileRadioButton.Location = new System.Drawing.Point(24, 56);
			this._cFileRadioButton.Name = "_cFileRadioButton";
			this._cFileRadioButton.Size = new System.Drawing.Size(200, 19);
			this._cFileRadioButton.TabIndex = 1;
			this._cFileRadioButton.TabStop = true;
			// 
			// _cppFileRadioButton
			// 
			this._cppFileRadioButton.Location = new System.Drawing.Point(24, 32);
			this._cppFileRadioButton.Name = "_cppFileRadioButton";
			this._cppFileRadioButton.Size = new System.Drawing.Size(200, 19);
			this._cppFileRadioButton.TabIndex = 0;
			this._cppFileRadioButton.TabStop = true;
			// 
			// _codeGenLabel
			// 
			this._codeGenLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._codeGenLabel.Location = new System.Drawing.Point(8, 8);
			this._codeGenLabel.Name = "_codeGenLabel";
			this._codeGenLabel.Size = new System.Drawing.Size(216, 16);
			this._codeGenLabel.TabIndex = 0;
			// 
			// _targetPanel
			// 
			this._targetPanel.Controls.Add(this._win32LibRadioButton);
			this._targetPanel.Controls.Add(this._win32DllRadioButton);
			this._targetPanel.Controls.Add(this._win32ExeRadioButton);
			this._targetPanel.Controls.Add(this._targetLabel);
			this._targetPanel.Location = new System.Drawing.Point(4, 4);
			this._targetPanel.Name = "_targetPanel";
			this._targetPanel.Size = new System.Drawing.Size(232, 104);
			this._targetPanel.TabIndex = 0;
			// 
			// _win32LibRadioButton
			// 
			this._win32LibRadioButton.Location = new System.Drawing.Point(24, 80);
			this._win32LibRadioButton.Name = "_win32LibRadioButton";
			this._win32LibRadioButton.Size = new System.Drawing.Size(216, 19);
			this._win32LibRadioButton.TabIndex = 2;
			this._win32LibRadioButton.TabStop = true;
			// 
			// _win32DllRadioButton
			// 
			this._win32DllRadioButton.Location = new System.Drawing.Point(24, 56);
			this._win32DllRadioButton.Name = "_win32DllRadioButton";
			this._win32DllRadioButton.Size = new System.Drawing.Size(216, 19);
			this._win32DllRadioButton.TabIndex = 1;
			this._win32DllRadioButton.TabStop = true;
			// 
			// _win32ExeRadioButton
			// 
			this._win32ExeRadioButton.Location = new System.Drawing.Point(24, 32);
			this._win32ExeRadioButton.Name = "_win32ExeRadioButton";
			this._win32ExeRadioButton.Size = new System.Drawing.Size(216, 19);
			this._win32ExeRadioButton.TabIndex = 0;
			this._win32ExeRadioButton.TabStop = true;
			// 
			// _targetLabel
			// 
			this._targetLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this._targetLabel.Location = new System.Drawing.Point(8, 8);
			this._targetLabel.Name = "_targetLabel";
			this._targetLabel.Size = new System.Drawing.Size(216, 16);
			this._targetLabel.TabIndex = 0;
			// 
			// CviProjectWizardStepControl
			// 
			this.Controls.Add(this._targetPanel);
			this.Controls.Add(this._rtSupportPanel);
			this.Controls.Add(this._codeGenPanel);
			this.Name = "CviProjectWizardStepControl";
			this.Size = new System.Drawing.Size(496, 379);
			this._rtSupportPanel.ResumeLayout(false);
			this._codeGenPanel.ResumeLayout(false);
			this._targetPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
