/*
 * Shows every operation the analyzer has recorded as a row of a virtual, sortable list, and
 * optionally appends finished operations to a text log file. After connection, each profiler
 * update resizes the list, invalidates cached row text and calls LogOperations. LogOperations
 * scans the newest operations, writes those completed since the last write, and keeps a start-time
 * watermark so later scans stop early. Row cells and log lines come from the same GetColumnText
 * switch, whose column numbers must match the order in which UpdateColumns adds headers; the log
 * header is built from those headers. One lock serializes all access to the log file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.Profiler
{
    [DesignTimeVisible(true)]
    internal partial class OperationsControl : ProfilerBaseControl
    {
        #region Storage and state

        /// <summary>
        /// Resource strings cached once at construction: Boolean cell text, the column separator,
        /// and the tokens that replace newlines and four-space runs so a log record stays on one
        /// line.
        /// </summary>
        private string mTrueLabel;
        private string mFalseLabel;
        private string mLogFileNewLineReplacement;
        private string mLogFileSeparator;
        private string mLogFileFourSpacesReplacement;
        /// <summary>
        /// Whether the LEVEL column exists. When it does, it is the last column, index 23.
        /// </summary>
        private bool mIncludeOperationLevelInLogFile;

        #endregion

        #region Construction and destruction

        public OperationsControl()
        {
            InitializeComponent();
            // The list view fetches cell text through this delegate, which targets the (column,
            // item, single-line) overload below.
            listView.OptimizedGetColumnText = new SortableVirtualListView.GetColumnText(GetColumnText);

            mTrueLabel = EngineSingleton.GetResourceString("TRUE");
            mFalseLabel = EngineSingleton.GetResourceString("FALSE");
            mLogFileNewLineReplacement = EngineSingleton.GetResourceString("LOG_FILE_NEWLINE_REPLACEMENT");
            mLogFileSeparator = EngineSingleton.GetResourceString("LOG_FILE_COLUMN_SEPARATOR");
            mLogFileFourSpacesReplacement = EngineSingleton.GetResourceString("LOG_FILE_FOUR_SPACES_REPLACEMENT");
        }

        #endregion

        #region Overridden implementation of ProfilerBaseControl

        protected override void OnNotifyConnect(ProfilerComponent ProfilerComponent)
        {
            // This subscription is what drives ProfilerUpdate and therefore the logging. The list
            // also shares the component's operation selection.
            ProfilerComponent.UpdateCallback += ProfilerUpdate;
            listView.ConnectedSelection = ProfilerComponent.OperationSelection;
            IEditMenu = new ListControlMenuItemFunctionality(listView, HelpTopicId);
            UpdateColumns();
        }

        public override int HelpTopicId { get { return HelpTopicIds.OperationList; } }

        public ListView ListView { get { return listView; } }

        #endregion

        #region Public properties, methods and events

        /// <summary>
        /// Rebuilds every column. The order fixes the indices GetColumnText switches on and the
        /// fields of each log line, so adding or moving a column means changing both.
        /// </summary>
        public void UpdateColumns()
        {
            listView.Columns.Clear();
            listView.Columns.Add(EngineSingleton.GetResourceString("INDEX"));
            listView.Columns.Add(EngineSingleton.GetResourceString("OPERATION_NAME"));
            listView.Columns.Add(EngineSingleton.GetResourceString("SYNCHRONIZATION_STATE"));
            listView.Columns.Add(EngineSingleton.GetResourceString("ITEM_NAME"));
            listView.Columns.Add(EngineSingleton.GetResourceString("EVENTS"));
            listView.Columns.Add(EngineSingleton.GetResourceString("COMPLETED"));
            listView.Columns.Add(EngineSingleton.GetResourceString("START_TIME"));
            listView.Columns.Add(EngineSingleton.GetResourceString("END_TIME"));
            listView.Columns.Add(EngineSingleton.GetResourceString("DURATION"));
            listView.Columns.Add(EngineSingleton.GetResourceString("TIME_BLOCKED"));
            listView.Columns.Add(EngineSingleton.GetResourceString("TIME_IN_USE"));
            listView.Columns.Add(EngineSingleton.GetResourceString("TEST_SOCKET"));
            listView.Columns.Add(EngineSingleton.GetResourceString("THREAD_ID"));
            listView.Columns.Add(EngineSingleton.GetResourceString("THREAD"));
            listView.Columns.Add(EngineSingleton.GetResourceString("STEP"));
            listView.Columns.Add(EngineSingleton.GetResourceString("STEP_INDEX"));
            listView.Columns.Add(EngineSingleton.GetResourceString("STEP_GROUP"));
            listView.Columns.Add(EngineSingleton.GetResourceString("SEQUENCE"));
            listView.Columns.Add(EngineSingleton.GetResourceString("FILE"));
            listView.Columns.Add(EngineSingleton.GetResourceString("RESOURCE_ALTERNATIVE_INDEX"));
            listView.Columns.Add(EngineSingleton.GetResourceString("MODULE_PATH"));
            listView.Columns.Add(EngineSingleton.GetResourceString("MODULE_ENVIRONMENT"));
            listView.Columns.Add(EngineSingleton.GetResourceString("MODULE_INPUTS_AND_OUTPUTS"));
            if (IncludeOperationLevelInLogFile)
                listView.Columns.Add(EngineSingleton.GetResourceString("LEVEL"));

            // Widths are first sized to the headers, then overridden by index for the wider text
            // columns.
            listView.AutoSizeAllColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            listView.Columns[1].Width = 100;
            listView.Columns[2].Width = 70;
            listView.Columns[3].Width = 180;
            listView.Columns[5].Width = 70;
            listView.Columns[8].Width = 60;
            listView.Columns[13].Width = 120;
            listView.Columns[16].Width = 100;
            listView.Columns[17].Width = 100;

            // Decimal sorting applies to index, events, start, end, duration, blocked, in-use,
            // socket, step index and resource alternative index.
            listView.SetColumnSortType(0, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(4, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(6, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(7, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(8, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(9, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(10, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(11, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(15, ListViewColumnSortType.Decimal);
            listView.SetColumnSortType(19, ListViewColumnSortType.Decimal);
        }

        /// <summary>
        /// Serializes appending to, clearing of and checks on the log file.
        /// </summary>
        private object mOperationsLogFileLock = new object();
        /// <summary>
        /// End time of the newest operation written to the log; -1 means nothing has been logged
        /// yet. A completed operation is written only if it ended after this, which keeps records
        /// from being written twice.
        /// </summary>
        private double mLatestLoggedOperationEndTime = -1.0;
        /// <summary>
        /// Start-time watermark: the backward scan in LogOperations stops at operations that
        /// started earlier than this. -1 means scan everything.
        /// </summary>
        private double mStartTimeOfOldestIncompleteOperation = -1.0;

        /// <summary>
        /// Appends newly completed operations to the log file the component names. An empty name
        /// disables writing, but a DataCleared flag still resets both watermarks first.
        /// </summary>
        private void LogOperations(UpdateFlags updateFlags)
        {
            if (ProfilerComponent == null)
                return;

            if ((updateFlags & UpdateFlags.DataCleared) != 0)
            {
                mLatestLoggedOperationEndTime = -1.0;
                mStartTimeOfOldestIncompleteOperation = -1.0;
            }

            if (ProfilerComponent.OperationsLogFile.Length == 0)
                return;

            // Only appended or fully changed data can hold newly completed operations.
            // AllDataChanged also drops the start watermark so the whole list is rescanned, while
            // the end-time filter still keeps already-written records out.
            if ((updateFlags & (UpdateFlags.AllDataChanged | UpdateFlags.NewDataAppended)) != 0)
            {
                if ((updateFlags & UpdateFlags.AllDataChanged) != 0)
                    mStartTimeOfOldestIncompleteOperation = -1;

                double oldestIncompleteTime = -1;
                List<OperationRecord> completedOperations = new List<OperationRecord>();
                // Scanning newest to oldest collects completed operations in reverse start order
                // and finds the earliest start among incomplete ones. For example, with starts 0,
                // 1 and 2 and only the one at 1 incomplete, both others are collected and the
                // watermark becomes 1, so the next scan stops at the operation starting at 0.
                for (int operationIterator = EventAnalyzer.Operations.Count - 1; operationIterator >= 0; --operationIterator)
                {
                    OperationRecord operationRecord = EventAnalyzer.Operations[operationIterator];
                    // since operations are chronologically ordered (by start time), once we pass a previously
                    // incomplete operation we are done and need to try another log next time.
                    if (operationRecord.StartTime < mStartTimeOfOldestIncompleteOperation)
                        break;
                    if (operationRecord.Complete)
                    {
                        if (operationRecord.EndTime > mLatestLoggedOperationEndTime)
                            completedOperations.Add(operationRecord);
                    }
                    else if (oldestIncompleteTime < 0 || oldestIncompleteTime > operationRecord.StartTime)
                    {
                        oldestIncompleteTime = operationRecord.StartTime;
                    }
                }

                // With no incomplete operations, the next scan stops at the records that started
                // before the newest one, so only it and later-starting records are considered.
                if (oldestIncompleteTime < 0 && EventAnalyzer.Operations.Count > 0)
                    mStartTimeOfOldestIncompleteOperation = EventAnalyzer.Operations[EventAnalyzer.Operations.Count - 1].StartTime;
                // Apart from the resets above, the watermark only moves later.
                if (oldestIncompleteTime > mStartTimeOfOldestIncompleteOperation)
                    mStartTimeOfOldestIncompleteOperation = oldestIncompleteTime;

                if (completedOperations.Count > 0)
                {
                    try
                    {
                        lock (mOperationsLogFileLock)
                        {
                            // A missing file counts as length 0 and gets a header.
                            long fileLength = System.IO.File.Exists(ProfilerComponent.OperationsLogFile) ? new System.IO.FileInfo(ProfilerComponent.OperationsLogFile).Length : 0;
                            bool appendHeader = fileLength == 0;
                            // in some circumstances we found that a file can be created but then blank and be 3 characters in length
                            // this work around checks for that case and writes out the header
                            if (fileLength > 0 && fileLength <= 3)
                            {
                                // check to see if the file holds no text after the UTF8 preamble
                                if (System.IO.File.ReadAllText(this.ProfilerComponent.OperationsLogFile, Encoding.UTF8).Length == 0)
                                {
                                    appendHeader = true;
                                }
                            }
                            // Append mode is off exactly when a header is needed, so a blank or
                            // preamble-only file is overwritten rather than appended to.
                            using (System.IO.StreamWriter profilerLogWriter = new System.IO.StreamWriter(ProfilerComponent.OperationsLogFile, !appendHeader, Encoding.UTF8))
                            {
                                if (appendHeader)
                                    profilerLogWriter.WriteLine(GetOperationLogHeaders());
                                // Walking the list backwards writes records oldest-first by start
                                // time, and advances the end-time watermark to the latest end
                                // written.
                                for (int operationIterator = completedOperations.Count - 1; operationIterator >= 0; --operationIterator)
                                {
                                    OperationRecord operationRecord = completedOperations[operationIterator];
                                    if (operationRecord.EndTime > mLatestLoggedOperationEndTime)
                                        mLatestLoggedOperationEndTime = operationRecord.EndTime;
                                    profilerLogWriter.WriteLine(GetOperationLogText(operationRecord));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ((NationalInstruments.TestStand.Interop.UI.IApplicationMgr)((IEngine)EngineSingleton.Engine).GetInternalOption(InternalOptions.InternalOptionAppMgr)).RaiseError(-17500, e.Message);
                        // After any failure while logging, the exception message has been raised
                        // as an error through the application manager, and this thread then sleeps
                        // five seconds before the method returns.
                        System.Threading.Thread.Sleep(5000);
                    }
                }
            }
        }

        // clears out the log file by replacing it with one that holds only the header
        internal void ClearOperationsLogFile(string path)
        {
            // Creates or truncates the file at path and writes only the header line, under the
            // same lock as the appending code.
            lock (mOperationsLogFileLock)
            {
                using (StreamWriter profilerLogWriter = new StreamWriter(path, false, Encoding.UTF8))
                {
                    profilerLogWriter.WriteLine(GetOperationLogHeaders());
                }
            }
        }

        /// <summary>
        /// Adds or removes the LEVEL column directly instead of rebuilding all columns, relying on
        /// it being last; setting the current value does nothing. Headers and lines written
        /// afterwards include or omit the level field to match.
        /// </summary>
        public bool IncludeOperationLevelInLogFile
        {
            get { return mIncludeOperationLevelInLogFile; }
            set
            {
                if (value != mIncludeOperationLevelInLogFile)
                {
                    mIncludeOperationLevelInLogFile = value;
                    if (mIncludeOperationLevelInLogFile)
                        listView.Columns.Add(EngineSingleton.GetResourceString("LEVEL"));
                    else if (listView.Columns.Count > 0)
                        listView.Columns.RemoveAt(listView.Columns.Count - 1);
                }
            }
        }

        // checks whether the log file holds anything besides the header
        public bool OperationsLogFileCanBeCleared(string path)
        {
            // Returns true when the file is missing or holds more than the header line, and false
            // for an empty path or any read error.
            try
            {
                if (path.Length == 0)
                    return false;

                lock (mOperationsLogFileLock)
                {
                    // A header-only file is the header plus one newline, as ClearOperationsLogFile
                    // or a first logging pass writes it. Reading as UTF-8 drops the preamble, so
                    // the preamble does not count as content.
                    if (File.Exists(path))
                    {
                        // get text from file
                        string textInFile = File.ReadAllText(path, Encoding.UTF8);
                        // calc what the empty file looks like
                        string onlyHeader = GetOperationLogHeaders() + Environment.NewLine;
                        // return if they are different (not the padded empty file)
                        return textInFile != onlyHeader;
                    }
                    else
                        return true;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Joins the column header texts from index 1 onward with the separator resource, so the
        /// header and GetOperationLogText lines have matching fields.
        /// </summary>
        private string GetOperationLogHeaders()
        {
            int columnCount = listView.Columns.Count;
            var logFileString = new StringBuilder();

            // Start at index 1 to skip the "index" column
            for (int columnIterator = 1; columnIterator < columnCount; ++columnIterator)
            {
                if (columnIterator > 1)
                    logFileString.Append(mLogFileSeparator);
                logFileString.Append(listView.Columns[columnIterator].Text);
            }

            return logFileString.ToString();
        }

        private string GetOperationLogText(OperationRecord operationRecord)
        {
            int columnCount = listView.Columns.Count;
            var logFileString = new StringBuilder();

            // Start at index 1 to skip the "index" column
            for (int columnIterator = 1; columnIterator < columnCount; ++columnIterator)
            {
                if (columnIterator != 1)
                    logFileString.Append(mLogFileSeparator);
                // Log lines always use application-startup times and single-line text, whatever
                // time origin the table shows.
                string columnText = GetColumnText(operationRecord, columnIterator, TimeOrigin.ApplicationStartup, true);
                logFileString.Append(columnText);
            }

            return logFileString.ToString();
        }

        private void ProfilerUpdate(UpdateFlags updateFlags)
        {
            // The second argument is true only when the flags equal AllDataChanged or
            // NewDataAppended exactly, not when either is combined with other flags.
            listView.SetVirtualListSize(EventAnalyzer.Operations.Count, updateFlags == UpdateFlags.AllDataChanged || updateFlags == UpdateFlags.NewDataAppended);

            // Reset listview since rows contain cached strings from GetColumnText
            if (updateFlags != UpdateFlags.NoChange)
            {
                listView.Invalidate();
                // Logging runs on every change notification, including DataCleared, which
                // LogOperations uses to reset its watermarks.
                LogOperations(updateFlags);
            }
        }

        /// <summary>
        /// Returns cell text for columns 1 to 23 in the order UpdateColumns adds them; any other
        /// index gives an empty string. timeOrigin affects only the start and end times.
        /// </summary>
        private string GetColumnText(OperationRecord operationRecord, int columnIndex, TimeOrigin timeOrigin, bool restrictToSingleLine)
        {
            switch (columnIndex)
            {
                case 1: return operationRecord.Events;
                case 2: return operationRecord.LastAction.ProfilerStateDisplayName;
                case 3: return operationRecord.ItemRecord.DisplayName;
                case 4: return operationRecord.Actions.Count.ToString();
                case 5: return operationRecord.Complete ? mTrueLabel : mFalseLabel;
                case 6: return EventAnalyzer.FormatTime(timeOrigin == TimeOrigin.ApplicationStartup ? operationRecord.StartTime : operationRecord.StartTimeSinceFirstEvent);
                case 7: return EventAnalyzer.FormatTime(timeOrigin == TimeOrigin.ApplicationStartup ? operationRecord.EndTime : operationRecord.EndTimeSinceFirstEvent);
                case 8: return EventAnalyzer.FormatTime(operationRecord.Duration);
                case 9: return EventAnalyzer.FormatTime(operationRecord.TimeBlocked);
                case 10: return EventAnalyzer.FormatTime(operationRecord.TimeInUse);
                case 11: return operationRecord.ThreadRecord.SocketName;
                case 12: return operationRecord.ThreadRecord.IdHexValue;
                case 13: return operationRecord.ThreadRecord.DisplayName;
                case 14: return operationRecord.StepName;
                case 15: return operationRecord.StepIndexName;
                case 16: return operationRecord.StepGroupName;
                case 17: return operationRecord.SequenceName;
                case 18: return operationRecord.FileDisplayName;
                case 19: return operationRecord.ResourceAlternativeIndexText;
                case 20:
                    {
                        // The module columns are empty when there is no last action or it lacks
                        // that property.
                        ActionRecord lastAction = operationRecord.LastAction;
                        if (lastAction == null)
                            return string.Empty;
                        if (!lastAction.HasModulePath)
                            return string.Empty;
                        return lastAction.ModulePath;
                    }
                case 21:
                    {
                        ActionRecord lastAction = operationRecord.LastAction;
                        if (lastAction == null)
                            return string.Empty;
                        if (!lastAction.HasModuleEnvironment)
                            return string.Empty;
                        return lastAction.ModuleEnvironment;
                    }
                case 22:
                    {
                        ActionRecord lastAction = operationRecord.LastAction;
                        if (lastAction == null)
                            return string.Empty;
                        string result = lastAction.HasModuleInputsAndOutputs ? lastAction.ModuleInputsAndOutputs : string.Empty;
                        if (restrictToSingleLine)
                        {
                            // Four-space runs are replaced before newlines, so "a\n    b" becomes
                            // a, the newline token, the four-spaces token, then b.
                            result = result.Replace("    ", mLogFileFourSpacesReplacement);
                            result = result.Replace("\n", mLogFileNewLineReplacement);
                        }
                        return result;
                    }
                case 23:
                    // The level comes from the thread record for this operation. This case is
                    // reached only when the LEVEL column exists.
                    return operationRecord.ThreadRecord.GetOperationLevel(operationRecord).ToString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Delegate target for the list view: column 0 shows the row number itself, and other
        /// columns read the operation at that row.
        /// </summary>
        private string GetColumnText(int columnIndex, int itemIndex, bool restrictToSingleLine)
        {
            // Avoid rentrancy when this method is called from Dispose.
            if (GuardAgainstReentrancy)
                return string.Empty;

            if (columnIndex == 0)
                return itemIndex.ToString();
            OperationRecord operationRecord = EventAnalyzer.Operations[itemIndex];
            // Without a connected component, times are shown relative to the first event.
            TimeOrigin timeOrigin = ProfilerComponent == null ? TimeOrigin.FirstEvent : ProfilerComponent.TimeOriginInTables;
            return GetColumnText(operationRecord, columnIndex, timeOrigin, restrictToSingleLine);
        }

        private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            e.Item = listView.CreateListViewItem(e.ItemIndex);
        }

        #endregion
    }
}
