/*
 * Shows the engine's profiler settings and the profiler component's limits in a dialog, and writes
 * them back only when OK is pressed. On Load the dialog creates its own engine object, localizes
 * itself and fills the controls from the engine option bits, the adapters, the component's event
 * and duration limits and the operations log file path. Nearly every control event, plus a
 * periodic timer, goes through UpdateDimming, which enables or disables dependent controls and
 * checks the text length limit. UpdateFromDialogControls reverses UpdateDialogControls bit for bit
 * and adapter by adapter, so the two must stay in step.
 */
using NationalInstruments.TestStand.Interop.API;
using System;
using System.Windows.Forms;
using Engine = NationalInstruments.TestStand.Interop.API.Engine;
using NationalInstruments.TestStand.Profiler;
using System.IO;
using NationalInstruments.TestStand.Utility;

namespace Profiler {
    internal partial class OptimizeDialog : Form {
        #region Construction

        /// <summary>
        /// The component and form are stored before InitializeComponent, but the engine is only
        /// created in Load, so anything that uses mEngine is valid only after Load has run.
        /// </summary>
        public OptimizeDialog(ProfilerComponent profilerComponent, ProfilerForm profilerForm) {
            mProfilerComponent = profilerComponent;
            mProfilerForm = profilerForm;
            InitializeComponent();
        }

        private void cancelButton_Click(object sender, EventArgs e) {
            Close();
        }

        private void okButton_Click(object sender, EventArgs e) {
            // Cancel and closing the window skip this call, so the engine and component are left
            // unchanged unless OK is pressed.
            UpdateFromDialogControls();
            Close();
        }

        private void OptimizeDialog_Load(object sender, EventArgs e) {
            // This must come before UpdateDialogControls, because setting the checkboxes raises
            // CheckedChanged, which calls UpdateDimming and can reach mEngine through
            // ValidateInputOutputTextLength.
            mEngine = new Engine();

            Localizer localizer = new Localizer(mEngine, null);
            localizer.LocalizeForm(this, "PROFILER_OPTIMIZATION_DIALOG", false);


            browseForOperationsFileToolTip.SetToolTip(browseForLogFileButton, GetResourceString("BROWSE_FOR_OPERATIONS_LOG_FILE_TIP"));
            viewLogFileToolTip.SetToolTip(viewOperationLogFileButton, GetResourceString("VIEW_LOG_FILE"));

            UpdateDialogControls();
        }

        #endregion Construction

        #region Dialog control updating

        /// <summary>
        /// The low eight bits (1 to 128) are exclusion flags, so a cleared bit means the box is
        /// checked. Bits 256, 512 and 1024 are inclusion flags. For example, options 144 (128 + 16)
        /// uncheck locations and steps, check the other six boxes in that group, and leave all
        /// three module boxes unchecked.
        /// </summary>
        private void UpdateDialogControls() {
            includeLocationInformationCheckBox.Checked = ((mEngine.ProfilerOptions & 128) == 0);
            includeProcessModelsCheckBox.Checked = ((mEngine.ProfilerOptions & 64) == 0);
            includeSynchronizationCheckBox.Checked = ((mEngine.ProfilerOptions & 32) == 0);
            includeStepsCheckBox.Checked = ((mEngine.ProfilerOptions & 16) == 0);
            includeStepModulesCheckBox.Checked = ((mEngine.ProfilerOptions & 2) == 0);
            includeStepTypeModulesCheckBox.Checked = ((mEngine.ProfilerOptions & 1) == 0);
            includeModuleLoadsCheckBox.Checked = ((mEngine.ProfilerOptions & 4) == 0);
            includeModuleUnloadsCheckBox.Checked = ((mEngine.ProfilerOptions & 8) == 0);
            includeModuleFullPathsAndEnvironmentsCheckBox.Checked = ((mEngine.ProfilerOptions & 256) != 0);
            includeModuleInputsCheckBox.Checked = ((mEngine.ProfilerOptions & 512) != 0);
            includeModuleOutputsCheckBox.Checked = ((mEngine.ProfilerOptions & 1024) != 0);

            // A negative engine value means no limit. For example, -1 leaves the limit box
            // unchecked and shows the 2000 default, while 500 checks it and shows 500.
            int inputOutputMaxTextLength = mEngine.ProfilerInputOutputCaptureMaximumTextLength;
            limitModuleInputOutputTextLengthCheckBox.Checked = (inputOutputMaxTextLength >= 0);
            moduleInputOutputTextLengthLimitNumericUpDown.Value = (inputOutputMaxTextLength >= 0) ? inputOutputMaxTextLength : DefaultInputOutputTextLengthLimit;

            int numAdapters = mEngine.NumAdapters;
            CheckedListBox.ObjectCollection items = adapterModulesListBox.Items;
            // List positions must match the filtered order of the engine's adapters, because
            // UpdateFromDialogControls maps checkbox indexes back to adapters by applying the same
            // filter in the same order.
            items.Clear();

            for (int i = 0; i < numAdapters; i++) {
                Adapter adapter = mEngine.GetAdapter(i);
                string adapterKey = adapter.KeyName;

                // Add every adapter that is not the None adapter and supported to the list.
                if (adapterKey != "None Adapter" && adapter.IsSupported) {
                    // Each item starts checked or unchecked according to the engine's current
                    // profiling flag for that adapter key.
                    bool isProfiling = mEngine.GetModuleProfiling(adapterKey);
                    items.Add(adapter.DisplayName, isProfiling);
                }
            }

            limitNumberOfEventsCheckBox.Checked = mProfilerComponent.LimitNumberOfEvents;
            limtProfileDurationCheckBox.Checked = mProfilerComponent.LimitProfilerDuration;
            maximumNumberOfEventsNumericUpDown.Value = mProfilerComponent.NumberOfEventsLimit;
            maximumProfilerDurationNumericUpDown.Value = (decimal)mProfilerComponent.ProfilerDurationLimit;

            operationsFileLoggingTextbox.Text = mProfilerComponent.OperationsLogFile;

            // Runs last so enabling reflects the values just loaded, not the designer defaults.
            UpdateDimming();
        }

