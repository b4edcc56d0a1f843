/*
 * Lets the user, or an API caller, choose which profiler data the form shows, and keeps the View
 * and code-module menus in step with that choice. It also builds the goto-location and
 * select-associated menus from the current selection. Showing module loads, module unloads,
 * process models, adapters or added mechanisms first clears engine ProfilerOptions bits or turns
 * on module profiling, prompting unless the call is from the API; hiding never prompts.
 * HideDataThatIsNotBeingCollectedByTheEngine works the other way and hides whatever the engine
 * settings leave uncollected. DropDownOpening handlers recompute checkmarks and dynamic items each
 * time a menu opens, and the goto methods set mBringToFrontOnGotoLocation for the UI message
 * handler to consume.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Interop.UI;
using NationalInstruments.TestStand.Utility;

namespace NationalInstruments.TestStand.Profiler
{
    internal partial class ProfilerForm : Form
    {
        //-----------------------------------
        //Private members
        private bool PromptToTurnOffOptimizations()
        {
            //This method can cause reentrancy if user triggers an event after
            //it is called. This can cause its close method to be called immediately
            //so we need to protect against that
            mDoNotCloseMenu = false;
            // Returns true only when the message box reports 1; any other result counts as
            // declining, and every caller then leaves the engine settings unchanged.
            return (Engine.DisplayMessageBox(GetResourceString("PROMPT_TO_TURN_OFF_OPTIMIZATIONS_DIALOG_TITLE"),
                GetResourceString("PROMPT_TO_TURN_OFF_OPTIMIZATIONS"), default(MsgBoxTypes),
                65536, 1) == 1);
        }

        /// <summary>
        /// Returns true when none of the given bits are set in Engine.ProfilerOptions, or once they
        /// have been cleared; returns false only if the user declines the prompt. API callers clear
        /// the bits without a prompt. Example: engine options 0x30 with profilerOptions 16 become
        /// 0x20 after acceptance.
        /// </summary>
        private bool EnsureOptimizationsAreOffBeforeShowingData(int profilerOptions, bool fromAPI)
        {
            if ((Engine.ProfilerOptions & profilerOptions) != 0)
            {
                //prompt to turn off optimizations

                if (fromAPI || PromptToTurnOffOptimizations())
                {
                    IEngine engine = Engine;
                    // Only the requested bits are cleared, so other options already set on the
                    // engine keep their values.
                    engine.ProfilerOptions = engine.ProfilerOptions & ~profilerOptions;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Hides each mechanism, adapter, module load/unload view or process-model view whose
        /// feeding engine setting stops collection. Everything found is hidden in one pass, and the
        /// single warning box appears only when at least one thing was hidden.
        /// </summary>
        private void HideDataThatIsNotBeingCollectedByTheEngine()
        {
            // Only mechanisms that are visible now and whose option bit is set end up here, so
            // data that is already hidden does not set off the warning.
            MechanismFlags flags = ProfilerOptionsToMechanismFlags(Engine.ProfilerOptions) & VisibleMechanisms;
            int numAdapters = Engine.NumAdapters;
            List<string> keyNames = new List<string>();

            for (int i = 0; i < numAdapters; i++)
            {
                Adapter adapter = Engine.GetAdapter(i);
                string adapterKeyName = adapter.KeyName;
                // The None Adapter is excluded, and adapters that are already hidden are skipped
                // for the same reason as the mechanisms above.
                if (adapterKeyName != "None Adapter" && !Engine.GetModuleProfiling(adapterKeyName) && !GetAdapterHidden(adapterKeyName))
                {
                    keyNames.Add(adapterKeyName);
                }
            }

            // Each bit is the one the matching SetShow method requires to be clear before showing.
            // The view counts only if it is currently shown, e.g. bit 4 set with module loads
            // already hidden gives false.
            bool hideModuleLoad = (Engine.ProfilerOptions & 4) != 0 && ShowModuleLoads;
            bool hideModuleUnload = (Engine.ProfilerOptions & 8) != 0 && ShowModuleUnloads;
            bool hideThreadsAndProcesses = (Engine.ProfilerOptions & 64) != 0 && ShowProcessModels;

            // This one test gates both the hiding and the warning, so a call where nothing needs
            // hiding changes nothing and shows nothing.
            if (flags != MechanismFlags.None || keyNames.Count != 0 || hideModuleLoad || hideModuleUnload || hideThreadsAndProcesses)
            {
                SetVisibleMechanisms(VisibleMechanisms & ~flags, false);
                foreach (string keyName in keyNames)
                {
                    // SetAdapterHidden prompts only when unhiding, so hiding adapters here never
                    // opens a dialog.
                    SetAdapterHidden(keyName, true);
                }
                // SetShowModuleLoads, SetShowModuleUnloads and SetShowProcessModels short-circuit
                // on !value, so these hiding calls cannot prompt.
                if (hideModuleLoad)
                {
                    SetShowModuleLoads(false, false);
                }
                if (hideModuleUnload)
                {
                    SetShowModuleUnloads(false, false);
                }
                if (hideThreadsAndProcesses)
                {
                    SetShowProcessModels(false, false);
                }
                Engine.DisplayMessageBox(GetResourceString("HIDING_DATA_WARNING_TITLE"),
                    GetResourceString("HIDING_DATA"), default(MsgBoxTypes),
                    65536, 0);
            }
        }

        /// <summary>
        /// Maps engine option bits to mechanisms: 16 to Step, 2 to StepModule, 1 to StepTypeModule,
        /// and 32 to all eight synchronization mechanisms at once. Other bits add nothing. Example:
        /// 0x12 gives Step | StepModule.
        /// </summary>
        private MechanismFlags ProfilerOptionsToMechanismFlags(int profilerOptions)
        {
            MechanismFlags flags = MechanismFlags.None;

            if ((profilerOptions & 16) != 0)
            {
                flags |= MechanismFlags.Step;
            }
            if ((profilerOptions & 2) != 0)
            {
                flags |= MechanismFlags.StepModule;
            }
            if ((profilerOptions & 1) != 0)
            {
                flags |= MechanismFlags.StepTypeModule;
            }
            if ((profilerOptions & 32) != 0)
            {
                flags |= MechanismFlags.Lock | MechanismFlags.AutoSchedule | MechanismFlags.BatchSynchronization |
                    MechanismFlags.Notification | MechanismFlags.Queue | MechanismFlags.Rendezvous | MechanismFlags.Semaphore | MechanismFlags.Wait;
            }
            return flags;
        }

        /// <summary>
        /// Reverse of ProfilerOptionsToMechanismFlags, but lossy: any single synchronization flag
        /// sets bit 32, and mechanisms with no bit, such as UUT or Suspension, add nothing.
        /// Example: Lock alone gives 32, which maps back to all eight synchronization flags.
        /// </summary>
        private int MechanismFlagsToProfilerOptions(MechanismFlags flags)
        {
            int profilerOptions = 0;
            if ((flags & MechanismFlags.Step) != 0)
            {
                profilerOptions |= 16;
            }
            if ((flags & MechanismFlags.StepModule) != 0)
            {
                profilerOptions |= 2;
            }
            if ((flags & MechanismFlags.StepTypeModule) != 0)
            {
                profilerOptions |= 1;
            }
            if ((flags & (MechanismFlags.Lock | MechanismFlags.AutoSchedule | MechanismFlags.BatchSynchronization |
                MechanismFlags.Notification | MechanismFlags.Queue | MechanismFlags.Rendezvous | MechanismFlags.Semaphore | MechanismFlags.Wait)) != 0)
            {
                profilerOptions |= 32;
            }

            return profilerOptions;
        }

        /// <summary>
        /// Only flags being added are checked, so removing mechanisms always returns true without a
        /// prompt. Example: old Step and new Step | Lock add Lock, which needs bit 32. If the
        /// engine has bit 32 clear, this returns true at once; otherwise
        /// EnsureOptimizationsAreOffBeforeShowingData decides.
        /// </summary>
        private bool CanSetMechanismFlags(MechanismFlags oldFlags, MechanismFlags newFlags, bool fromAPI)
        {
            MechanismFlags addedFlags = newFlags & ~oldFlags;
            int addedOptions = MechanismFlagsToProfilerOptions(addedFlags);
            return (Engine.ProfilerOptions & addedOptions) == 0 || EnsureOptimizationsAreOffBeforeShowingData(addedOptions, fromAPI);
        }

        private void showProcessModelsMenuItem_Click(object sender, EventArgs e)
        {
            using (new HourGlass())
            {
                // Set before the change; if a prompt appears, PromptToTurnOffOptimizations sets it
                // back to false.
                mDoNotCloseMenu = true;
                // The item's new Checked state is the requested value. If the prompt is declined
                // nothing changes, and the checkmark is corrected the next time
                // UpdateViewMenuCheckmarks runs.
                SetShowProcessModels(showProcessModelsMenuItem.Checked, false);
            }
        }

        //-----------------------------------
        //Internal members
        public bool ShowProcessModels
        {
            get
            {
                // Inverse of the analyzer's IgnoreProcessModelEvents, so ignoring those events
                // reads as not showing them.
                return !ProfilerComponent.EventAnalyzer.IgnoreProcessModelEvents;
            }
        }

        public void SetShowProcessModels(bool value, bool fromAPI)
        {
            // Hiding applies at once. Showing applies only after bit 64 is clear in the engine
            // options, so a declined prompt leaves the setting as it was.
            if (!value || EnsureOptimizationsAreOffBeforeShowingData(64, fromAPI))
            {
                ProfilerComponent.EventAnalyzer.IgnoreProcessModelEvents = !value;
            }
        }

        private void showWaitsMenuItem_Click(object sender, EventArgs e)
        {
            mDoNotCloseMenu = true;
            // Unlike the other show settings, blocked threads change with no option check or
            // prompt.
            ShowBlockedThreads = showWaitsMenuItem.Checked;
        }

        public bool ShowBlockedThreads
        {
            get
            {
                return ProfilerComponent.ShowWaits;
            }
            set
            {
                ProfilerComponent.ShowWaits = value;
            }
        }

        private void viewMenu_DropDownOpening(object sender, EventArgs e)
        {
            // Goto items and checkmarks are rebuilt on every opening, so they follow the current
            // selection and settings rather than the state when the menu was last shown.
            UpdateGotoLocationMenuItems();
            UpdateViewMenuCheckmarks();
        }

        private void UpdateViewMenuCheckmarks()
        {
            // VisibleMechanisms is read once, and each mechanism item takes its check from one
            // flag; waits and process models come from their own properties.
            MechanismFlags flags = VisibleMechanisms;
            discardHiddenEventsMenuItem.Checked = ProfilerComponent.EventAnalyzer.DiscardHiddenEvents;
            showStepsMenuItem.Checked = (flags & MechanismFlags.Step) != 0;
            showUUTsBatchesAndLotsMenuItem.Checked = (flags & MechanismFlags.UUT) != 0;
            showWaitsMenuItem.Checked = ShowBlockedThreads;
            showProcessModelsMenuItem.Checked = ShowProcessModels;
            showSuspensionsMenuItem.Checked = (flags & MechanismFlags.Suspension) != 0;
        }

        private void showSynchronizationSubMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            UpdateSyncronizationMenuCheckmarks();
        }

        private void UpdateSyncronizationMenuCheckmarks()
        {
            MechanismFlags flags = VisibleMechanisms;
            showAutoSchedulingMenuItem.Checked = (flags & MechanismFlags.AutoSchedule) != 0;
            showLocksMenuItem.Checked = (flags & MechanismFlags.Lock) != 0;
            showBatchMenuItem.Checked = (flags & MechanismFlags.BatchSynchronization) != 0;
            showQueuesMenuItem.Checked = (flags & MechanismFlags.Queue) != 0;
            showWaitOperationsMenuItem.Checked = (flags & MechanismFlags.Wait) != 0;
            showRendezvousMenuItem.Checked = (flags & MechanismFlags.Rendezvous) != 0;
            showSemaphoresMenuItem.Checked = (flags & MechanismFlags.Semaphore) != 0;
            showNotificationsMenuItem.Checked = (flags & MechanismFlags.Notification) != 0;

            // All is checked only when all eight synchronization flags are set, and None (below)
            // only when none are, so a partial set leaves both unchecked.
            showAllSynchronizationOperationsMenuItem.Checked =
                (flags & (MechanismFlags.Lock | MechanismFlags.AutoSchedule | MechanismFlags.BatchSynchronization |
                MechanismFlags.Notification | MechanismFlags.Queue | MechanismFlags.Rendezvous | MechanismFlags.Semaphore | MechanismFlags.Wait)) ==
                (MechanismFlags.Lock | MechanismFlags.AutoSchedule | MechanismFlags.BatchSynchronization |
                MechanismFlags.Notification | MechanismFlags.Queue | MechanismFlags.Rendezvous | MechanismFlags.Semaphore | MechanismFlags.Wait);
            showNoSynchronizationMenuItem.Checked =
                (flags & (MechanismFlags.Lock | MechanismFlags.AutoSchedule | MechanismFlags.BatchSynchronization |
                MechanismFlags.Notification | MechanismFlags.Queue | MechanismFlags.Rendezvous | MechanismFlags.Semaphore | MechanismFlags.Wait)) == 0;
        }

        private void ToggleAdapter(string adapterKeyName)
        {
            // Unhiding can be declined inside SetAdapterHidden, in which case the adapter stays
            // hidden.
            SetAdapterHidden(adapterKeyName, !GetAdapterHidden(adapterKeyName));
        }

        public void SetAdapterHidden(string adapterKeyName, bool hidden)
        {
            // Unhiding an adapter whose module profiling is off first prompts, with no API bypass
            // here. Accepting turns profiling on for that adapter; declining returns without
            // touching visibility.
            if (!hidden && !Engine.GetModuleProfiling(adapterKeyName))
            {
                if (PromptToTurnOffOptimizations())
                {
                    Engine.SetModuleProfiling(adapterKeyName, true);
                }
                else
                {
                    return;
                }
            }
            // Reached when hiding, when profiling was already on, or after the prompt turned it
            // on.
            ProfilerComponent.EventAnalyzer.SetAdapterHidden(adapterKeyName, hidden);
        }

        public bool GetAdapterHidden(string adapterKeyName)
        {
            // Reads straight from the event analyzer; changes should go through SetAdapterHidden
            // so the module-profiling check runs.
            return ProfilerComponent.EventAnalyzer.GetAdapterHidden(adapterKeyName);
        }

        public bool ShowModuleLoads
        {
            get
            {
                // Reads the analyzer flag directly; changes go through SetShowModuleLoads so the
                // option check runs.
                return ProfilerComponent.EventAnalyzer.ShowModuleLoads;
            }
        }

        public void SetShowModuleLoads(bool value, bool fromAPI)
        {
            // Showing requires bit 4 to be clear in the engine options; hiding applies without
            // checks.
            if (!value || EnsureOptimizationsAreOffBeforeShowingData(4, fromAPI))
            {
                ProfilerComponent.EventAnalyzer.ShowModuleLoads = value;
            }
        }

        public bool ShowModuleUnloads
        {
            get
            {
                return ProfilerComponent.EventAnalyzer.ShowModuleUnloads;
            }
        }

        public void SetShowModuleUnloads(bool value, bool fromAPI)
        {
            // Same pattern as SetShowModuleLoads, using bit 8.
            if (!value || EnsureOptimizationsAreOffBeforeShowingData(8, fromAPI))
            {
                ProfilerComponent.EventAnalyzer.ShowModuleUnloads = value;
            }
        }

        private bool IsAnyAdapterNotCollectingData()
        {
            // True if any adapter other than the None Adapter has module profiling off; the loop
            // stops at the first one found.
            int numAdapters = Engine.NumAdapters;
            for (int i = 0; i < numAdapters; i++)
            {
                Adapter adapter = Engine.GetAdapter(i);
                string adapterKeyName = adapter.KeyName;
                if (adapterKeyName != "None Adapter" && !Engine.GetModuleProfiling(adapterKeyName))
                {
                    return true;
                }
            }
            return false;
        }

        private void SetAllAdaptersToCollectData()
        {
            // Turns module profiling on for every adapter except the None Adapter, without
            // prompting; ShowOrHideEverything prompts before calling it.
            int numAdapters = Engine.NumAdapters;
            for (int i = 0; i < numAdapters; i++)
            {
                Adapter adapter = Engine.GetAdapter(i);
                string adapterKeyName = adapter.KeyName;
                if (adapterKeyName != "None Adapter")
                {
                    Engine.SetModuleProfiling(adapterKeyName, true);
                }
            }
        }

        /// <summary>
        /// Shared body of ShowEverything and ShowNothing. Showing checks collection first and
        /// prompts once unless fromAPI. Acceptance enables profiling on all adapters and clears the
        /// low eight option bits, while declining returns with nothing changed. Hiding skips every
        /// check.
        /// </summary>
        private void ShowOrHideEverything(bool visible, bool fromAPI)
        {
            //If showing everything, prompt to turn off optimizations and if code modules
            //aren't turned on, prompt to turn them on.
            int optimizationOptionsMask = 255;

            // Mask 255 covers every option bit used in this file (1, 2, 4, 8, 16, 32, 64), so
            // clearing it meets all the per-setting checks at once.
            if (visible)
            {
                if (IsAnyAdapterNotCollectingData() || (Engine.ProfilerOptions & optimizationOptionsMask) != 0)
                {
                    if (fromAPI || PromptToTurnOffOptimizations())
                    {
                        SetAllAdaptersToCollectData();
                        Engine.ProfilerOptions = Engine.ProfilerOptions & ~optimizationOptionsMask;
                    }
                    else
                    {
                        return;
                    }
                }
            }

            // Visibility is set on the analyzer directly, which bypasses SetAdapterHidden and so
            // causes no further prompts; every adapter, the None Adapter included, is set.
            int numAdapters = Engine.NumAdapters;
            for (int i = 0; i < numAdapters; i++)
            {
                Adapter adapter = Engine.GetAdapter(i);
                string adapterKeyName = adapter.KeyName;
                ProfilerComponent.EventAnalyzer.SetAdapterHidden(adapterKeyName, !visible);
            }
            ProfilerComponent.EventAnalyzer.ShowModuleLoads = visible;
            ProfilerComponent.EventAnalyzer.ShowModuleUnloads = visible;
            ProfilerComponent.EventAnalyzer.IgnoreProcessModelEvents = !visible;
            // ~0 sets every bit, so all mechanisms become visible, including any not named in this
            // file.
            ProfilerComponent.EventAnalyzer.VisibleMechanisms = visible ? (MechanismFlags)(~0) : MechanismFlags.None;
            ProfilerComponent.ShowWaits = visible;
            // One refresh after all settings have changed, instead of one per setting.
            ProfilerComponent.DoUpdate(false);
        }

        public void ShowEverything(bool fromAPI)
        {
            // Public entry for showing all data; fromAPI suppresses the single prompt.
            ShowOrHideEverything(true, fromAPI);
        }

        public void ShowNothing(bool fromAPI)
        {
            // Hiding never prompts, so fromAPI has no effect on this path.
            ShowOrHideEverything(false, fromAPI);
        }

        //-----------------------------------
        //Private members
        private void showCodeModulesSubMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Passes true so the adapter items are rebuilt from the engine's current adapter list
            // on every opening.
            UpdateCodeModuleMenuCheckmarks(true);
        }

        /// <summary>
        /// Adapter items sit between aboveAdaptersSeparatorMenuItem and
        /// belowAdaptersSeparatorMenuItem. With rebuildMenu they are removed and recreated; without
        /// it, only the checks on existing items are updated. anyChecked and allChecked arrive
        /// holding the fixed items' results, and this method only ever sets them to true and false
        /// respectively.
        /// </summary>
        private void UpdateAdapterMenuItems(ref bool anyChecked, ref bool allChecked, bool rebuildMenu)
        {
            int numAdapters = Engine.NumAdapters;
            ToolStripItemCollection dropDownItems = showCodeModulesSubMenuItem.DropDownItems;
            int aboveAdaptersSeparatorIndex = -1;
            int belowAdaptersSeparatorIndex = -1;
            //find the index of the above/below separators and, if rebuilding the menu, remove
            //the surrounding adapters
            for (int ix = dropDownItems.Count - 1; ix >= 0; ix--)
            {
                // The scan runs from the end, so the below separator is met first and only items
                // between the two separators are removed. Removing at ix in a backward scan does
                // not shift the indices still to be visited.
                ToolStripItem item = dropDownItems[ix];
                if (item == aboveAdaptersSeparatorMenuItem)
                {
                    aboveAdaptersSeparatorIndex = ix;
                    break;
                }
                else if (item == belowAdaptersSeparatorMenuItem)
                {
                    belowAdaptersSeparatorIndex = ix;
                }
                else if (belowAdaptersSeparatorIndex >= 0)
                {
                    if (rebuildMenu)
                    {
                        dropDownItems.RemoveAt(ix);
                    }
                }
            }

            // j counts only adapters that get an item, so insert positions stay contiguous after
            // the above separator and follow the engine's adapter order.
            int j = 0;
            for (int i = 0; i < numAdapters; i++)
            {
                Adapter adapter = Engine.GetAdapter(i);
                string adapterKeyName = adapter.KeyName;
                bool hide = false;
                // The HTBasic Adapter is left out in 64-bit processes, and the None Adapter is
                // always left out; neither gets an item.
                if (Environment.Is64BitProcess && adapterKeyName == "HTBasic Adapter")
                {
                    hide = true;
                }
                // Skip the "None" Adapter...
                if (adapterKeyName == "None Adapter")
                {
                    hide = true;
                }

                if (!hide)
                {
                    ToolStripMenuItem item;
                    int insertIndex = aboveAdaptersSeparatorIndex + j + 1;
                    if (rebuildMenu)
                    {
                        // adapterKeyName is declared inside the loop, so each click handler
                        // captures its own adapter name.
                        item = new ToolStripMenuItem(adapter.DisplayName, null, (o, args) =>
                        {
                            mDoNotCloseMenu = true;
                            ToggleAdapter(adapterKeyName);
                        });
                    }
                    else
                    {
                        // Relies on the item at this position being the one an earlier rebuild
                        // made for this adapter; the as cast yields null for any other item type.
                        item = dropDownItems[insertIndex] as ToolStripMenuItem;
                    }
                    item.Checked = !GetAdapterHidden(adapterKeyName);
                    if (item.Checked)
                    {
                        anyChecked = true;
                    }
                    else
                    {
                        allChecked = false;
                    }
                    if (rebuildMenu)
                    {
                        dropDownItems.Insert(insertIndex, item);
                    }
                    j++;
                }
            }
        }

        private void UpdateCodeModuleMenuCheckmarks(bool rebuildMenu)
        {
            // The results for the four fixed module items seed anyChecked and allChecked before
            // the adapter items are folded in.
            MechanismFlags flags = VisibleMechanisms;
            showStepModulesMenuItem.Checked = (flags & MechanismFlags.StepModule) != 0;
            showStepTypeModulesMenuItem.Checked = (flags & MechanismFlags.StepTypeModule) != 0;
            moduleLoadsMenuItem.Checked = ShowModuleLoads;
            moduleUnloadsMenuItem.Checked = ShowModuleUnloads;

            bool anyChecked = showStepModulesMenuItem.Checked || showStepTypeModulesMenuItem.Checked || 
                moduleLoadsMenuItem.Checked || moduleUnloadsMenuItem.Checked;
            bool allChecked = showStepModulesMenuItem.Checked && showStepTypeModulesMenuItem.Checked &&
                moduleLoadsMenuItem.Checked && moduleUnloadsMenuItem.Checked;

            UpdateAdapterMenuItems(ref anyChecked, ref allChecked, rebuildMenu);

            // Example: with only step modules checked, anyChecked is true and allChecked is false,
            // so neither All nor None is checked.
            showAllModuleOperationsMenuItem.Checked = allChecked;
            showNoModuleOperationsMenuItem.Checked = !anyChecked;
        }

        private void mApplicationMgr_AfterUIMessageEvent(UIMessage uiMsg)
        {
            // Acts only while mBringToFrontOnGotoLocation is set, and the flag is reset whether or
            // not the location was found. A Locate message with no goto pending therefore leaves
            // the window order alone.
            if (uiMsg.Event == UIMessageCodes.UIMsg_Locate && mBringToFrontOnGotoLocation)
            {
                //NOTE: In the 1.0 release of the API, the uiMsg.ActiveXData was left as VT_EMPTY
                //for UIMsg_Locate messages that had LocationFound == FALSE. This bug was fixed in 
                //the second release of the 1.0 API.
                if (uiMsg.ActiveXData is Locations locations && locations.LocationFound)
                {
                    // Uses the active window of the calling thread and falls back to the engine's
                    // main application window handle. Nothing is done if both are zero.
                    IntPtr hWnd = Win32.GetActiveWindow();
                    if (hWnd == IntPtr.Zero)
                    {
                        hWnd = new IntPtr(Engine.AppMainHwnd);
                    }

                    if (hWnd != IntPtr.Zero)
                    {
                        Win32.SetForegroundWindow(new HandleRef(null, hWnd));
                    }
                }
                mBringToFrontOnGotoLocation = false;
            }
        }

        /// <summary>
        /// Groups actions by location in order of first appearance, keeping only actions that can
        /// go to that kind of location. uniqueLocations and the result share indices, so FindIndex
        /// on one picks the list in the other. Example: A at X, B at Y, C at X gives [[A, C], [B]].
        /// Each lookup is a linear search.
        /// </summary>
        private List<List<ActionRecord>> CombineActionsWithSameLocation(List<ActionRecord> actions, bool useFileLocations)
        {
            List<Location> uniqueLocations = new List<Location>();
            List<List<ActionRecord>> combinedActionLists = new List<List<ActionRecord>>();
            foreach (ActionRecord action in actions)
            {
                bool showMenuItem = useFileLocations ? action.CanGotoFileLocation : action.CanGotoExecutionLocation;

                if (showMenuItem)
                {
                    int listIndex = -1;
                    if (useFileLocations)
                    {
                        listIndex = uniqueLocations.FindIndex(
                            (Location location) => { return ActionRecord.LocationsAreIdentical(location, action.FileLocation); });
                    }
                    else
                    {
                        listIndex = uniqueLocations.FindIndex(
                            (Location location) => { return ActionRecord.LocationsAreIdentical(location, action.ExecutionLocation); });
                    }
                    // -1 means no earlier action shares this location, so a new group starts with
                    // this action.
                    if (listIndex == -1)
                    {
                        //No menu item has been added with this location. We need to make a new one.
                        uniqueLocations.Add(useFileLocations ? action.FileLocation : action.ExecutionLocation);
                        List<ActionRecord> records = new List<ActionRecord>();
                        records.Add(action);
                        combinedActionLists.Add(records);
                    }
                    else
                    {
                        //A menu item has already been added with this location. Add this action to the list of actions.
                        List<ActionRecord> records = combinedActionLists[listIndex];
                        records.Add(action);
                    }
                }
            }
            return combinedActionLists;
        }

        private void AddGotoLocationMenuItems(List<ActionRecord> actionRecords)
        {
            // File locations feed the sequence-file menus; execution locations feed the execution
            // menus below.
            List<List<ActionRecord>> combinedActions = CombineActionsWithSameLocation(actionRecords, true);

            //First do source menu items
            foreach (List<ActionRecord> combinedActionList in combinedActions)
            {
                ActionRecord firstAction = combinedActionList[0];
                string itemName = firstAction.StepName;
                // In a group, each distinct DisplayName gets one brace block listing its distinct
                // ProfilerStateDisplayName values. Example: actions at step Init named Lock with
                // states Acquire and Release give "Init {Lock - Acquire - Release}". A single
                // action gives "Init {Lock}" with no state.
                if (combinedActionList.Count > 1)
                {
                    Dictionary<string, List<string>> types = new Dictionary<string, List<string>>();
                    foreach (ActionRecord action in combinedActionList)
                    {
                        string typeName = action.DisplayName;
                        List<string> stateTypes;
                        if (!types.ContainsKey(typeName))
                        {
                            stateTypes = new List<string>();
                            types[typeName] = stateTypes;
                        }
                        else
                        {
                            stateTypes = types[typeName];
                        }
                        if (!stateTypes.Contains(action.ProfilerStateDisplayName))
                        {
                            stateTypes.Add(action.ProfilerStateDisplayName);
                        }
                    }
                    foreach (string key in types.Keys)
                    {
                        itemName = itemName + " {" + key;
                        foreach (string state in types[key])
                        {
                            itemName = itemName + " - " + state;
                        }
                        itemName += "}";
                    }
                }
                else
                {
                    itemName = itemName + " {" + firstAction.DisplayName + "}";
                }

                // Clicks go to the group's first action, since every action in a group shares this
                // location. The main and context menus get identical items.
                gotoSequenceFileMenuItem.DropDownItems.Add(itemName, null, (a, b) => GotoFileLocation(firstAction));
                gotoSequenceFileContextMenuItem.DropDownItems.Add(itemName, null, (a, b) => GotoFileLocation(firstAction));
            }

            //Now do callstack menu items.
            combinedActions = CombineActionsWithSameLocation(actionRecords, false);
            // Execution items give every action in the group its own brace block, without merging
            // repeated names or states.
            foreach (List<ActionRecord> combinedActionList in combinedActions)
            {
                ActionRecord firstAction = combinedActionList[0];
                string itemName = firstAction.StepName;
                if (combinedActionList.Count > 1)
                {
                    foreach (ActionRecord action in combinedActionList)
                    {
                        itemName = itemName + " {" + action.DisplayName + " - " + action.ProfilerStateDisplayName + "}";
                    }
                }
                else
                {
                    itemName = itemName + " {" + firstAction.DisplayName + "}";
                }

                gotoExecutionMenuItem.DropDownItems.Add(itemName, null, (a, b) => GotoExecutionLocation(firstAction));
                gotoExecutionContextMenuItem.DropDownItems.Add(itemName, null, (a, b) => GotoExecutionLocation(firstAction));
            }
        }

        private void GotoExecutionLocation(ActionRecord actionRecord)
        {
            using (new HourGlass())
            {
                // Set before the goto, so any Locate message handled from then on finds it set and
                // brings the window forward.
                this.mBringToFrontOnGotoLocation = true;
                actionRecord.GotoExecutionLocation();
            }
        }

        private void GotoFileLocation(ActionRecord actionRecord)
        {
            using (new HourGlass())
            {
                // Same as GotoExecutionLocation but for the action's file location.
                this.mBringToFrontOnGotoLocation = true;
                actionRecord.GotoFileLocation();
            }
        }

        private void UpdateGotoLocationMenuItems()
        {
            // All four goto dropdowns are cleared first; otherwise items would pile up with each
            // opening.
            gotoSequenceFileMenuItem.DropDownItems.Clear();
            gotoExecutionContextMenuItem.DropDownItems.Clear();
            gotoSequenceFileContextMenuItem.DropDownItems.Clear();
            gotoExecutionMenuItem.DropDownItems.Clear();
            List<ActionRecord> actions = new List<ActionRecord>();
            // Actions come from the focused record of the events, operations or items tab. The
            // threads and executions tabs supply none, which leaves both goto menus disabled.
            if (listsTabControl.SelectedTab == eventsTabPage)
            {
                ActionRecord actionRecord = ProfilerComponent.ActionSelection.FocusItem as ActionRecord;
                if (actionRecord != null)
                {
                    actions.Add(actionRecord);
                }
            }
            else if (listsTabControl.SelectedTab == operationsTabPage)
            {
                OperationRecord operationRecord = ProfilerComponent.OperationSelection.FocusItem as OperationRecord;
                if (operationRecord != null)
                {
                    foreach(ActionRecord action in operationRecord.Actions)
                    {
                        actions.Add(action);
                    }
                }
            }
            else if (listsTabControl.SelectedTab == itemsTabPage)
            {
                ItemRecord itemRecord = ProfilerComponent.ItemSelection.FocusItem as ItemRecord;
                if (itemRecord != null)
                {
                    foreach (OperationRecord operationRecord in itemRecord.Operations)
                    {
                        foreach (ActionRecord action in operationRecord.Actions)
                        {
                            actions.Add(action);
                        }
                    }
                }
            }
            AddGotoLocationMenuItems(actions);
            gotoSequenceFileMenuItem.Enabled = gotoSequenceFileMenuItem.DropDownItems.Count > 0;
            gotoExecutionMenuItem.Enabled = gotoExecutionMenuItem.DropDownItems.Count > 0;
            // Context menu items take the same enabled state as their main menu counterparts.
            gotoSequenceFileContextMenuItem.Enabled = gotoSequenceFileMenuItem.Enabled;
            gotoExecutionContextMenuItem.Enabled = gotoExecutionMenuItem.Enabled;
        }

        private void selectedAssociatedSubMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Recomputed on each opening so the enabled states match the selection at that moment.
            UpdateSelectAssociatedItemsMenuItems();
        }

        private void UpdateSelectAssociatedItemsMenuItems()
        {
            // These lists are fields reused by the select menu items, so they are emptied before
            // each rebuild.
            mAssociatedEventSelection.Clear();
            mAssociatedOperationSelection.Clear();
            mAssociatedThreadSelection.Clear();
            mAssociatedExecutionSelection.Clear();
            mAssociatedItemSelection.Clear();
            // Every selected record on the active tab is walked through its links to related
            // records. The list for the tab's own type stays empty, except on the events tab.
            if (listsTabControl.SelectedTab == eventsTabPage)
            {
                foreach (ActionRecord action in ProfilerComponent.ActionSelection.SelectedItems)
                {
                    foreach (ActionRecord a in action.OperationRecord.Actions)
                    {
                        // Includes the selected action itself along with the other actions of its
                        // operation.
                        mAssociatedEventSelection.Add(a.AnalyzerCollectionIndex);
                    }
                    mAssociatedOperationSelection.Add(action.OperationRecord.AnalyzerCollectionIndex);
                    mAssociatedThreadSelection.Add(action.ThreadRecord.AnalyzerCollectionIndex);
                    mAssociatedExecutionSelection.Add(action.ThreadRecord.ExecutionRecord.AnalyzerCollectionIndex);
                    mAssociatedItemSelection.Add(action.ItemRecord.AnalyzerCollectionIndex);
                }
            }
            else if (listsTabControl.SelectedTab == operationsTabPage)
            {
                foreach (OperationRecord operation in ProfilerComponent.OperationSelection.SelectedItems)
                {
                    foreach (ActionRecord a in operation.Actions)
                    {
                        mAssociatedEventSelection.Add(a.AnalyzerCollectionIndex);
                    }
                    mAssociatedThreadSelection.Add(operation.ThreadRecord.AnalyzerCollectionIndex);
                    mAssociatedExecutionSelection.Add(operation.ThreadRecord.ExecutionRecord.AnalyzerCollectionIndex);
                    mAssociatedItemSelection.Add(operation.ItemRecord.AnalyzerCollectionIndex);
                }
            }
            else if (listsTabControl.SelectedTab == threadsTabPage)
            {
                foreach (ThreadRecord thread in ProfilerComponent.ThreadSelection.SelectedItems)
                {
                    foreach (ActionRecord a in thread.Actions)
                    {
                        mAssociatedEventSelection.Add(a.AnalyzerCollectionIndex);
                    }
                    foreach (OperationRecord operation in thread.Operations)
                    {
                        mAssociatedOperationSelection.Add(operation.AnalyzerCollectionIndex);
                    }
                    mAssociatedExecutionSelection.Add(thread.ExecutionRecord.AnalyzerCollectionIndex);
                    foreach (ItemRecord item in thread.Items)
                    {
                        mAssociatedItemSelection.Add(item.AnalyzerCollectionIndex);
                    }
                }
            }
            else if (listsTabControl.SelectedTab == executionsTabPage)
            {
                foreach (ExecutionRecord execution in ProfilerComponent.ExecutionSelection.SelectedItems)
                {
                    // Executions reach actions, operations and items only through their threads.
                    foreach (ThreadRecord thread in execution.Threads)
                    {
                        mAssociatedThreadSelection.Add(thread.AnalyzerCollectionIndex);
                        foreach (ActionRecord a in thread.Actions)
                        {
                            mAssociatedEventSelection.Add(a.AnalyzerCollectionIndex);
                        }
                        foreach (OperationRecord operation in thread.Operations)
                        {
                            mAssociatedOperationSelection.Add(operation.AnalyzerCollectionIndex);
                        }
                        foreach (ItemRecord item in thread.Items)
                        {
                            mAssociatedItemSelection.Add(item.AnalyzerCollectionIndex);
                        }
                    }
                }
            }
            else if (listsTabControl.SelectedTab == itemsTabPage)
            {
                foreach (ItemRecord item in ProfilerComponent.ItemSelection.SelectedItems)
                {
                    foreach (ThreadRecord thread in item.Threads)
                    {
                        mAssociatedThreadSelection.Add(thread.AnalyzerCollectionIndex);
                        mAssociatedExecutionSelection.Add(thread.ExecutionRecord.AnalyzerCollectionIndex);
                    }
                    foreach (OperationRecord operation in item.Operations)
                    {
                        mAssociatedOperationSelection.Add(operation.AnalyzerCollectionIndex);
                        foreach (ActionRecord action in operation.Actions)
                        {
                            mAssociatedEventSelection.Add(action.AnalyzerCollectionIndex);
                        }
                    }
                }
            }
            // Each list goes through ListSelection.Clean before its count decides whether the
            // matching main and context menu items are enabled.
            ListSelection.Clean(mAssociatedEventSelection);
            ListSelection.Clean(mAssociatedOperationSelection);
            ListSelection.Clean(mAssociatedThreadSelection);
            ListSelection.Clean(mAssociatedExecutionSelection);
            ListSelection.Clean(mAssociatedItemSelection);
            selectEventsMenuItem.Enabled = mAssociatedEventSelection.Count > 0;
            selectOperationsMenuItem.Enabled = mAssociatedOperationSelection.Count > 0;
            selectThreadsMenuItem.Enabled = mAssociatedThreadSelection.Count > 0;
            selectExecutionsMenuItem.Enabled = mAssociatedExecutionSelection.Count > 0;
            selectItemsMenuItem.Enabled = mAssociatedItemSelection.Count > 0;
            selectEventsContextMenuItem.Enabled = selectEventsMenuItem.Enabled;
            selectOperationsContextMenuItem.Enabled = selectOperationsMenuItem.Enabled;
            selectThreadsContextMenuItem.Enabled = selectThreadsMenuItem.Enabled;
            selectExecutionsContextMenuItem.Enabled = selectExecutionsMenuItem.Enabled;
            selectItemsContextMenuItem.Enabled = selectItemsMenuItem.Enabled;
        }

        private ListSelection GetActiveSelection()
        {
            // Returns null when GetActiveProfilerControl(false) returns null or the selected tab
            // is none of the five list tabs.
            if (GetActiveProfilerControl(false) != null)
            {
                if (listsTabControl.SelectedTab == eventsTabPage)
                {
                    return ProfilerComponent.ActionSelection;
                }
                else if (listsTabControl.SelectedTab == operationsTabPage)
                {
                    return ProfilerComponent.OperationSelection;
                }
                else if (listsTabControl.SelectedTab == threadsTabPage)
                {
                    return ProfilerComponent.ThreadSelection;
                }
                else if (listsTabControl.SelectedTab == executionsTabPage)
                {
                    return ProfilerComponent.ExecutionSelection;
                }
                else if (listsTabControl.SelectedTab == itemsTabPage)
                {
                    return ProfilerComponent.ItemSelection;
                }
            }
            return null;
        }

        private bool CanDeleteSelectedItems()
        {
            // True only when an active selection exists and holds at least one item.
            ListSelection selection = GetActiveSelection();
            return selection != null && selection.Count > 0;
        }
    }
}
