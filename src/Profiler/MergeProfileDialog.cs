/*
 * Merges a list of action records into the profiler's current data. It shows the time ranges of
 * both data sets and lets the user pick where the new data goes in time. On OK it tags the records
 * with a mark color or none, optionally moves them to unique threads, and merges them.
 * MergeDialogResult and DisabledDataCollection report the outcome to the caller after closing.
 * Load must fill the position list before OK runs, because OK maps the selected index by that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using NationalInstruments.TestStand.Profiler;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Utility;

namespace Profiler
{
	internal class MergeProfileDialog : Form
	{
		ProfilerForm mProfilerForm;
		Engine mEngine;
		readonly List<ActionRecord> mActionRecordsToMerge;
		static Color sDefaultMarkColor = Color.Fuchsia;

		IContainer components;
		CheckBox moveToUniqueThreadsCheckBox;
		RadioButton doNotMarkRadioButton;
		Button colorButton;
		RadioButton markWithColorRadioButton;
		ColorDialog colorDialog1;
		Button cancelButton;
		Button okButton;
		TextBox mergeExplanationTextBox;
		ComboBox dataPositionComboBox;
		Label dataPositionLabel;

		internal MergeProfileDialog(ProfilerForm profilerForm, List<ActionRecord> actionRecordsToMerge)
		{
			InitializeComponent();

			mProfilerForm = profilerForm;
			mActionRecordsToMerge = actionRecordsToMerge;
			// Starting at Cancel means closing the window any way other than OK reports Cancel.
			MergeDialogResult = MergeDialogResult.Cancel;
			DisabledDataCollection = false;
		}


		public bool DisabledDataCollection { get; private set; }

		private void cancelButton_Click(object sender, EventArgs e)
		{
			MergeDialogResult = MergeDialogResult.Cancel;
			Close();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			MergeDialogResult = MergeDialogResult.Ok;
			// Collection is switched off before merging, and the flag tells the caller that this
			// dialog is the one that did so.
			if (mProfilerForm.DataCollectionEnabled)
			{
				mProfilerForm.DataCollectionEnabled = false;
				DisabledDataCollection = true;
			}

            MergeTimeOptions dataPositionEnum;
            // Indexes follow the order in which Load adds the items: 0 absolute, 1 before, 2
            // after. Anything else, including -1, becomes Overlap.
            if (dataPositionComboBox.SelectedIndex == 0) dataPositionEnum = MergeTimeOptions.Absolute;
            else if (dataPositionComboBox.SelectedIndex == 1) dataPositionEnum = MergeTimeOptions.Before;
            else if (dataPositionComboBox.SelectedIndex == 2) dataPositionEnum = MergeTimeOptions.After;
            else dataPositionEnum = MergeTimeOptions.Overlap;

			if (markWithColorRadioButton.Checked)
			{
				sDefaultMarkColor = colorButton.BackColor;
				foreach (ActionRecord actionRecord in mActionRecordsToMerge)
				{
					actionRecord.Color = sDefaultMarkColor;
				}
			}
			else
			{
				// Records are set to a null color rather than left as they were, so a color they
				// had before does not carry over.
				foreach (ActionRecord actionRecord in mActionRecordsToMerge)
				{
					actionRecord.Color = null;
				}
			}

			if (moveToUniqueThreadsCheckBox.Checked)
			{
				mProfilerForm.ProfilerComponent.UniquifyThreadNamesAndIds(mActionRecordsToMerge);
			}

			mProfilerForm.ProfilerComponent.EventAnalyzer.MergeActionRecords(mActionRecordsToMerge, dataPositionEnum);
            // Operations for the merged records are selected only when the merged action list has
            // no duplicate entry at one time, as HasDuplicateTime defines a duplicate.
            if (!HasDuplicateTime(mProfilerForm.ProfilerComponent.EventAnalyzer.Actions))
            {
                mProfilerForm.ProfilerComponent.SelectOperationsForSpecifiedActions(mActionRecordsToMerge);
            }
			Close();
		}

		/// <summary>
		/// Returns true if two actions with the same Time also share ItemRecord, ProfilerState and
		/// ThreadRecord by ==. It compares actions[i] with each following action while times stay
		/// equal, then moves i on by one, so only adjacent equal times are checked. For example,
		/// times 1,1,2 compare index 0 with 1, then 1 with 2, then stop. An empty or one-item list
		/// returns false.
		/// </summary>
		static bool HasDuplicateTime(List<ActionRecord> actions)
		{
			int i = 0;
			int j = 1;
			int length = actions.Count;
			while (j < length)
			{
				if (actions[i].Time != actions[j].Time)
				{
					i++;
					j = i + 1;
				}
				else
				{
					if ((actions[i].ItemRecord == actions[j].ItemRecord) &&
						(actions[i].ProfilerState == actions[j].ProfilerState) &&
						(actions[i].ThreadRecord == actions[j].ThreadRecord))
					{
						return true;
					}
					j++;
				}
			}
			return false;
		}

		private void MergeProfileDialog_Load(object sender, EventArgs e)
		{
			mEngine = new Engine();
			Localizer loc = new Localizer(mEngine, null);
			loc.LocalizeForm(this, "PROFILER_MERGE_DIALOG", false);

			EventAnalyzer eventAnalyzer = mProfilerForm.ProfilerComponent.EventAnalyzer;
			string preserve_absolute = EngineSingleton.GetResourceString("PROFILER_MERGE_DIALOG", "PRESERVE_ABSOLUTE_TIME");
			string before_existing = EngineSingleton.GetResourceString("PROFILER_MERGE_DIALOG", "BEFORE_EXISTING_DATA");
			string after_existing = EngineSingleton.GetResourceString("PROFILER_MERGE_DIALOG", "AFTER_EXISTING_DATA");
			string overlap_existing = EngineSingleton.GetResourceString("PROFILER_MERGE_DIALOG", "OVERLAP_EXISTING_DATA");
			dataPositionComboBox.Items.Add(preserve_absolute);
			dataPositionComboBox.Items.Add(before_existing);
			dataPositionComboBox.Items.Add(after_existing);
			dataPositionComboBox.Items.Add(overlap_existing);
			dataPositionComboBox.SelectedIndex = 0;

			double otherStartTime, otherEndTime;
			EventAnalyzer.GetTimeBounds(mActionRecordsToMerge, out otherStartTime, out otherEndTime);

			double firstEvent = eventAnalyzer.FirstEventTimeInSeconds;
			double firstEventTime = 0.0;
			double lastEventTime = eventAnalyzer.LastEventTimeInSeconds - firstEvent;
			string firstEventDateString;
			string lastEventDateString;
			// An infinite bound makes both existing times show as zero with no date text.
			if (double.IsInfinity(firstEvent) || double.IsInfinity(lastEventTime))
			{
				firstEvent = 0.0;
				lastEventTime = 0.0;
				firstEventDateString = String.Empty;
				lastEventDateString = String.Empty;
			}
			else
			{
				firstEventDateString = " = " + eventAnalyzer.SecondsToDateTime(firstEvent).ToString();
				lastEventDateString = " = " + eventAnalyzer.SecondsToDateTime(eventAnalyzer.LastEventTimeInSeconds).ToString();
			}
			// Existing data is shown relative to its own first event, so %1 is always zero. For
			// example, a first event at 100 s and a last at 130 s give offsets of 0 and 30.
			string firstMeasurement = eventAnalyzer.FormatTimeWithUnits(firstEventTime) + firstEventDateString;
			string secondMeasurement = eventAnalyzer.FormatTimeWithUnits(lastEventTime) + lastEventDateString;

			// With NaN bounds, the new data is shown as starting and ending at the existing first
			// event, which gives offsets of zero.
			if (double.IsNaN(otherStartTime) || double.IsNaN(otherEndTime))
			{
				otherStartTime = firstEvent;
				otherEndTime = firstEvent;
			}

			// The new data's offsets use the existing first event as origin. With a first event at
			// 100 s and records spanning 90 to 95 s, the offsets are -10 and -5 seconds.
			string firstOtherMeasurement = eventAnalyzer.FormatTimeWithUnits(otherStartTime - firstEvent) + " = " + eventAnalyzer.SecondsToDateTime(otherStartTime).ToString();
			string secondOtherMeasurement = eventAnalyzer.FormatTimeWithUnits(otherEndTime - firstEvent) + " = " + eventAnalyzer.SecondsToDateTime(otherEndTime).ToString();

			// The localized explanation text carries placeholders %1 to %4 for the existing start
			// and end and the new start and end.
			mergeExplanationTextBox.Text = mergeExplanationTextBox.Text.Replace("%1", firstMeasurement);
			mergeExplanationTextBox.Text = mergeExplanationTextBox.Text.Replace("%2", secondMeasurement);
			mergeExplanationTextBox.Text = mergeExplanationTextBox.Text.Replace("%3", firstOtherMeasurement);
			mergeExplanationTextBox.Text = mergeExplanationTextBox.Text.Replace("%4", secondOtherMeasurement);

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

		internal MergeDialogResult MergeDialogResult { get; private set; }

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
			this.colorButton = new System.Windows.Forms.Button();
			this.markWithColorRadioButton = new System.Windows.Forms.RadioButton();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.mergeExplanationTextBox = new System.Windows.Forms.TextBox();
			this.dataPositionComboBox = new System.Windows.Forms.ComboBox();
			this.dataPositionLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// moveToUniqueThreadsCheckBox
			// 
			this.moveToUniqueThreadsCheckBox.AutoSize = true;
			this.moveToUniqueThreadsCheckBox.Location = new System.Drawing.Point(12, 255);
			this.moveToUniqueThreadsCheckBox.Name = "moveToUniqueThreadsCheckBox";
			this.moveToUniqueThreadsCheckBox.Size = new System.Drawing.Size(184, 17);
			this.moveToUniqueThreadsCheckBox.TabIndex = 8;
			this.moveToUniqueThreadsCheckBox.Text = "MOVE_TO_UNIQUE_THREADS";
			this.moveToUniqueThreadsCheckBox.UseVisualStyleBackColor = true;
			// 
			// doNotMarkRadioButton
			// 
			this.doNotMarkRadioButton.AutoSize = true;
			this.doNotMarkRadioButton.Location = new System.Drawing.Point(12, 226);
			this.doNotMarkRadioButton.Name = "doNotMarkRadioButton";
			this.doNotMarkRadioButton.Size = new System.Drawing.Size(107, 17);
			this.doNotMarkRadioButton.TabIndex = 6;
			this.doNotMarkRadioButton.Text = "DO_NOT_MARK";
			this.doNotMarkRadioButton.UseVisualStyleBackColor = true;
			this.doNotMarkRadioButton.Click += new System.EventHandler(this.doNotMarkRadioButton_Click);
			// 
			// colorButton
			// 
			this.colorButton.Location = new System.Drawing.Point(263, 202);
			this.colorButton.Name = "colorButton";
			this.colorButton.Size = new System.Drawing.Size(120, 23);
			this.colorButton.TabIndex = 7;
			this.colorButton.UseVisualStyleBackColor = true;
			this.colorButton.Click += new System.EventHandler(this.colorButton_Click);
			// 
			// markWithColorRadioButton
			// 
			this.markWithColorRadioButton.AutoSize = true;
			this.markWithColorRadioButton.Checked = true;
			this.markWithColorRadioButton.Location = new System.Drawing.Point(12, 202);
			this.markWithColorRadioButton.Name = "markWithColorRadioButton";
			this.markWithColorRadioButton.Size = new System.Drawing.Size(134, 17);
			this.markWithColorRadioButton.TabIndex = 5;
			this.markWithColorRadioButton.TabStop = true;
			this.markWithColorRadioButton.Text = "MARK_WITH_COLOR";
			this.markWithColorRadioButton.UseVisualStyleBackColor = true;
			this.markWithColorRadioButton.Click += new System.EventHandler(this.markWithColorRadioButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(527, 285);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "CANCEL";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(433, 285);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "ok";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// mergeExplanationTextBox
			// 
			this.mergeExplanationTextBox.Location = new System.Drawing.Point(12, 12);
			this.mergeExplanationTextBox.Multiline = true;
			this.mergeExplanationTextBox.Name = "mergeExplanationTextBox";
			this.mergeExplanationTextBox.ReadOnly = true;
			this.mergeExplanationTextBox.Size = new System.Drawing.Size(590, 140);
			this.mergeExplanationTextBox.TabIndex = 3;
			this.mergeExplanationTextBox.Text = "MERGE_EXPLANATION";
			// 
			// dataPositionComboBox
			// 
			this.dataPositionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dataPositionComboBox.FormattingEnabled = true;
			this.dataPositionComboBox.Location = new System.Drawing.Point(263, 162);
			this.dataPositionComboBox.Name = "dataPositionComboBox";
			this.dataPositionComboBox.Size = new System.Drawing.Size(339, 21);
			this.dataPositionComboBox.TabIndex = 4;
			// 
			// dataPositionLabel
			// 
			this.dataPositionLabel.AutoSize = true;
			this.dataPositionLabel.Location = new System.Drawing.Point(12, 166);
			this.dataPositionLabel.Name = "dataPositionLabel";
			this.dataPositionLabel.Size = new System.Drawing.Size(145, 13);
			this.dataPositionLabel.TabIndex = 25;
			this.dataPositionLabel.Text = "POSITION_OF_NEW_DATA";
			// 
			// MergeProfileDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(614, 320);
			this.Controls.Add(this.dataPositionLabel);
			this.Controls.Add(this.dataPositionComboBox);
			this.Controls.Add(this.mergeExplanationTextBox);
			this.Controls.Add(this.moveToUniqueThreadsCheckBox);
			this.Controls.Add(this.doNotMarkRadioButton);
			this.Controls.Add(this.colorButton);
			this.Controls.Add(this.markWithColorRadioButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MergeProfileDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "MERGE_PROFILE_DIALOG_TITLE";
			this.Load += new System.EventHandler(this.MergeProfileDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