        // Call when limitModuleInputOutputTextLengthCheckBox.Enable is true. This method implements similar logic to the NumericUpDown ValueChanged event.
        // This method ensures that the end user's actual value is valid immediately before we use it. 
        private void ValidateInputOutputTextLength() {
            // The engine setter is used as the validator: the value is written, read back, copied
            // into the control if the engine changed it, and the original engine value is then
            // restored. The engine therefore ends up unchanged and only the control is corrected.
            // Setting Value raises ValueChanged and runs this method again, but the second pass
            // finds matching values and stops.
            if (limitModuleInputOutputTextLengthCheckBox.Enabled) {
                int currentProfilerInputOutputCaptureMaximumTextLength = mEngine.ProfilerInputOutputCaptureMaximumTextLength;
                mEngine.ProfilerInputOutputCaptureMaximumTextLength =  (int)moduleInputOutputTextLengthLimitNumericUpDown.Value;
                // The setter validates the end user's input. If it didn't do what the user entered, we revert back to what it got set to.
                if ((int)moduleInputOutputTextLengthLimitNumericUpDown.Value != mEngine.ProfilerInputOutputCaptureMaximumTextLength) {
                    moduleInputOutputTextLengthLimitNumericUpDown.Value = mEngine.ProfilerInputOutputCaptureMaximumTextLength;
                }
                mEngine.ProfilerInputOutputCaptureMaximumTextLength = currentProfilerInputOutputCaptureMaximumTextLength;
            }
        }

        private void UpdateDimming() {
            UpdateDimming(false);
        }

        /// <summary>
        /// fromTimerTick skips the text length check, so the periodic refresh does not write to the
        /// engine every tick.
        /// </summary>
        private void UpdateDimming(bool fromTimerTick) {
            maximumNumberOfEventsNumericUpDown.Enabled = limitNumberOfEventsCheckBox.Checked;
            maximumProfilerDurationNumericUpDown.Enabled = limtProfileDurationCheckBox.Checked;
            moduleInputOutputTextLengthLimitNumericUpDown.Enabled = limitModuleInputOutputTextLengthCheckBox.Checked;

            // The text length limit only makes sense when inputs or outputs are captured. The
            // second assignment to the numeric control's Enabled is the one that takes effect.
            limitModuleInputOutputTextLengthCheckBox.Enabled = includeModuleInputsCheckBox.Checked || includeModuleOutputsCheckBox.Checked;
            moduleInputOutputTextLengthLimitNumericUpDown.Enabled = limitModuleInputOutputTextLengthCheckBox.Enabled && limitModuleInputOutputTextLengthCheckBox.Checked;

            if (!limitModuleInputOutputTextLengthCheckBox.Enabled) {
                // Resetting to 2000 raises ValueChanged when the value differs, which runs
                // UpdateDimming once more. The else branch runs the check in that second pass.
                moduleInputOutputTextLengthLimitNumericUpDown.Value = DefaultInputOutputTextLengthLimit;
            } else {
                if (!fromTimerTick) {
                    ValidateInputOutputTextLength();
                }
            }

            // File state can change outside the dialog. The timer's 1200 ms ticks recompute these
            // buttons so they follow files being created or deleted.
            bool operationLogFileIsReal = File.Exists(operationsFileLoggingTextbox.Text);
            clearOperationsLogFileButton.Enabled = operationsFileLoggingTextbox.Text.Length > 0 && mProfilerForm.OperationsLogFileCanBeCleared(operationsFileLoggingTextbox.Text);
            viewOperationLogFileButton.Enabled = (operationsFileLoggingTextbox.Text.Length > 0) & operationLogFileIsReal;

            // The tooltip is empty when clearing is disabled. Otherwise it says "clear contents"
            // for an existing file and "create" for a path that does not exist yet.
            var tipString = !clearOperationsLogFileButton.Enabled ? "" : operationLogFileIsReal ? GetResourceString("CLEAR_FILE_CONTENTS") : GetResourceString("CREATE_FILE");
            clearOperationsLogFileButtonToolTip.SetToolTip(clearOperationsLogFileButton, tipString);
        }

