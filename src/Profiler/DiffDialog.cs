/*
 * Collects the options for a diff run and passes them to the owning profiler form's Diff method
 * when OK is pressed. The options are whether differing operations move to unique threads, and
 * whether to mark them and with which color. The chosen color is kept in a static field, so it is
 * the preset for every later instance in the same process. Load copies it onto the color button,
 * whose background is the only place the current choice is held while the dialog is open.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Profiler;
using NationalInstruments.TestStand.Utility;

namespace Profiler
{
	internal class DiffDialog : Form
	{
		ProfilerForm mProfilerForm;
		Engine mEngine;
		static Color sDefaultMarkColor = Color.Beige;

		IContainer components;
		CheckBox moveToUniqueThreadsCheckBox;
		RadioButton doNotMarkRadioButton;
		RadioButton markWithColorRadioButton;
		Button colorButton;
		Label moveOperationExplanationLabel;
		Button cancelButton;
		Button okButton;
		ColorDialog colorDialog1;

		public DiffDialog(ProfilerForm profilerForm)
		{
			mProfilerForm = profilerForm;
			InitializeComponent();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			int matches, modified;
			// Stays null when "do not mark" is selected, which is how Diff is told to color
			// nothing.
			Color? markColor = null;
			if (markWithColorRadioButton.Checked)
			{
				sDefaultMarkColor = colorButton.BackColor;
				markColor = sDefaultMarkColor;
			}

			// The dialog is closed before the diff runs, and the result message is shown with the
			// profiler form as its owner.
			Close();

			if (mProfilerForm.Diff(
				moveToUniqueThreadsCheckBox.Checked, markColor,
				out matches, out modified))
			{
				this.Visible = false;

				string message = mProfilerForm.GetResourceString("DIFF_RESULTS");
				// Fills the localized template: %1 gets the match count and %2 the modified count.
				message = message.Replace("%1", matches.ToString());
				message = message.Replace("%2", modified.ToString());

				MessageBox.Show(mProfilerForm, message, mProfilerForm.GetResourceString("PLEASE_NOTE"));
			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void DiffDialog_Load(object sender, EventArgs e)
		{
			mEngine = new Engine();
			Localizer loc = new Localizer(mEngine, null);
			loc.LocalizeForm(this, "PROFILER_DIFF_DIALOG", false);

			colorButton.BackColor = sDefaultMarkColor;
			UpdateDimming();
		}

		private void colorButton_Click(object sender, EventArgs e)
		{
			if (colorDialog1.ShowDialog() == DialogResult.OK)
			{
				colorButton.BackColor = colorDialog1.Color;
			}
		}

		private void UpdateDimming()
		{
			colorButton.Enabled = markWithColorRadioButton.Checked;
		}

		private void markWithColorRadioButton_Click(object sender, EventArgs e)
		{
			UpdateDimming();
		}

		private void doNotMarkRadioButton_Click(object sender, EventArgs e)
		{
			UpdateDimming();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.moveToUniqueThreadsCheckBox = new System.Windows.Forms.CheckBox();
			this.doNotMarkRadioButton = new System.Windows.Forms.RadioButton();
			this.markWithColorRadioButton = new System.Windows.Forms.RadioButton();
			this.colorButton = new System.Windows.Forms.Button();
			this.moveOperationExplanationLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.SuspendLayout();
			// 
			// moveToUniqueThreadsCheckBox
			// 
			this.moveToUniqueThreadsCheckBox.AutoSize = true;
			this.moveToUniqueThreadsCheckBox.Location = new System.Drawing.Point(15, 151);
			this.moveToUniqueThreadsCheckBox.Name = "moveToUniqueThreadsCheckBox";
			this.moveToUniqueThreadsCheckBox.Size = new System.Drawing.Size(264, 17);
			this.moveToUniqueThreadsCheckBox.TabIndex = 18;
			this.moveToUniqueThreadsCheckBox.Text = "MOVE_DIFFERENCES_TO_UNIQUE_THREADS";
			this.moveToUniqueThreadsCheckBox.UseVisualStyleBackColor = true;
			// 
			// doNotMarkRadioButton
			// 
			this.doNotMarkRadioButton.AutoSize = true;
			this.doNotMarkRadioButton.Location = new System.Drawing.Point(15, 102);
			this.doNotMarkRadioButton.Name = "doNotMarkRadioButton";
			this.doNotMarkRadioButton.Size = new System.Drawing.Size(107, 17);
			this.doNotMarkRadioButton.TabIndex = 16;
			this.doNotMarkRadioButton.Text = "DO_NOT_MARK";
			this.doNotMarkRadioButton.UseVisualStyleBackColor = true;
			this.doNotMarkRadioButton.Click += new System.EventHandler(this.doNotMarkRadioButton_Click);
			// 
			// markWithColorRadioButton
			// 
			this.markWithColorRadioButton.AutoSize = true;
			this.markWithColorRadioButton.Checked = true;
			this.markWithColorRadioButton.Location = new System.Drawing.Point(15, 78);
			this.markWithColorRadioButton.Name = "markWithColorRadioButton";
			this.markWithColorRadioButton.Size = new System.Drawing.Size(269, 17);
			this.markWithColorRadioButton.TabIndex = 14;
			this.markWithColorRadioButton.TabStop = true;
			this.markWithColorRadioButton.Text = "MARK_REDUCED_OPERATIONS_WITH_COLOR";
			this.markWithColorRadioButton.UseVisualStyleBackColor = true;
			this.markWithColorRadioButton.Click += new System.EventHandler(this.markWithColorRadioButton_Click);
			// 
			// colorButton
			// 
			this.colorButton.Location = new System.Drawing.Point(286, 78);
			this.colorButton.Name = "colorButton";
			this.colorButton.Size = new System.Drawing.Size(120, 23);
			this.colorButton.TabIndex = 15;
			this.colorButton.UseVisualStyleBackColor = true;
			this.colorButton.Click += new System.EventHandler(this.colorButton_Click);
			// 
			// moveOperationExplanationLabel
			// 
			this.moveOperationExplanationLabel.Location = new System.Drawing.Point(15, 17);
			this.moveOperationExplanationLabel.Name = "moveOperationExplanationLabel";
			this.moveOperationExplanationLabel.Size = new System.Drawing.Size(388, 58);
			this.moveOperationExplanationLabel.TabIndex = 17;
			this.moveOperationExplanationLabel.Text = "DIFF_OPERATION_EXPLANATION";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(331, 188);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 13;
			this.cancelButton.Text = "CANCEL";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(235, 188);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 12;
			this.okButton.Text = "ok";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// DiffDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(415, 224);
			this.Controls.Add(this.moveToUniqueThreadsCheckBox);
			this.Controls.Add(this.doNotMarkRadioButton);
			this.Controls.Add(this.markWithColorRadioButton);
			this.Controls.Add(this.colorButton);
			this.Controls.Add(this.moveOperationExplanationLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DiffDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DIFF_DIALOG_TITLE";
			this.Load += new System.EventHandler(this.DiffDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
