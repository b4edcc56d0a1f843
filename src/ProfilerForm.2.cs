/*
 * Handles the profiler window's actions that delete, filter, save, open, merge and compare the
 * event data held by ProfilerComponent.EventAnalyzer. Deletion turns records on a list tab, or
 * incomplete operations, into analyzer action indices, removes the matching raw action records
 * from the end of the index list, and then calls ProfilerComponent.Invalidate. View menu handlers
 * change the VisibleMechanisms bit set through SetVisibleMechanisms, which defers to
 * CanSetMechanismFlags. Diff pairs the completed operations of two selected threads by item and
 * reshapes their event times so only the duration difference remains. Open and merge switch off
 * DiscardHiddenEvents before reading a file and then offer to delete incomplete operations, while
 * menu open and close events turn graph hover off whenever any menu is open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Interop.UI;
using Profiler;

namespace NationalInstruments.TestStand.Profiler
{
    partial class ProfilerForm : Form
    {
        /// <summary>
        /// Deletes the events behind the selection on the active list tab after the user confirms.
        /// Each tab's selected records are expanded into the analyzer indices of all their actions.
        /// An event brings in every action of its operation, an execution every action of each of
        /// its threads, and an item every action of each of its operations. If no tab matches, or
        /// the selection yields no actions, the method returns without showing a prompt.
        /// </summary>
        private void DeleteSelectedItems()
        {
            // Analyzer collection indices of every action to remove, all gathered before any
            // removal takes place.
            List<Int32> selectedActionIndices = new List<Int32>();
            // Resource key naming the record kind. It is pluralised with "S" later and used to
            // look up the word shown in the confirmation text.
            string selectedItemsType = string.Empty;
            // Stays 0 on the events tab, which builds its message from the event selection
            // instead.
            int selectedItemCount = 0;

            if (listsTabControl.SelectedTab == eventsTabPage)
            {
                // Selecting one event pulls in its whole operation, so every sibling event of that
                // operation is deleted with it.
                foreach (ActionRecord selectedActionRecord in ProfilerComponent.ActionSelection.SelectedItems)
                {
                    foreach (ActionRecord actionRecord in selectedActionRecord.OperationRecord.Actions)
                        selectedActionIndices.Add(actionRecord.AnalyzerCollectionIndex);
                }

                selectedItemsType = ("EVENT");
            }
            else if (listsTabControl.SelectedTab == operationsTabPage)
            {
                foreach (OperationRecord selectedOperationRecord in ProfilerComponent.OperationSelection.SelectedItems)
                {
                    foreach (ActionRecord actionRecord in selectedOperationRecord.Actions)
                        selectedActionIndices.Add(actionRecord.AnalyzerCollectionIndex);
                }
                // Counts the selected operations, not their actions. The action total reaches the
                // message separately, as %3.
                selectedItemCount = ProfilerComponent.OperationSelection.Count;
                selectedItemsType = ("OPERATION");
            }
            else if (listsTabControl.SelectedTab == threadsTabPage)
            {
                foreach (ThreadRecord selectedThreadRecord in ProfilerComponent.ThreadSelection.SelectedItems)
                {
                    foreach (ActionRecord actionRecord in selectedThreadRecord.Actions)
                        selectedActionIndices.Add(actionRecord.AnalyzerCollectionIndex);
                }
                selectedItemCount = ProfilerComponent.ThreadSelection.Count;
                selectedItemsType = ("THREAD");
            }
            else if (listsTabControl.SelectedTab == executionsTabPage)
            {
                foreach (ExecutionRecord selectedExecutionRecord in ProfilerComponent.ExecutionSelection.SelectedItems)
                {
                    // Executions have no action list of their own here, so actions are reached
                    // through each thread of the execution.
                    foreach (ThreadRecord threadRecord in selectedExecutionRecord.Threads)
                    {
                        foreach (ActionRecord actionRecord in threadRecord.Actions)
                            selectedActionIndices.Add(actionRecord.AnalyzerCollectionIndex);
                    }
                }
                selectedItemCount = ProfilerComponent.ExecutionSelection.Count;
                selectedItemsType = ("EXECUTION");
            }
            else if (listsTabControl.SelectedTab == itemsTabPage)
            {
                foreach (ItemRecord selectedItemRecord in ProfilerComponent.ItemSelection.SelectedItems)
                {
                    // Items reach their actions through the operations recorded against them.
                    foreach (OperationRecord operationRecord in selectedItemRecord.Operations)
                    {
                        foreach (ActionRecord actionRecord in operationRecord.Actions)
                            selectedActionIndices.Add(actionRecord.AnalyzerCollectionIndex);
                    }
                }
                selectedItemCount = ProfilerComponent.ItemSelection.Count;
                selectedItemsType = ("ITEM");
            }

            // An empty list means nothing is deleted and no prompt is shown.
            if (selectedActionIndices.Count > 0)
            {
                // Clean runs before any count is taken, so the numbers in the message and the
                // removal loop both work from the list as Clean leaves it.
                ListSelection.Clean(selectedActionIndices);
                string message;

                if (listsTabControl.SelectedTab == eventsTabPage)
                {
                    int selectedEventCount = ProfilerComponent.ActionSelection.SelectedItems.Count;
                    // Actions beyond the selected events are the associated events. Example: two
                    // selected events whose operations hold six actions in all give 6 - 2 = 4, so
                    // %1 becomes 2 and %2 becomes 4.
                    int numEventsDeleted = selectedActionIndices.Count - selectedEventCount;
                    // When the selected events make up the whole of their operations, the shorter
                    // message without %2 is used.
                    if (numEventsDeleted > 0)
                    {
                        message = GetResourceString("DELETE_EVENTS_AND_ASSOCIATED_EVENTS_MSG");
                        message = message.Replace("%2", numEventsDeleted.ToString());
                    }
                    else
                        message = GetResourceString("DELETE_EVENTS_MSG");

                    // %1 is filled in whichever of the two event messages was chosen.
                    message = message.Replace("%1", selectedEventCount.ToString());
                }
                else
                {
                    // This message takes %1 for the number of selected records, %2 for the kind of
                    // record and %3 for the number of events that will be removed.
                    message = GetResourceString("DELETE_ITEMS_MSG");
                    message = message.Replace("%1", selectedItemCount.ToString());
                    // Any count other than one, including zero, picks the plural key. For example,
                    // three selected threads look up "THREADS".
                    if (selectedItemCount != 1)
                        selectedItemsType += "S";  // plural

                    // The looked-up word is lowercased so it reads naturally inside the sentence.
                    string what = GetResourceString(selectedItemsType);
                    what = what.ToLower();
                    message = message.Replace("%2", what);
                    message = message.Replace("%3", selectedActionIndices.Count.ToString());
                }

                // Only OK deletes; Cancel leaves the data untouched. Each analyzer index is mapped
                // to its RawActionRecordIndex, and that raw record is removed. Walking the list
                // from its end means that, when the indices are in ascending order, each RemoveAt
                // leaves the earlier raw positions still to be removed unshifted.
                if (MessageBox.Show(message, GetResourceString("WARNING"), MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    // Delete backwards.
                    for (int i = selectedActionIndices.Count - 1; i >= 0; i--)
                        ProfilerComponent.EventAnalyzer.RawActionRecords.RemoveAt(
                            ProfilerComponent.EventAnalyzer.Actions[selectedActionIndices[i]].RawActionRecordIndex);

                    // Called once, after all removals, rather than once per record.
                    ProfilerComponent.Invalidate();
                }
            }
        }

        /// <summary>
        /// Removes every action of every operation the analyzer lists as incomplete, without
        /// prompting. CheckForIncompleteOperationsAfterInteractiveLoad asks the user before calling
        /// it. It uses the same index gathering, Clean step and end-first removal as
        /// DeleteSelectedItems, and it calls Invalidate even when no incomplete operations were
        /// found.
        /// </summary>
        private void DeleteIncompleteOperations()
        {
            List<Int32> incompleteOperationActionIndices = new List<int>();

            foreach (OperationRecord incOp in this.ProfilerComponent.EventAnalyzer.IncompleteOperations)
            {
                foreach (ActionRecord ar in incOp.Actions)
                    incompleteOperationActionIndices.Add(ar.AnalyzerCollectionIndex);
            }

            ListSelection.Clean(incompleteOperationActionIndices);

            for (int i = incompleteOperationActionIndices.Count - 1; i >= 0; i--)
                this.ProfilerComponent.EventAnalyzer.RawActionRecords.RemoveAt(
                    this.ProfilerComponent.EventAnalyzer.Actions[incompleteOperationActionIndices[i]].RawActionRecordIndex);

            this.ProfilerComponent.Invalidate();
        }

        /// <summary>
        /// Replaces the item list's selection with mAssociatedItemSelection and moves focus to it.
        /// The assignment and the focus move sit inside one BeginChange/EndChange pair. The four
        /// handlers below follow the same pattern for executions, threads, operations and events.
        /// </summary>
        private void selectItemsMenuItem_Click(object sender, EventArgs e)
        {
            ListSelection<ItemRecord> selection = ProfilerComponent.ItemSelection;
            selection.BeginChange();
            selection.SelectionIndices = mAssociatedItemSelection;
            selection.SetFocusToSelection();
            selection.EndChange(true, false);
        }

        private void selectExecutionsMenuItem_Click(object sender, EventArgs e)
        {
            ListSelection<ExecutionRecord> selection = ProfilerComponent.ExecutionSelection;
            selection.BeginChange();
            selection.SelectionIndices = mAssociatedExecutionSelection;
            selection.SetFocusToSelection();
            selection.EndChange(true, false);
        }

        private void selectThreadsMenuItem_Click(object sender, EventArgs e)
        {
            ListSelection<ThreadRecord> selection = ProfilerComponent.ThreadSelection;
            selection.BeginChange();
            selection.SelectionIndices = mAssociatedThreadSelection;
            selection.SetFocusToSelection();
            selection.EndChange(true, false);
        }

        private void selectOperationsMenuItem_Click(object sender, EventArgs e)
        {
            ListSelection<OperationRecord> selection = ProfilerComponent.OperationSelection;
            selection.BeginChange();
            selection.SelectionIndices = mAssociatedOperationSelection;
            selection.SetFocusToSelection();
            selection.EndChange(true, false);
        }

        private void selectEventsMenuItem_Click(object sender, EventArgs e)
        {
            ListSelection<ActionRecord> selection = ProfilerComponent.ActionSelection;
            selection.BeginChange();
            selection.SelectionIndices = mAssociatedEventSelection;
            selection.SetFocusToSelection();
            selection.EndChange(true, false);
        }

        /// <summary>
        /// Toggles for single synchronization kinds. Each sets mDoNotCloseMenu and flips one flag
        /// through ToggleActionSource.
        /// </summary>
        private void showAutoSchedulingMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.AutoSchedule);
        }

        private void showLocksMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.Lock);
        }

        private void showBatchMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.BatchSynchronization);
        }

        private void showRendezvousMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.Rendezvous);
        }

        private void showNotificationsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.Notification);
        }

        private void showSemaphoresMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.Semaphore);
        }

        private void showWaitOperationsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.Wait);
        }

        private void showQueuesMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.Queue);
        }

        /// <summary>
        /// Turns on all eight synchronization flags and keeps every other visible flag as it was.
        /// fromAPI is false here, as it is for each menu handler in this file.
        /// </summary>
        private void showAllSynchronizationOperationsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            SetVisibleMechanisms(VisibleMechanisms |
                                 MechanismFlags.Lock |
                                 MechanismFlags.AutoSchedule |
                                 MechanismFlags.BatchSynchronization |
                                 MechanismFlags.Notification |
                                 MechanismFlags.Queue |
                                 MechanismFlags.Rendezvous |
                                 MechanismFlags.Semaphore |
                                 MechanismFlags.Wait, false);

        }

        /// <summary>
        /// Clears the same eight flags with a mask, leaving UUT, step, module and all other flags
        /// unchanged.
        /// </summary>
        private void showNoSynchronizationOperationsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            SetVisibleMechanisms(VisibleMechanisms & ~(
                                 MechanismFlags.Lock |
                                 MechanismFlags.AutoSchedule |
                                 MechanismFlags.BatchSynchronization |
                                 MechanismFlags.Notification |
                                 MechanismFlags.Queue |
                                 MechanismFlags.Rendezvous |
                                 MechanismFlags.Semaphore |
                                 MechanismFlags.Wait), false);

        }

        /// <summary>
        /// Example: with UUT and Batch on but Lot off, the property reads false, so this click
        /// turns all three on rather than off.
        /// </summary>
        private void showUUTsBatchesAndLotsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            SetShowUUTsBatchesAndLots(!ShowUUTsBatchesAndLots, false);
        }

        /// <summary>
        /// True only when UUT, Batch and Lot are all set; any partial set reads as false.
        /// </summary>
        public bool ShowUUTsBatchesAndLots
        {
            get
            {
                return ((VisibleMechanisms & (
                    MechanismFlags.UUT |
                    MechanismFlags.Batch |
                    MechanismFlags.Lot)) == (
                    MechanismFlags.UUT |
                    MechanismFlags.Batch |
                    MechanismFlags.Lot));
            }
        }

        /// <summary>
        /// Sets or clears the three flags together. fromAPI is passed on to SetVisibleMechanisms,
        /// where CanSetMechanismFlags decides whether the change applies.
        /// </summary>
        public void SetShowUUTsBatchesAndLots(bool value, bool fromAPI)
        {

            if (value)
            {
                SetVisibleMechanisms(VisibleMechanisms |
                    MechanismFlags.UUT |
                    MechanismFlags.Batch |
                    MechanismFlags.Lot, fromAPI);
            }
            else
            {
                SetVisibleMechanisms(VisibleMechanisms &
                    ~(MechanismFlags.UUT |
                    MechanismFlags.Batch |
                    MechanismFlags.Lot), fromAPI);
            }
        }

        private void showSuspensionsMenuItem_Click(object sender, EventArgs e)
        {
            // Flips the Suspension flag through the same XOR path as the other toggles.
            ToggleActionSource(MechanismFlags.Suspension);
        }

        private void showStepsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.Step);
        }

        private void stepModulesMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.StepModule);
        }

        private void stepTypeModulesMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            ToggleActionSource(MechanismFlags.StepTypeModule);
        }

        /// <summary>
        /// Module load and unload visibility use their own properties and setters rather than a
        /// mechanism flag toggle.
        /// </summary>
        private void moduleLoadsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            SetShowModuleLoads(!ShowModuleLoads, false);
        }

        private void moduleUnloadsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            SetShowModuleUnloads(!ShowModuleUnloads, false);
        }

        /// <summary>
        /// Hides module activity in three ways. It clears the StepModule and StepTypeModule flags,
        /// marks every adapter hidden except the one whose KeyName is "None Adapter", and turns off
        /// the module load and unload display.
        /// </summary>
        private void showNoModuleOperationsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            SetVisibleMechanisms(VisibleMechanisms & ~(
                    MechanismFlags.StepTypeModule |
                    MechanismFlags.StepModule), false);

            // NumAdapters is read once, and adapters are addressed by index from 0 to NumAdapters
            // - 1.
            int numAdapters = Engine.NumAdapters;
            for (int adapterIndex = 0; adapterIndex < numAdapters; adapterIndex++)
            {
                string adapterName = Engine.GetAdapter(adapterIndex).KeyName;
                if (adapterName != "None Adapter")
                    SetAdapterHidden(adapterName, true);
            }

            SetShowModuleLoads(false, false);
            SetShowModuleUnloads(false, false);
        }

        /// <summary>
        /// Shows all module activity, but first requires data collection. If any adapter is not
        /// collecting, or any of the low four bits of Engine.ProfilerOptions is set, the user is
        /// asked. Declining returns before any view setting changes.
        /// </summary>
        private void showAllModuleOperationsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;

            if (IsAnyAdapterNotCollectingData() || (Engine.ProfilerOptions & 0xF) != 0)
                if (PromptToTurnOffOptimizations())
                {
                    // Accepting makes every adapter collect and clears those four bits, keeping
                    // all other option bits.
                    SetAllAdaptersToCollectData();
                    Engine.ProfilerOptions = Engine.ProfilerOptions & ~0xF;
                }
                else
                    return;

            SetVisibleMechanisms(VisibleMechanisms |
                    MechanismFlags.StepTypeModule |
                    MechanismFlags.StepModule, false);

            int numAdapters = Engine.NumAdapters;
            for (int adapterIndex = 0; adapterIndex < numAdapters; adapterIndex++)
            {
                string adapterName = Engine.GetAdapter(adapterIndex).KeyName;
                // Unlike the hide path, this loop also includes the "None Adapter", so every
                // adapter is shown.
                SetAdapterHidden(adapterName, false);
            }

            SetShowModuleLoads(true, false);
            SetShowModuleUnloads(true, false);
        }

        /// <summary>
        /// XOR flips only the given bit. Example: with Lock and Wait visible, toggling Lock leaves
        /// only Wait visible, and toggling it again restores both.
        /// </summary>
        private void ToggleActionSource(MechanismFlags mechanismFlag)
        {
            SetVisibleMechanisms(VisibleMechanisms ^ mechanismFlag, false);
        }

        internal MechanismFlags VisibleMechanisms
        {
            // Reads straight from the analyzer, so it holds the last value that
            // SetVisibleMechanisms was allowed to write.
            get { return ProfilerComponent.EventAnalyzer.VisibleMechanisms; }
        }

        internal void SetVisibleMechanisms(MechanismFlags value, bool fromAPI)
        {
            // The gate receives both the current and the proposed flag sets. If it refuses, the
            // analyzer keeps its old flags and the call does nothing else.
            if (CanSetMechanismFlags(VisibleMechanisms, value, fromAPI))
            {
                ProfilerComponent.EventAnalyzer.VisibleMechanisms = value;
            }
        }

        private void helpOverviewMenuItem_Click(object sender, EventArgs e)
        {
            // The help topic and help file are chosen by engine major version. From version 16 on,
            // an empty file name is passed along with the newer topic id.
            int helpTopicId = 9920;
            if (Engine.MajorVersion < 16)
                helpTopicId = 8526; // the profiler overview topic in an older chm

            Engine.DisplayHelpTopic(helpTopicId, (Engine.MajorVersion < 16) ? "TSSemiconductor.chm" : string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        private void helpTopicMenuItem_Click(object sender, EventArgs e)
        {
            // Shows help for whichever control GetActiveIControlMenuItemFunctionality reports. A
            // null result or a negative HelpTopicId means there is no topic, and nothing is shown.
            IControlMenuItemFunctionality functionality = GetActiveIControlMenuItemFunctionality(false);
            if (functionality != null && functionality.HelpTopicId >= 0)
                Engine.DisplayHelpTopic(functionality.HelpTopicId, (Engine.MajorVersion < 16) ? "TSSemiconductor.chm" : string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        private void helpMenu_DropDownOpening(object sender, EventArgs e)
        {
            IControlMenuItemFunctionality functionality = GetActiveIControlMenuItemFunctionality(false);
            // Applies the same test the click handler repeats, so the item is disabled whenever
            // the active control has no topic.
            helpTopicMenuItem.Enabled = (functionality != null && functionality.HelpTopicId >= 0);
        }

        /// <summary>
        /// Subscribes open and close handlers for the four main menus and the context menu, so
        /// TrackMenuOpenState can track which ones are open. Each call adds another set of
        /// handlers.
        /// </summary>
        private void PreventGraphTrackingWhenAMenuIsOpen()
        {
            fileMenu.DropDownOpened += (sender, e) => TrackMenuOpenState(sender, true);
            editMenu.DropDownOpened += (sender, e) => TrackMenuOpenState(sender, true);
            viewMenu.DropDownOpened += (sender, e) => TrackMenuOpenState(sender, true);
            helpMenu.DropDownOpened += (sender, e) => TrackMenuOpenState(sender, true);
            contextMenuStrip.Opened += (sender, e) => TrackMenuOpenState(sender, true);

            fileMenu.DropDownClosed += (sender, e) => TrackMenuOpenState(sender, false);
            editMenu.DropDownClosed += (sender, e) => TrackMenuOpenState(sender, false);
            viewMenu.DropDownClosed += (sender, e) => TrackMenuOpenState(sender, false);
            helpMenu.DropDownClosed += (sender, e) => TrackMenuOpenState(sender, false);
            contextMenuStrip.Closed += (sender, e) => TrackMenuOpenState(sender, false);
        }

        /// <summary>
        /// Keeps the open menus in mOpenMenuSet, keyed by sender, and turns hover off on both
        /// graphs while the set is non-empty. Example: opening File and then the context menu gives
        /// a count of 2. Closing File leaves 1, so hover stays off until the context menu also
        /// closes.
        /// </summary>
        void TrackMenuOpenState(object sender, bool opened)
        {
            if (opened)
            {
                // The ContainsKey check stops a repeated open event from throwing on a duplicate
                // key.
                if (!mOpenMenuSet.ContainsKey(sender))
                    mOpenMenuSet.Add(sender, sender);
            }
            else
                while (mOpenMenuSet.ContainsKey(sender))
                    mOpenMenuSet.Remove(sender);

            // One chained assignment gives both graphs the same HoverEnabled value.
            this.threadGraph.HoverEnabled = this.itemGraph.HoverEnabled = (mOpenMenuSet.Count == 0);
        }

        public int IncompleteOperationsCount
        {
            // Counts the analyzer's IncompleteOperations list. The save handler warns with this
            // number before writing.
            get { return ProfilerComponent.EventAnalyzer.IncompleteOperations.Count; }
        }

        /// <summary>
        /// Writes the analyzer's current data to path. Unlike the menu handler, it neither warns
        /// about incomplete operations nor catches errors.
        /// </summary>
        public void SaveProfile(string path)
        {
            ProfilerComponent.EventAnalyzer.Save(path);
        }

        /// <summary>
        /// Warns when incomplete operations exist and lets the user cancel. The save then goes
        /// through the engine's file dialog. Any exception from the dialog or the write is shown in
        /// a message box rather than passed on.
        /// </summary>
        private void saveMenuItem_Click(object sender, EventArgs e)
        {
            int numIncompleteOperations = this.IncompleteOperationsCount;
            if (numIncompleteOperations > 0)
            {
                string message = GetResourceString("SAVING_INCOMPLETE_OPERATIONS");
                message = message.Replace("%1", numIncompleteOperations.ToString());
                if (MessageBox.Show(message, GetResourceString("WARNING"), MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    return;
            }

            try
            {
                string[] fileList;
                string[] adaptersKeyNames;

                object reserved1 = Type.Missing;
                object reserved2 = Type.Missing;
                // Only a true return from the dialog leads to a save, with fileList[0] used as the
                // target path.
                if (Engine.DisplayFileDialog(
                    GetResourceString("SAVE_PROFILE"),      /* dialogTitle             */
                    GetResourceString("SAVE"),              /* acceptButtonLabel       */
                    "",
                    out adaptersKeyNames,
                    out fileList,
                    195,
                    GetResourceString("FILE_EXTENSION"),    /* defaultFileExtension    */
                    4,
                    GetResourceString("FILE_FILTER"),       /* filter                  */
                    null,
                    ref reserved1,
                    ref reserved2))
                {
                    // The HourGlass object is disposed when SaveProfile returns or throws.
                    using (new HourGlass())
                        SaveProfile(fileList[0]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, GetResourceString("UNABLE_TO_SAVE_PROFILE_FILE"));
            }
        }

        public void LoadProfile(string path)
        {
            // UpdateControls runs after the load so the form's controls match the new data. It is
            // skipped if Load throws.
            ProfilerComponent.Load(path);
            UpdateControls();
        }

        /// <summary>
        /// Pairs the operations of two threads by ItemRecord, in order of arrival. If the other
        /// thread has an unmatched operation on the same item, the oldest one is taken from its
        /// queue and returned, and an emptied queue is removed from the dictionary. Otherwise this
        /// operation is queued under its item in this thread's dictionary, and null is returned.
        /// </summary>
        private OperationRecord SearchForDiffMatch(OperationRecord operationRecord, ThreadRecord thisThread, Dictionary<ItemRecord, List<OperationRecord>> thisThreadsUnmatchedOperations,
            ThreadRecord otherThread, Dictionary<ItemRecord, List<OperationRecord>> otherThreadsUnmatchedOperations)
        {
            List<OperationRecord> opList;
            if (otherThreadsUnmatchedOperations.TryGetValue(operationRecord.ItemRecord, out opList))
            {
                // Index 0 is the earliest queued operation, so matching is first in, first out for
                // each item. Example: if thread 2 queued B1 and then B2 on item X, the first
                // thread 1 operation on X gets B1 and the next gets B2.
                OperationRecord matchOp = opList[0];
                opList.RemoveAt(0);
                if (opList.Count == 0)
                {
                    // Removing the emptied key stops TryGetValue from returning an empty list,
                    // which opList[0] could not read.
                    otherThreadsUnmatchedOperations.Remove(operationRecord.ItemRecord);
                }

                return matchOp;
            }

            if (!thisThreadsUnmatchedOperations.TryGetValue(operationRecord.ItemRecord, out opList))
            {
                opList = new List<OperationRecord>();
                thisThreadsUnmatchedOperations[operationRecord.ItemRecord] = opList;
            }
            opList.Add(operationRecord);
            return null;
        }

        /// <summary>
        /// Compares two selected threads by pairing their completed operations per item and
        /// reshaping each pair so only the difference in duration stays visible. Unless exactly two
        /// threads are selected, it shows a message and returns false. Otherwise it counts matched
        /// pairs and leftover operations and selects the operations of every reshaped event.
        /// </summary>
        public bool Diff(bool moveReducedOperationsToNewThreads, Color? colorForReducedOperations, out int numberOfMatchedOperations, out int numberOfUnmatchedOperations)
        {
            numberOfMatchedOperations = 0;
            numberOfUnmatchedOperations = 0;

            if (ProfilerComponent.ThreadSelection.Count != 2)
            {
                System.Windows.Forms.MessageBox.Show(GetResourceString("YOU_MUST_SELECT_TWO_THREADS"), GetResourceString("PLEASE_NOTE"));
                return false;
            }

            // Swapping which selected thread is thread1 swaps the two dictionaries consistently,
            // since the two SearchForDiffMatch calls mirror each other.
            ThreadRecord thread1 = ProfilerComponent.ThreadSelection.SelectedItems[0];
            ThreadRecord thread2 = ProfilerComponent.ThreadSelection.SelectedItems[1];

            Dictionary<ItemRecord, List<OperationRecord>> thread1UnmatchedOperations = new Dictionary<ItemRecord, List<OperationRecord>>();
            Dictionary<ItemRecord, List<OperationRecord>> thread2UnmatchedOperations = new Dictionary<ItemRecord, List<OperationRecord>>();

            List<ActionRecord> eventsToMove = new List<ActionRecord>();

            // Build unmatched list
            foreach (OperationRecord operationRecord in ProfilerComponent.EventAnalyzer.Operations)
            {
                // Incomplete operations are skipped, so they neither match nor count as unmatched.
                if (operationRecord.Complete)
                {
                    OperationRecord diffRecord = null;
                    // An operation belongs to one thread, so at most one of the two calls runs,
                    // and operations on other threads are ignored.
                    if (operationRecord.ThreadRecord == thread1)
                        diffRecord = SearchForDiffMatch(operationRecord, operationRecord.ThreadRecord, thread1UnmatchedOperations, thread2, thread2UnmatchedOperations);
                    if (operationRecord.ThreadRecord == thread2)
                        diffRecord = SearchForDiffMatch(operationRecord, operationRecord.ThreadRecord, thread2UnmatchedOperations, thread1, thread1UnmatchedOperations);
                    if (diffRecord != null)
                    {
                        OperationRecord modifiedRecord = null;
                        List<OperationRecord> operationsToDelete = new List<OperationRecord>();

                        // diffTime is the current operation's duration minus that of its
                        // earlier-seen partner. The longer operation is kept and rescaled, and the
                        // shorter one, or both when the durations are equal, is collapsed.
                        numberOfMatchedOperations++;

                        // Get difference
                        double diffTime = operationRecord.Duration - diffRecord.Duration;

                        // Determine which Operation(s) has/have their lifetimes changed
                        if (diffTime > 0)
                        {
                            modifiedRecord = operationRecord;
                            operationsToDelete.Add(diffRecord);
                        }
                        else if (diffTime < 0)
                        {
                            modifiedRecord = diffRecord;
                            operationsToDelete.Add(operationRecord);
                        }
                        else
                        {
                            operationsToDelete.Add(diffRecord);
                            operationsToDelete.Add(operationRecord);
                        }

                        // Scale modification Operation if it exists        
                        if (modifiedRecord != null)
                        {
                            // The kept operation is scaled to last exactly |diffTime|. Example:
                            // durations 5 and 3 give a diffTime of 2 and a ratio of 2 / 5 = 0.4,
                            // so actions at 10, 12 and 15 move to 10, 10.8 and 12, a span of 2.
                            // The first action in Actions is the anchor and keeps its time.
                            double diffRatio = Math.Abs(diffTime) / modifiedRecord.Duration;
                            double? startTime = null;
                            foreach (ActionRecord actionRecord in modifiedRecord.Actions)
                            {
                                if (!startTime.HasValue)
                                    startTime = actionRecord.Time;
                                else
                                    actionRecord.Time = ((actionRecord.Time - startTime.Value) * diffRatio) + startTime.Value;

                                // A null color leaves each action's existing color; a given color
                                // marks every reshaped action.
                                if (colorForReducedOperations != null)
                                    actionRecord.Color = colorForReducedOperations;

                                // Rescaled and collapsed actions are both gathered for the
                                // optional thread move and the final selection.
                                eventsToMove.Add(actionRecord);
                            }
                        }

                        // Collapse phantom Operation(s) to zero length
                        foreach (OperationRecord operationRecord2 in operationsToDelete)
                        {
                            // Each collapsed operation has all its actions set to its first
                            // action's time, which gives it zero length while keeping its
                            // position.
                            double? startTime = null;
                            foreach (ActionRecord actionRecord in operationRecord2.Actions)
                            {
                                if (!startTime.HasValue)
                                    startTime = actionRecord.Time;
                                else
                                    actionRecord.Time = startTime.Value;

                                if (colorForReducedOperations != null)
                                    actionRecord.Color = colorForReducedOperations;

                                eventsToMove.Add(actionRecord);
                            }
                        }
                    }
                }
            }

            // Whatever remains queued in either dictionary had no partner. The count is summed
            // over every item's queue in both threads.
            foreach (KeyValuePair<ItemRecord, List<OperationRecord>> kvp in thread1UnmatchedOperations)
            {
                foreach (OperationRecord unmatchedOp in kvp.Value)
                    numberOfUnmatchedOperations++;
            }

            foreach (KeyValuePair<ItemRecord, List<OperationRecord>> kvp in thread2UnmatchedOperations)
            {
                foreach (OperationRecord unmatchedOp in kvp.Value)
                    numberOfUnmatchedOperations++;
            }

            // When requested, the gathered events are passed to UniquifyThreadNamesAndIds before
            // they are selected.
            if (moveReducedOperationsToNewThreads)
                ProfilerComponent.UniquifyThreadNamesAndIds(eventsToMove);

            // Select the operations we used.
            ProfilerComponent.SelectOperationsForSpecifiedActions(eventsToMove);
            ProfilerComponent.Invalidate();

            return true;
        }

        private void CheckForIncompleteOperationsAfterInteractiveLoad()
        {
            // Nothing is asked when the count is zero. Otherwise a Yes/No prompt shows the
            // analyzer's incomplete operation count, where Yes deletes them all and No keeps them.
            if (this.ProfilerComponent.EventAnalyzer.NumberOfIncompleteOperations > 0)
            {
                if (MessageBox.Show(GetResourceString("DELETE_LOADED_INCOMPLETE_OPERATIONS_MSG").Replace("%1", this.ProfilerComponent.EventAnalyzer.NumberOfIncompleteOperations.ToString()), GetResourceString("WARNING"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                    DeleteIncompleteOperations();
            }
        }

        /// <summary>
        /// Merges another profile file into the current data through MergeProfileDialog.
        /// DiscardHiddenEvents is switched off before loading. Its earlier value is restored only
        /// if an exception occurs; otherwise it is passed to DisplayDataLoadNotifications. Returns
        /// true only when the dialog ends with Ok.
        /// </summary>
        public bool MergeProfile(string path)
        {
            bool mergeOk = false;
            bool savedMode = ProfilerComponent.EventAnalyzer.DiscardHiddenEvents;
            ProfilerComponent.EventAnalyzer.DiscardHiddenEvents = false;

            try
            {
                List<ActionRecord> mergedEventsToSelect = this.ProfilerComponent.LoadActionRecords(path);
                // A null list from LoadActionRecords skips the dialog, and the method returns
                // false.
                if (mergedEventsToSelect != null)
                {
                    MergeProfileDialog mergeProfileDialog = new MergeProfileDialog(this, mergedEventsToSelect);
                    mergeProfileDialog.ShowDialog();
                    mergeOk = mergeProfileDialog.MergeDialogResult == MergeDialogResult.Ok;
                    if (mergeOk)
                    {
                        // The notifications and the incomplete-operation check run only for an
                        // accepted merge.
                        DisplayDataLoadNotifications(mergeProfileDialog.DisabledDataCollection, savedMode);
                        CheckForIncompleteOperationsAfterInteractiveLoad();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ProfilerComponent.EventAnalyzer.DiscardHiddenEvents = savedMode;
                throw ex;
            }
            finally
            {
                // UpdateControls runs on every path, including the rethrown exception.
                UpdateControls();
            }
            return mergeOk;
        }

        /// <summary>
        /// Opens a profile chosen in the engine's file dialog. Data collection is turned off during
        /// the load, and afterwards the notifications report whether it was on, along with the
        /// earlier DiscardHiddenEvents value.
        /// </summary>
        private void openMenuItem_Click(object sender, EventArgs e)
        {
            bool savedMode = ProfilerComponent.EventAnalyzer.DiscardHiddenEvents;

            try
            {
                string[] fileList;
                string[] adaptersKeyNames;

                object reserved1 = Type.Missing;
                object reserved2 = Type.Missing;

                bool dataCollectionWasEnabled = false;
                if (Engine.DisplayFileDialog(
                    GetResourceString("OPEN_PROFILE"),      /* dialogTitle             */
                    GetResourceString("OPEN"),              /* acceptButtonLabel       */
                    "",
                    out adaptersKeyNames,
                    out fileList,
                    131,
                    GetResourceString("FILE_EXTENSION"),    /* defaultFileExtension    */
                    4100,
                    GetResourceString("FILE_FILTER"),       /* filter                  */
                    null,
                    ref reserved1,
                    ref reserved2))
                {
                    using (new HourGlass())
                    {
                        if (DataCollectionEnabled)
                        {
                            DataCollectionEnabled = false;
                            dataCollectionWasEnabled = true;
                        }

                        // Hidden events are kept while loading. On success the flag stays false,
                        // and only the error path restores it.
                        ProfilerComponent.EventAnalyzer.DiscardHiddenEvents = false;

                        LoadProfile(fileList[0]);
                    }
                    // These run after the HourGlass scope has ended, so any prompts appear once
                    // loading is done.
                    DisplayDataLoadNotifications(dataCollectionWasEnabled, savedMode);
                    CheckForIncompleteOperationsAfterInteractiveLoad();
                }
            }
            catch (System.Exception ex)
            {
                ProfilerComponent.EventAnalyzer.DiscardHiddenEvents = savedMode;
                // Errors are shown to the user rather than rethrown, unlike in MergeProfile.
                MessageBox.Show(ex.Message, GetResourceString("UNABLE_TO_OPEN_PROFILE_FILE"));
            }
        }

        private void deleteMenuItem_Click(object sender, EventArgs e)
        {
            DeleteSelectedItems();
        }

        private void discardHiddenEventsMenuItem_Click(object sender, EventArgs e)
        {
            // The Checked state is read before any change. Unchecked means the user is turning
            // discarding on, which needs confirmation with the current hidden event count; turning
            // it off needs no confirmation.
            if (!discardHiddenEventsMenuItem.Checked)
            {
                if (MessageBox.Show(GetResourceString("DISCARD_EVENTS_MSG").Replace("%1", this.ProfilerComponent.EventAnalyzer.NumberOfHiddenEvents.ToString()), GetResourceString("WARNING"), MessageBoxButtons.OKCancel) == DialogResult.OK)
                    ProfilerComponent.EventAnalyzer.DiscardHiddenEvents = true;
            }
            else
            {
                ProfilerComponent.EventAnalyzer.DiscardHiddenEvents = false;
            }
        }

        private void minimumOperationLengthNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // The control shows seconds or milliseconds depending on TimeUnits, while the stored
            // length is in seconds. Example: in milliseconds, an entry of 250 is stored as 0.25.
            if (TimeUnits == TimeUnits.Seconds)
                MinimumVisibleOperationLength = (double)minimumOperationLengthNumericUpDown.Value;
            else
                MinimumVisibleOperationLength = (double)minimumOperationLengthNumericUpDown.Value / 1000.0;
        }

        private void UpdateMinimumOperationLengthControl()
        {
            // Writes the stored seconds back in the display unit, with a step of one millisecond
            // either way: 0.001 s or 1 ms. NumericUpDown.Value throws if the converted value lies
            // outside the control's Minimum and Maximum.
            if (TimeUnits == TimeUnits.Seconds)
            {
                minimumOperationLengthNumericUpDown.Value = (decimal)MinimumVisibleOperationLength;
                minimumOperationLengthNumericUpDown.Increment = (decimal)0.001;
            }
            else
            {
                minimumOperationLengthNumericUpDown.Value = (decimal)(MinimumVisibleOperationLength * 1000.0);
                minimumOperationLengthNumericUpDown.Increment = (decimal)1.0;
            }
        }

        public double MinimumVisibleOperationLength
        {
            get { return ProfilerComponent.EventAnalyzer.MinimumVisibleOperationLength; }
            set
            {
                // Acting only on a real change stops a loop. The control's ValueChanged sets this
                // property, which writes the control again, and if that raises ValueChanged once
                // more, the setter finds the value equal and stops.
                if (MinimumVisibleOperationLength != value)
                {
                    ProfilerComponent.EventAnalyzer.MinimumVisibleOperationLength = value;
                    UpdateMinimumOperationLengthControl();
                }
            }
        }

        public int NumberOfOperations
        {
            get { return ProfilerComponent.EventAnalyzer.Operations.Count; }
        }

        public int NumberOfIncompleteOperations
        {
            get { return ProfilerComponent.EventAnalyzer.NumberOfIncompleteOperations; }
        }

        public bool DiscardHiddenInformation
        {
            // This is the same analyzer flag that open and merge switch off while loading.
            get { return ProfilerComponent.EventAnalyzer.DiscardHiddenEvents; }
            set
            {
                ProfilerComponent.EventAnalyzer.DiscardHiddenEvents = value;
            }
        }

        private void optimizeProfilingSpeed_Click(object sender, EventArgs e)
        {
            // After the modal OptimizeDialog closes, data the engine no longer collects is hidden.
            // That step is skipped when Engine is null.
            OptimizeDialog optimizeDialog = new OptimizeDialog(ProfilerComponent, this);
            optimizeDialog.ShowDialog();
            if (Engine != null)
                HideDataThatIsNotBeingCollectedByTheEngine();
        }

        NumericUpDown ActiveZoomNumeric()
        {
            // Returns the item graph's zoom control when ActiveGraph is ItemUsagePerThread, and
            // the thread graph's for any other value. ActiveAutoFitCheckBox below chooses the same
            // way.
            if (ActiveGraph == ProfilerGraph.ItemUsagePerThread)
                return this.itemGraphZoomPercent;
            else
                return this.threadGraphZoomPercent;
        }

        CheckBox ActiveAutoFitCheckBox()
        {
            if (ActiveGraph== ProfilerGraph.ItemUsagePerThread)
                return itemGraphZoomAutoFitCheckBox;
            else
                return threadGraphZoomAutoFitCheckBox;
        }

        private void zoomOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Zoom steps go through the control's DownButton or UpButton, moving by its Increment,
            // and only while the graph's current ZoomPercent is still inside the control's range.
            if(CanZoomOut())
                ActiveZoomNumeric().DownButton();
        }

        private void zoomInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(CanZoomIn())
                ActiveZoomNumeric().UpButton();
        }

        bool CanZoomIn()
        {
            NumericUpDown numeric = ActiveZoomNumeric();
            // Compares the graph's own ZoomPercent, not the control's Value, with the control's
            // Maximum.
            return ActiveGraphControl.ZoomPercent < (double)numeric.Maximum;
        }

        bool CanZoomOut()
        {
            NumericUpDown numeric = ActiveZoomNumeric();
            return ActiveGraphControl.ZoomPercent > (double)numeric.Minimum;
        }

        private void graphsTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Focus moves to the newly active graph control after a tab change.
            ActiveGraphControl.Focus();
        }

        private void zoomToSelectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ZoomToSelection();
        }

        private void updateButton_Click(object sender, EventArgs e)
        {
            // Each click flips DisplayUpdatesEnabled between on and off.
            DisplayUpdatesEnabled = !DisplayUpdatesEnabled;
        }
    }
}