        #endregion Dialog control updating

        #region Engine updating

        /// <summary>
        /// Starts from the engine's current options so any bits this dialog does not show are kept.
        /// Each listed bit is then set or cleared with the same polarity UpdateDialogControls
        /// reads, for example unchecking steps sets bit 16.
        /// </summary>
        private void UpdateFromDialogControls() {
            int profilerOptions = mEngine.ProfilerOptions;

            if (includeLocationInformationCheckBox.Checked) {
                profilerOptions &= ~128;
            } else {
                profilerOptions |= 128;
            }

            if (includeProcessModelsCheckBox.Checked) {
                profilerOptions &= ~64;
            } else {
                profilerOptions |= 64;
            }

            if (includeSynchronizationCheckBox.Checked) {
                profilerOptions &= ~32;
            } else {
                profilerOptions |= 32;
            }

            if (includeStepsCheckBox.Checked) {
                profilerOptions &= ~16;
            } else {
                profilerOptions |= 16;
            }

            if (includeStepModulesCheckBox.Checked) {
                profilerOptions &= ~2;
            } else {
                profilerOptions |= 2;
            }

            if (includeStepTypeModulesCheckBox.Checked) {
                profilerOptions &= ~1;
            } else {
                profilerOptions |= 1;
            }

            if (includeModuleLoadsCheckBox.Checked) {
                profilerOptions &= ~4;
            } else {
                profilerOptions |= 4;
            }

            if (includeModuleUnloadsCheckBox.Checked) {
                profilerOptions &= ~8;
            } else {
                profilerOptions |= 8;
            }

            if (!includeModuleFullPathsAndEnvironmentsCheckBox.Checked) {
                profilerOptions &= ~256;
            } else {
                profilerOptions |= 256;
            }

            if (!includeModuleInputsCheckBox.Checked) {
                profilerOptions &= ~512;
            } else {
                profilerOptions |= 512;
            }

            if (!includeModuleOutputsCheckBox.Checked) {
                profilerOptions &= ~1024;
            } else {
                profilerOptions |= 1024;
            }

            mEngine.ProfilerOptions = profilerOptions;


            int numAdapters = mEngine.NumAdapters;
            int checkboxIndex = 0;

            // checkboxIndex advances only for adapters that pass the same filter used when the
            // list was filled, which keeps list positions and adapters aligned.
            for (int i = 0; i < numAdapters; i++) {
                Adapter adapter = mEngine.GetAdapter(i);
                string adapterKey = adapter.KeyName;

                // Set profiling for every adapter that is not the None adapter and supported.
                if (adapterKey != "None Adapter" && adapter.IsSupported) {
                    mEngine.SetModuleProfiling(adapterKey, adapterModulesListBox.GetItemChecked(checkboxIndex));
                    checkboxIndex++;
                }
            }


            mProfilerComponent.LimitNumberOfEvents = limitNumberOfEventsCheckBox.Checked;
            mProfilerComponent.LimitProfilerDuration = limtProfileDurationCheckBox.Checked;
            mProfilerComponent.NumberOfEventsLimit = (int)maximumNumberOfEventsNumericUpDown.Value;
            mProfilerComponent.ProfilerDurationLimit = (double)maximumProfilerDurationNumericUpDown.Value;

            // -1 is written whenever the limit is disabled or unchecked, which
            // UpdateDialogControls reads back as "no limit".
            if (limitModuleInputOutputTextLengthCheckBox.Enabled && limitModuleInputOutputTextLengthCheckBox.Checked) {
                mEngine.ProfilerInputOutputCaptureMaximumTextLength = (int)moduleInputOutputTextLengthLimitNumericUpDown.Value;
            } else {
                mEngine.ProfilerInputOutputCaptureMaximumTextLength = -1;
            }

            // The form's log file is assigned only when the path really changed.
            if (operationsFileLoggingTextbox.Text != mProfilerForm.OperationsLogFile) {
                mProfilerForm.OperationsLogFile = operationsFileLoggingTextbox.Text;
            }

        }

