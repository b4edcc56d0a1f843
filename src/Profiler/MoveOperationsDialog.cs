/*
 * Lets the user move the operations selected in the profiler to one of the analyzer's threads or
 * to a new thread. The constructor copies the analyzer's thread list and fills the combo box so
 * that entry i+1 shows mThreads[i]. Pressing OK passes the chosen index to MoveSelectedOperations.
 * That method rewrites the thread of every action in every selected operation, selects those
 * operations again and repaints the profiler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Profiler;
using NationalInstruments.TestStand.Utility;

namespace Profiler
{
	/// <summary>
	/// Moves the selected operations to another thread of the profile or to a new unique thread.
	/// </summary>
	internal class MoveOperationsDialog : Form
	{
		ProfilerComponent mProfilerComponent;
		List<ThreadRecord> mThreads;

		ComboBox threadComboBox;
		Label moveToThreadLabel;
		Button cancelButton;
		Button okButton;

		public MoveOperationsDialog(ProfilerComponent profilerComponent)
		{
			mProfilerComponent = profilerComponent;
			// A copy of the thread list, so that combo indexes keep matching this list for as long
			// as the dialog is open.
			mThreads = new List<ThreadRecord>(profilerComponent.EventAnalyzer.Threads);
			InitializeComponent();

			new Localizer(new Engine(), null).LocalizeForm(this, "PROFILER_MOVE_OPERATIONS_DIALOG", false);
			// The first entry is a new thread; the others are the profile's threads.
			threadComboBox.Items.Add(EngineSingleton.GetResourceString("PROFILER_MOVE_OPERATIONS_DIALOG", "NEW_UNIQUE_THREAD"));
			foreach (ThreadRecord thread in mThreads)
				threadComboBox.Items.Add(thread.IdHexValue + " " + thread.DisplayName);
			threadComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Index 0 of the list moves the operations to one new unique thread.
		/// </summary>
		internal void MoveSelectedOperations(int threadIndex)
		{
			List<ActionRecord> actions = new List<ActionRecord>();
			foreach (OperationRecord operation in mProfilerComponent.OperationSelection.SelectedItems)
				actions.AddRange(operation.Actions);
			if (actions.Count == 0)
				return;

			// For a new thread, every action first takes the id of the first action and is then
			// passed to UniquifyThreadNamesAndIds.
			string target = threadIndex > 0 ? mThreads[threadIndex - 1].UniqueThreadId : actions[0].UniqueThreadId;
			foreach (ActionRecord action in actions)
			{
				action.ChangeThreadUniqueId(target);
				// The target thread keeps its own name, which comes from its earliest event.
				if (threadIndex > 0)
					action.ChangeThreadDisplayName(mThreads[threadIndex - 1].DisplayName);
			}
			if (threadIndex == 0)
				mProfilerComponent.UniquifyThreadNamesAndIds(actions);

			// The selection is rebuilt from the moved actions, because their operations now belong
			// to a different thread.
			mProfilerComponent.SelectOperationsForSpecifiedActions(actions);
			mProfilerComponent.Invalidate();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			MoveSelectedOperations(threadComboBox.SelectedIndex);
			Close();
		}

		void InitializeComponent()
		{
			this.threadComboBox = new System.Windows.Forms.ComboBox();
			this.moveToThreadLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// moveToThreadLabel
			// 
			this.moveToThreadLabel.AutoSize = true;
			this.moveToThreadLabel.Location = new System.Drawing.Point(12, 15);
			this.moveToThreadLabel.Name = "moveToThreadLabel";
			this.moveToThreadLabel.Text = "MOVE_TO_THREAD";
			// 
			// threadComboBox
			// 
			this.threadComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.threadComboBox.Location = new System.Drawing.Point(15, 35);
			this.threadComboBox.Name = "threadComboBox";
			this.threadComboBox.Size = new System.Drawing.Size(390, 21);
			this.threadComboBox.TabIndex = 0;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(331, 72);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "CANCEL";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(235, 72);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// MoveOperationsDialog
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(415, 106);
			this.Controls.Add(this.moveToThreadLabel);
			this.Controls.Add(this.threadComboBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MoveOperationsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "MOVE_OPERATIONS_DIALOG_TITLE";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
