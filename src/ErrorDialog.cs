/*
 * Shows an exception as a short message with an expandable details area. A CviException shows its
 * own message and Details; any other exception shows a generic message, with its Message as the
 * details. The form opens collapsed to the message box and the Details button toggles the height
 * to include the group box.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace NationalInstruments.Cvi.VS2008
{
	/// <summary>
	/// Shows an error message with optional details and stack trace.
	/// </summary>
	internal class ErrorDialog : System.Windows.Forms.Form
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button _detailsButton;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.TextBox _stackTraceTextBox;
		private System.Windows.Forms.TextBox _detailsTextBox;
		private System.Windows.Forms.TextBox _errorMessageTextBox;
		private System.Windows.Forms.GroupBox _detailsGroupBox;
		private System.Windows.Forms.Label _stackTraceLabel;
		/// <summary>
		/// Tracks whether the dialog is currently expanded, which _details_Click toggles.
		/// </summary>
		private bool _detailsShown;
      
		public ErrorDialog(System.Exception exception)
		{         
			InitializeComponent();

			if (exception is CviException)
			{
				CviException cviException = exception as CviException;
				_errorMessageTextBox.Text = exception.Message;
				_detailsTextBox.Text = cviException.Details;
				_stackTraceTextBox.Text = exception.StackTrace;
			}
			else
			{
				_errorMessageTextBox.Text = Resources.UnExpectedError;
				_detailsTextBox.Text = exception.Message;
				_stackTraceTextBox.Text = exception.StackTrace;
			}

			// With no stack trace, the box and label are hidden, and _details_Click later shrinks
			// the group box to fit the details alone.
			if (_stackTraceTextBox.Text.Length == 0)
			{
				_stackTraceTextBox.Visible = false;
				_stackTraceLabel.Visible = false;
			}

			if (_detailsTextBox.Text.Length == 0 && _stackTraceTextBox.Text.Length == 0)
			{
				_detailsButton.Visible = false;
			}

			// The placeholder is filled only after the visibility checks, so those checks see the
			// real empty text.
			if (_detailsTextBox.Text.Length == 0)
			{
				_detailsTextBox.Text = Resources.NoMoreInformation;
			}

			SetDialogHeight(_errorMessageTextBox);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        void InitializeComponent()
        {
            this._detailsButton = new System.Windows.Forms.Button();
            this._detailsGroupBox = new System.Windows.Forms.GroupBox();
            this._stackTraceLabel = new System.Windows.Forms.Label();
            this._detailsTextBox = new System.Windows.Forms.TextBox();
            this._stackTraceTextBox = new System.Windows.Forms.TextBox();
            this._okButton = new System.Windows.Forms.Button();
            this._errorMessageTextBox = new System.Windows.Forms.TextBox();
            this._detailsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _detailsButton
            // 
            this._detailsButton.Location = new System.Drawing.Point(325, 56);
            this._detailsButton.Name = "_detailsButton";
            this._detailsButton.Size = new System.Drawing.Size(75, 23);
            this._detailsButton.TabIndex = 1;
            this._detailsButton.Text = "Details";
            this._detailsButton.Click += new System.EventHandler(this._details_Click);
            // 
            // _detailsGroupBox
            // 
            this._detailsGroupBox.Controls.Add(this._stackTraceLabel);
            this._detailsGroupBox.Controls.Add(this._detailsTextBox);
            this._detailsGroupBox.Controls.Add(this._stackTraceTextBox);
            this._detailsGroupBox.Location = new System.Drawing.Point(16, 96);
            this._detailsGroupBox.Name = "_detailsGroupBox";
            this._detailsGroupBox.Size = new System.Drawing.Size(384, 264);
            this._detailsGroupBox.TabIndex = 2;
            this._detailsGroupBox.TabStop = false;
            this._detailsGroupBox.Text = "Details";
            // 
            // _stackTraceLabel
            // 
            this._stackTraceLabel.Location = new System.Drawing.Point(7, 88);
            this._stackTraceLabel.Name = "_stackTraceLabel";
            this._stackTraceLabel.Size = new System.Drawing.Size(81, 16);
            this._stackTraceLabel.TabIndex = 4;
            this._stackTraceLabel.Text = "Stack Trace:";
            // 
            // _detailsTextBox
            // 
            this._detailsTextBox.AcceptsReturn = true;
            this._detailsTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._detailsTextBox.Location = new System.Drawing.Point(8, 16);
            this._detailsTextBox.Multiline = true;
            this._detailsTextBox.Name = "_detailsTextBox";
            this._detailsTextBox.ReadOnly = true;
            this._detailsTextBox.Size = new System.Drawing.Size(368, 56);
            this._detailsTextBox.TabIndex = 3;
            this._detailsTextBox.Text = "_detailsTextBox";
            // 
            // _stackTraceTextBox
            // 
            this._stackTraceTextBox.AcceptsReturn = true;
            this._stackTraceTextBox.Location = new System.Drawing.Point(7, 104);
            this._stackTraceTextBox.Multiline = true;
            this._stackTraceTextBox.Name = "_stackTraceTextBox";
            this._stackTraceTextBox.ReadOnly = true;
            this._stackTraceTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._stackTraceTextBox.Size = new System.Drawing.Size(369, 144);
            this._stackTraceTextBox.TabIndex = 2;
            this._stackTraceTextBox.Text = "_stackTraceTextBox";
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(325, 16);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 3;
            this._okButton.Text = "OK";
            // 
            // _errorMessageTextBox
            // 
            this._errorMessageTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._errorMessageTextBox.Location = new System.Drawing.Point(16, 16);
            this._errorMessageTextBox.Multiline = true;
            this._errorMessageTextBox.Name = "_errorMessageTextBox";
            this._errorMessageTextBox.ReadOnly = true;
            this._errorMessageTextBox.Size = new System.Drawing.Size(296, 64);
            this._errorMessageTextBox.TabIndex = 4;
            this._errorMessageTextBox.Text = "_errorMessageTextBox";
            // 
            // ErrorDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(418, 371);
            this.ControlBox = false;
            this.Controls.Add(this._errorMessageTextBox);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._detailsGroupBox);
            this.Controls.Add(this._detailsButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "LabWindows/CVI";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ErrorDialog_Load);
            this._detailsGroupBox.ResumeLayout(false);
            this._detailsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

		private void _details_Click(object sender, EventArgs e)
		{
			if (!_detailsShown)
			{
				if (!_stackTraceTextBox.Visible)
				{
					// Shrinks the group to the details box plus equal margins: 56 + 16 × 2 = 88.
					_detailsGroupBox.Height = _detailsTextBox.Size.Height + _detailsTextBox.Location.Y * 2;
				}
				SetDialogHeight(_detailsGroupBox);
				_detailsShown = true;
			}
			else
			{
				SetDialogHeight(_errorMessageTextBox);
				_detailsShown = false;
			}
		}

		private void SetDialogHeight(Control control)
		{
			// The height is the control's bottom edge plus a margin equal to the message box's
			// top. Collapsed: 16 + 64 + 16 = 96. Expanded: 96 + 264 + 16 = 376.
			int clientHeight = _errorMessageTextBox.Location.Y + control.Size.Height + control.Location.Y;
			ClientSize = new Size(ClientSize.Width, clientHeight);
		}

		private void ErrorDialog_Load(object sender, EventArgs e)
		{
		}
	} // class ErrorDialog
} // namespace NationalInstruments.Cvi.VS2008