        private void limitNumberOfEventsCheckBox_CheckedChanged(object sender, EventArgs e) {
            UpdateDimming();
        }

        private void limtProfileDurationCheckBox_CheckedChanged(object sender, EventArgs e) {
            UpdateDimming();
        }

        private void includeModuleInputsCheckBox_CheckedChanged(object sender, EventArgs e) {
            UpdateDimming();
        }

        private void includeModuleOutputsCheckBox_CheckedChanged(object sender, EventArgs e) {
            UpdateDimming();
        }

        private void limitModuleInputOutpuTextLengthCheckBox_CheckedChanged(object sender, EventArgs e) {
            UpdateDimming();
        }

        // Not get triggered when the text changes, but does when the value of the upDown, the user clicks the up or down arrow, changes. This is important because when 
        // the end user enters a value in the text boxes and then clicks OK, the value in the text box, especially if it is out of range, does not match what is shown in
        // moduleInputOutputTextLengthLimitNumericUpDown.Value. It will eventually match when the window loses the focus and the text gets validated and changed to a value
        // in range, but if the end user clicks OK before losing focus, the validation doesn't happen and isn't sufficient when the value change event occurs during okButton_click.
        private void moduleInputOutputTextLengthLimitNumericUpDown_ValueChanged(object sender, EventArgs e) {
            UpdateDimming();
        }

        #endregion Engine updating

        #region Operations file logging

        /// <summary>
        /// Looks up the tag in this dialog's resource section with an empty default. It needs
        /// mEngine, so it works only after Load.
        /// </summary>
        public string GetResourceString(string tag) {
            object tagValue;
            return mEngine.GetResourceString("PROFILER_OPTIMIZATION_DIALOG", tag, "", out tagValue);
        }
        
        private void browseForLogFileButton_Click(object sender, EventArgs e) {
            // Launch file window, ask user to pick the file.
            string[] paths;
            string[] names;
            // On success only the first returned name is used.
            if (mEngine.DisplayFileDialog(GetResourceString("SELECT_LOG_FILE_DLG_TITLE"),
                GetResourceString("SELECT_LOG_FILE_OK"), "", out paths, out names,
                1154, "txt", 6,
                GetResourceString("SELECT_LOG_FILE_FILTER"), Type.Missing, Type.Missing, Type.Missing)) {

                operationsFileLoggingTextbox.Text = names[0];
            }
            // Called whatever the dialog's result, since a new path changes which log file buttons
            // apply.
            UpdateDimming();
        }

        private void clearOperationsLogFileButton_Click(object sender, EventArgs e) {
            try {
                // Failures are shown in a message box owned by the profiler form, and the dialog
                // stays open.
                mProfilerForm.ClearOperationsLogFile(operationsFileLoggingTextbox.Text);
            } catch (Exception ex) {
                MessageBox.Show(mProfilerForm, ex.Message, GetResourceString("ERROR_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Clearing can create the file, so the buttons and tooltip are refreshed afterwards.
            UpdateDimming();
        }

        private void viewOperationLogFileButton_Click(object sender, EventArgs e) {
            try {
                // Any exception from the viewer is swallowed.
                mEngine.LaunchExternalViewer(operationsFileLoggingTextbox.Text); 
            } catch {
                // Fail without error dialog, which is expected.
            }
        }

        private void operationsFileLoggingTextbox_TextChanged(object sender, EventArgs e) {
            UpdateDimming();
        }

        private void timer_Tick(object sender, EventArgs e) {
            // Passes true so the refresh skips the engine round-trip in
            // ValidateInputOutputTextLength.
            UpdateDimming(true);
        }
        #endregion Operations file logging

        /// <summary>
        /// Created in Load and owned by this dialog. It is the engine every read and write here
        /// goes through.
        /// </summary>
        private Engine mEngine;
        private ProfilerComponent mProfilerComponent;
        ProfilerForm mProfilerForm;
        /// <summary>
        /// Shown when the engine reports no limit, and restored whenever the limit box becomes
        /// disabled.
        /// </summary>
        private const int DefaultInputOutputTextLengthLimit = 2000;
    }
}
