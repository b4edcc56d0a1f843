namespace Profiler {
    partial class OptimizeDialog {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptimizeDialog));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.explanationLabel = new System.Windows.Forms.Label();
            this.includeSynchronizationCheckBox = new System.Windows.Forms.CheckBox();
            this.includeLocationInformationCheckBox = new System.Windows.Forms.CheckBox();
            this.includeProcessModelsCheckBox = new System.Windows.Forms.CheckBox();
            this.includeStepsCheckBox = new System.Windows.Forms.CheckBox();
            this.includeModuleLoadsCheckBox = new System.Windows.Forms.CheckBox();
            this.includeModuleUnloadsCheckBox = new System.Windows.Forms.CheckBox();
            this.includeStepModulesCheckBox = new System.Windows.Forms.CheckBox();
            this.includeStepTypeModulesCheckBox = new System.Windows.Forms.CheckBox();
            this.adapterModulesLabel = new System.Windows.Forms.Label();
            this.adapterModulesListBox = new System.Windows.Forms.CheckedListBox();
            this.maximumNumberOfEventsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.maximumProfilerDurationNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.limitNumberOfEventsCheckBox = new System.Windows.Forms.CheckBox();
            this.limtProfileDurationCheckBox = new System.Windows.Forms.CheckBox();
            this.memoryLimitExplanationLabel = new System.Windows.Forms.Label();
            this.includeModuleFullPathsAndEnvironmentsCheckBox = new System.Windows.Forms.CheckBox();
            this.includeModuleInputsCheckBox = new System.Windows.Forms.CheckBox();
            this.includeModuleOutputsCheckBox = new System.Windows.Forms.CheckBox();
            this.limitModuleInputOutputTextLengthCheckBox = new System.Windows.Forms.CheckBox();
            this.moduleInputOutputTextLengthLimitNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.operationsFileLoggingTextbox = new System.Windows.Forms.TextBox();
            this.browseForLogFileButton = new System.Windows.Forms.Button();
            this.browseForOperationsFileToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.clearOperationsLogFileButton = new System.Windows.Forms.Button();
            this.clearOperationsLogFileButtonToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.viewOperationLogFileButton = new System.Windows.Forms.Button();
            this.viewLogFileToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.timer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.maximumNumberOfEventsNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maximumProfilerDurationNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.moduleInputOutputTextLengthLimitNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.okButton.Location = new System.Drawing.Point(414, 585);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "ok";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(508, 585);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "CANCEL";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // explanationLabel
            // 
            this.explanationLabel.Location = new System.Drawing.Point(16, 16);
            this.explanationLabel.Name = "explanationLabel";
            this.explanationLabel.Size = new System.Drawing.Size(566, 39);
            this.explanationLabel.TabIndex = 2;
            this.explanationLabel.Text = "OPTIMIZE_DIALOG_EXPLANATION_TEXT";
            // 
            // includeSynchronizationCheckBox
            // 
            this.includeSynchronizationCheckBox.AutoSize = true;
            this.includeSynchronizationCheckBox.Location = new System.Drawing.Point(16, 108);
            this.includeSynchronizationCheckBox.Name = "includeSynchronizationCheckBox";
            this.includeSynchronizationCheckBox.Size = new System.Drawing.Size(130, 17);
            this.includeSynchronizationCheckBox.TabIndex = 5;
            this.includeSynchronizationCheckBox.Text = "SYNCHRONIZATION";
            this.includeSynchronizationCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeLocationInformationCheckBox
            // 
            this.includeLocationInformationCheckBox.AutoSize = true;
            this.includeLocationInformationCheckBox.Location = new System.Drawing.Point(16, 62);
            this.includeLocationInformationCheckBox.Name = "includeLocationInformationCheckBox";
            this.includeLocationInformationCheckBox.Size = new System.Drawing.Size(87, 17);
            this.includeLocationInformationCheckBox.TabIndex = 3;
            this.includeLocationInformationCheckBox.Text = "LOCATIONS";
            this.includeLocationInformationCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeProcessModelsCheckBox
            // 
            this.includeProcessModelsCheckBox.AutoSize = true;
            this.includeProcessModelsCheckBox.Location = new System.Drawing.Point(16, 85);
            this.includeProcessModelsCheckBox.Name = "includeProcessModelsCheckBox";
            this.includeProcessModelsCheckBox.Size = new System.Drawing.Size(128, 17);
            this.includeProcessModelsCheckBox.TabIndex = 4;
            this.includeProcessModelsCheckBox.Text = "PROCESS_MODELS";
            this.includeProcessModelsCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeStepsCheckBox
            // 
            this.includeStepsCheckBox.AutoSize = true;
            this.includeStepsCheckBox.Location = new System.Drawing.Point(16, 131);
            this.includeStepsCheckBox.Name = "includeStepsCheckBox";
            this.includeStepsCheckBox.Size = new System.Drawing.Size(61, 17);
            this.includeStepsCheckBox.TabIndex = 6;
            this.includeStepsCheckBox.Text = "STEPS";
            this.includeStepsCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeModuleLoadsCheckBox
            // 
            this.includeModuleLoadsCheckBox.AutoSize = true;
            this.includeModuleLoadsCheckBox.Location = new System.Drawing.Point(16, 200);
            this.includeModuleLoadsCheckBox.Name = "includeModuleLoadsCheckBox";
            this.includeModuleLoadsCheckBox.Size = new System.Drawing.Size(114, 17);
            this.includeModuleLoadsCheckBox.TabIndex = 9;
            this.includeModuleLoadsCheckBox.Text = "MODULE_LOADS";
            this.includeModuleLoadsCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeModuleUnloadsCheckBox
            // 
            this.includeModuleUnloadsCheckBox.AutoSize = true;
            this.includeModuleUnloadsCheckBox.Location = new System.Drawing.Point(16, 223);
            this.includeModuleUnloadsCheckBox.Name = "includeModuleUnloadsCheckBox";
            this.includeModuleUnloadsCheckBox.Size = new System.Drawing.Size(130, 17);
            this.includeModuleUnloadsCheckBox.TabIndex = 10;
            this.includeModuleUnloadsCheckBox.Text = "MODULE_UNLOADS";
            this.includeModuleUnloadsCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeStepModulesCheckBox
            // 
            this.includeStepModulesCheckBox.AutoSize = true;
            this.includeStepModulesCheckBox.Location = new System.Drawing.Point(16, 154);
            this.includeStepModulesCheckBox.Name = "includeStepModulesCheckBox";
            this.includeStepModulesCheckBox.Size = new System.Drawing.Size(113, 17);
            this.includeStepModulesCheckBox.TabIndex = 7;
            this.includeStepModulesCheckBox.Text = "STEP_MODULES";
            this.includeStepModulesCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeStepTypeModulesCheckBox
            // 
            this.includeStepTypeModulesCheckBox.AutoSize = true;
            this.includeStepTypeModulesCheckBox.Location = new System.Drawing.Point(16, 177);
            this.includeStepTypeModulesCheckBox.Name = "includeStepTypeModulesCheckBox";
            this.includeStepTypeModulesCheckBox.Size = new System.Drawing.Size(147, 17);
            this.includeStepTypeModulesCheckBox.TabIndex = 8;
            this.includeStepTypeModulesCheckBox.Text = "STEP_TYPE_MODULES";
            this.includeStepTypeModulesCheckBox.UseVisualStyleBackColor = true;
            // 
            // adapterModulesLabel
            // 
            this.adapterModulesLabel.AutoSize = true;
            this.adapterModulesLabel.Location = new System.Drawing.Point(321, 62);
            this.adapterModulesLabel.Name = "adapterModulesLabel";
            this.adapterModulesLabel.Size = new System.Drawing.Size(65, 13);
            this.adapterModulesLabel.TabIndex = 26;
            this.adapterModulesLabel.Text = "ADAPTERS";
            // 
            // adapterModulesListBox
            // 
            this.adapterModulesListBox.CheckOnClick = true;
            this.adapterModulesListBox.FormattingEnabled = true;
            this.adapterModulesListBox.Location = new System.Drawing.Point(320, 81);
            this.adapterModulesListBox.Name = "adapterModulesListBox";
            this.adapterModulesListBox.Size = new System.Drawing.Size(262, 169);
            this.adapterModulesListBox.TabIndex = 27;
            // 
            // maximumNumberOfEventsNumericUpDown
            // 
            this.maximumNumberOfEventsNumericUpDown.Location = new System.Drawing.Point(320, 429);
            this.maximumNumberOfEventsNumericUpDown.Maximum = new decimal(new int[] { -1, -1, -1, 0 });
            this.maximumNumberOfEventsNumericUpDown.Name = "maximumNumberOfEventsNumericUpDown";
            this.maximumNumberOfEventsNumericUpDown.Size = new System.Drawing.Size(120, 20);
            this.maximumNumberOfEventsNumericUpDown.TabIndex = 18;
            this.maximumNumberOfEventsNumericUpDown.Value = new decimal(new int[] { 100000, 0, 0, 0 });
            // 
            // maximumProfilerDurationNumericUpDown
            // 
            this.maximumProfilerDurationNumericUpDown.Location = new System.Drawing.Point(320, 456);
            this.maximumProfilerDurationNumericUpDown.Maximum = new decimal(new int[] { -1, -1, -1, 0 });
            this.maximumProfilerDurationNumericUpDown.Name = "maximumProfilerDurationNumericUpDown";
            this.maximumProfilerDurationNumericUpDown.Size = new System.Drawing.Size(120, 20);
            this.maximumProfilerDurationNumericUpDown.TabIndex = 20;
            this.maximumProfilerDurationNumericUpDown.Value = new decimal(new int[] { 100000, 0, 0, 0 });
            // 
            // limitNumberOfEventsCheckBox
            // 
            this.limitNumberOfEventsCheckBox.AutoSize = true;
            this.limitNumberOfEventsCheckBox.Location = new System.Drawing.Point(16, 431);
            this.limitNumberOfEventsCheckBox.Name = "limitNumberOfEventsCheckBox";
            this.limitNumberOfEventsCheckBox.Size = new System.Drawing.Size(176, 17);
            this.limitNumberOfEventsCheckBox.TabIndex = 17;
            this.limitNumberOfEventsCheckBox.Text = "LIMIT_NUMBER_OF_EVENTS";
            this.limitNumberOfEventsCheckBox.UseVisualStyleBackColor = true;
            this.limitNumberOfEventsCheckBox.CheckedChanged += new System.EventHandler(this.limitNumberOfEventsCheckBox_CheckedChanged);
            // 
            // limtProfileDurationCheckBox
            // 
            this.limtProfileDurationCheckBox.AutoSize = true;
            this.limtProfileDurationCheckBox.Location = new System.Drawing.Point(16, 458);
            this.limtProfileDurationCheckBox.Name = "limtProfileDurationCheckBox";
            this.limtProfileDurationCheckBox.Size = new System.Drawing.Size(168, 17);
            this.limtProfileDurationCheckBox.TabIndex = 19;
            this.limtProfileDurationCheckBox.Text = "LIMIT_PROFILE_DURATION";
            this.limtProfileDurationCheckBox.UseVisualStyleBackColor = true;
            this.limtProfileDurationCheckBox.CheckedChanged += new System.EventHandler(this.limtProfileDurationCheckBox_CheckedChanged);
            // 
            // memoryLimitExplanationLabel
            // 
            this.memoryLimitExplanationLabel.Location = new System.Drawing.Point(16, 380);
            this.memoryLimitExplanationLabel.Name = "memoryLimitExplanationLabel";
            this.memoryLimitExplanationLabel.Size = new System.Drawing.Size(566, 43);
            this.memoryLimitExplanationLabel.TabIndex = 16;
            this.memoryLimitExplanationLabel.Text = "MEMORY_LIMIT_EXPLANATION";
            // 
            // includeModuleFullPathsAndEnvironmentsCheckBox
            // 
            this.includeModuleFullPathsAndEnvironmentsCheckBox.AutoSize = true;
            this.includeModuleFullPathsAndEnvironmentsCheckBox.Location = new System.Drawing.Point(16, 246);
            this.includeModuleFullPathsAndEnvironmentsCheckBox.Name = "includeModuleFullPathsAndEnvironmentsCheckBox";
            this.includeModuleFullPathsAndEnvironmentsCheckBox.Size = new System.Drawing.Size(268, 17);
            this.includeModuleFullPathsAndEnvironmentsCheckBox.TabIndex = 11;
            this.includeModuleFullPathsAndEnvironmentsCheckBox.Text = "MODULE_FULL_PATHS_AND_ENVIRONMENTS";
            this.includeModuleFullPathsAndEnvironmentsCheckBox.UseVisualStyleBackColor = true;
            // 
            // includeModuleInputsCheckBox
            // 
            this.includeModuleInputsCheckBox.AutoSize = true;
            this.includeModuleInputsCheckBox.Location = new System.Drawing.Point(16, 269);
            this.includeModuleInputsCheckBox.Name = "includeModuleInputsCheckBox";
            this.includeModuleInputsCheckBox.Size = new System.Drawing.Size(118, 17);
            this.includeModuleInputsCheckBox.TabIndex = 12;
            this.includeModuleInputsCheckBox.Text = "MODULE_INPUTS";
            this.includeModuleInputsCheckBox.UseVisualStyleBackColor = true;
            this.includeModuleInputsCheckBox.CheckedChanged += new System.EventHandler(this.includeModuleInputsCheckBox_CheckedChanged);
            // 
            // includeModuleOutputsCheckBox
            // 
            this.includeModuleOutputsCheckBox.AutoSize = true;
            this.includeModuleOutputsCheckBox.Location = new System.Drawing.Point(16, 292);
            this.includeModuleOutputsCheckBox.Name = "includeModuleOutputsCheckBox";
            this.includeModuleOutputsCheckBox.Size = new System.Drawing.Size(130, 17);
            this.includeModuleOutputsCheckBox.TabIndex = 13;
            this.includeModuleOutputsCheckBox.Text = "MODULE_OUTPUTS";
            this.includeModuleOutputsCheckBox.UseVisualStyleBackColor = true;
            this.includeModuleOutputsCheckBox.CheckedChanged += new System.EventHandler(this.includeModuleOutputsCheckBox_CheckedChanged);
            // 
            // limitModuleInputOutputTextLengthCheckBox
            // 
            this.limitModuleInputOutputTextLengthCheckBox.AutoSize = true;
            this.limitModuleInputOutputTextLengthCheckBox.Location = new System.Drawing.Point(16, 315);
            this.limitModuleInputOutputTextLengthCheckBox.Name = "limitModuleInputOutputTextLengthCheckBox";
            this.limitModuleInputOutputTextLengthCheckBox.Size = new System.Drawing.Size(280, 17);
            this.limitModuleInputOutputTextLengthCheckBox.TabIndex = 14;
            this.limitModuleInputOutputTextLengthCheckBox.Text = "LIMIT_MODULE_INPUT_OUTPUT_TEXT_LENGTH";
            this.limitModuleInputOutputTextLengthCheckBox.UseVisualStyleBackColor = true;
            this.limitModuleInputOutputTextLengthCheckBox.CheckedChanged += new System.EventHandler(this.limitModuleInputOutpuTextLengthCheckBox_CheckedChanged);
            // 
            // moduleInputOutputTextLengthLimitNumericUpDown
            // 
            this.moduleInputOutputTextLengthLimitNumericUpDown.Location = new System.Drawing.Point(320, 315);
            this.moduleInputOutputTextLengthLimitNumericUpDown.Maximum = new decimal(new int[] { -1, -1, -1, 0 });
            this.moduleInputOutputTextLengthLimitNumericUpDown.Name = "moduleInputOutputTextLengthLimitNumericUpDown";
            this.moduleInputOutputTextLengthLimitNumericUpDown.Size = new System.Drawing.Size(120, 20);
            this.moduleInputOutputTextLengthLimitNumericUpDown.TabIndex = 15;
            this.moduleInputOutputTextLengthLimitNumericUpDown.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            this.moduleInputOutputTextLengthLimitNumericUpDown.ValueChanged += new System.EventHandler(this.moduleInputOutputTextLengthLimitNumericUpDown_ValueChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 519);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(537, 19);
            this.label1.TabIndex = 21;
            this.label1.Text = "OPERATIONS_LOGGING";
            // 
            // operationsFileLoggingTextbox
            // 
            this.operationsFileLoggingTextbox.Location = new System.Drawing.Point(16, 541);
            this.operationsFileLoggingTextbox.Name = "operationsFileLoggingTextbox";
            this.operationsFileLoggingTextbox.Size = new System.Drawing.Size(473, 20);
            this.operationsFileLoggingTextbox.TabIndex = 22;
            this.operationsFileLoggingTextbox.TextChanged += new System.EventHandler(this.operationsFileLoggingTextbox_TextChanged);
            // 
            // browseForLogFileButton
            // 
            this.browseForLogFileButton.Image = ((System.Drawing.Image)(resources.GetObject("browseForLogFileButton.Image")));
            this.browseForLogFileButton.Location = new System.Drawing.Point(499, 540);
            this.browseForLogFileButton.Name = "browseForLogFileButton";
            this.browseForLogFileButton.Size = new System.Drawing.Size(26, 23);
            this.browseForLogFileButton.TabIndex = 23;
            this.browseForLogFileButton.Text = "...";
            this.browseForLogFileButton.UseVisualStyleBackColor = true;
            this.browseForLogFileButton.Click += new System.EventHandler(this.browseForLogFileButton_Click);
            // 
            // clearOperationsLogFileButton
            // 
            this.clearOperationsLogFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clearOperationsLogFileButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.clearOperationsLogFileButton.Image = ((System.Drawing.Image)(resources.GetObject("clearOperationsLogFileButton.Image")));
            this.clearOperationsLogFileButton.Location = new System.Drawing.Point(555, 540);
            this.clearOperationsLogFileButton.Name = "clearOperationsLogFileButton";
            this.clearOperationsLogFileButton.Size = new System.Drawing.Size(26, 23);
            this.clearOperationsLogFileButton.TabIndex = 25;
            this.clearOperationsLogFileButton.UseVisualStyleBackColor = true;
            this.clearOperationsLogFileButton.Click += new System.EventHandler(this.clearOperationsLogFileButton_Click);
            // 
            // viewOperationLogFileButton
            // 
            this.viewOperationLogFileButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.viewOperationLogFileButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.viewOperationLogFileButton.Image = ((System.Drawing.Image)(resources.GetObject("viewOperationLogFileButton.Image")));
            this.viewOperationLogFileButton.Location = new System.Drawing.Point(527, 540);
            this.viewOperationLogFileButton.Name = "viewOperationLogFileButton";
            this.viewOperationLogFileButton.Size = new System.Drawing.Size(26, 23);
            this.viewOperationLogFileButton.TabIndex = 24;
            this.viewOperationLogFileButton.UseVisualStyleBackColor = true;
            this.viewOperationLogFileButton.Click += new System.EventHandler(this.viewOperationLogFileButton_Click);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 1200;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // OptimizeDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(603, 621);
            this.Controls.Add(this.viewOperationLogFileButton);
            this.Controls.Add(this.clearOperationsLogFileButton);
            this.Controls.Add(this.browseForLogFileButton);
            this.Controls.Add(this.operationsFileLoggingTextbox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.moduleInputOutputTextLengthLimitNumericUpDown);
            this.Controls.Add(this.limitModuleInputOutputTextLengthCheckBox);
            this.Controls.Add(this.includeModuleOutputsCheckBox);
            this.Controls.Add(this.includeModuleInputsCheckBox);
            this.Controls.Add(this.includeModuleFullPathsAndEnvironmentsCheckBox);
            this.Controls.Add(this.memoryLimitExplanationLabel);
            this.Controls.Add(this.limtProfileDurationCheckBox);
            this.Controls.Add(this.limitNumberOfEventsCheckBox);
            this.Controls.Add(this.maximumProfilerDurationNumericUpDown);
            this.Controls.Add(this.maximumNumberOfEventsNumericUpDown);
            this.Controls.Add(this.adapterModulesListBox);
            this.Controls.Add(this.adapterModulesLabel);
            this.Controls.Add(this.includeStepTypeModulesCheckBox);
            this.Controls.Add(this.includeStepModulesCheckBox);
            this.Controls.Add(this.includeModuleUnloadsCheckBox);
            this.Controls.Add(this.includeModuleLoadsCheckBox);
            this.Controls.Add(this.includeStepsCheckBox);
            this.Controls.Add(this.includeProcessModelsCheckBox);
            this.Controls.Add(this.includeLocationInformationCheckBox);
            this.Controls.Add(this.includeSynchronizationCheckBox);
            this.Controls.Add(this.explanationLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptimizeDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "OPTIMIZE_PROFILING_DIALOG_TITLE";
            this.Load += new System.EventHandler(this.OptimizeDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.maximumNumberOfEventsNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maximumProfilerDurationNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.moduleInputOutputTextLengthLimitNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label explanationLabel;
        private System.Windows.Forms.CheckBox includeSynchronizationCheckBox;
        private System.Windows.Forms.CheckBox includeLocationInformationCheckBox;
        private System.Windows.Forms.CheckBox includeProcessModelsCheckBox;
        private System.Windows.Forms.CheckBox includeStepsCheckBox;
        private System.Windows.Forms.CheckBox includeModuleLoadsCheckBox;
        private System.Windows.Forms.CheckBox includeModuleUnloadsCheckBox;
        private System.Windows.Forms.CheckBox includeStepModulesCheckBox;
        private System.Windows.Forms.CheckBox includeStepTypeModulesCheckBox;
        private System.Windows.Forms.Label adapterModulesLabel;
        private System.Windows.Forms.CheckedListBox adapterModulesListBox;
        private System.Windows.Forms.NumericUpDown maximumNumberOfEventsNumericUpDown;
        private System.Windows.Forms.NumericUpDown maximumProfilerDurationNumericUpDown;
        private System.Windows.Forms.CheckBox limitNumberOfEventsCheckBox;
        private System.Windows.Forms.CheckBox limtProfileDurationCheckBox;
        private System.Windows.Forms.Label memoryLimitExplanationLabel;
        private System.Windows.Forms.CheckBox includeModuleFullPathsAndEnvironmentsCheckBox;
        private System.Windows.Forms.CheckBox includeModuleInputsCheckBox;
        private System.Windows.Forms.CheckBox includeModuleOutputsCheckBox;
        private System.Windows.Forms.CheckBox limitModuleInputOutputTextLengthCheckBox;
        private System.Windows.Forms.NumericUpDown moduleInputOutputTextLengthLimitNumericUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox operationsFileLoggingTextbox;
        private System.Windows.Forms.Button browseForLogFileButton;
        private System.Windows.Forms.ToolTip browseForOperationsFileToolTip;
        private System.Windows.Forms.Button clearOperationsLogFileButton;
        private System.Windows.Forms.ToolTip clearOperationsLogFileButtonToolTip;
        private System.Windows.Forms.Button viewOperationLogFileButton;
        private System.Windows.Forms.ToolTip viewLogFileToolTip;
        private System.Windows.Forms.Timer timer;
    }
}
