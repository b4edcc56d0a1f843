/*
 * Main profiler window. It holds six tables and two timeline graphs, all connected to one
 * ProfilerComponent, and turns menu, button and timer input into calls on that component and its
 * EventAnalyzer. The constructor localizes the designer texts, wires up every control and graph
 * callback, and subscribes to the application manager's UI messages when there is one. Zoom state
 * is kept in step both ways: the zoom properties set the graph and its AUTO_FIT box, and the box
 * handlers go back through those properties. Clears either run at once or wait for a timer tick.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Interop.UI;
using NationalInstruments.TestStand.Utility;

namespace NationalInstruments.TestStand.Profiler
{
	internal partial class ProfilerForm : System.Windows.Forms.Form
	{
		#region Designer fields

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Its ticks drive the DelayedClear check in ProfilerToolTimer_Tick, so a delayed clear can
		/// fire up to one tick late.
		/// </summary>
		private System.Windows.Forms.Timer ProfilerToolTimer;
		private System.Windows.Forms.SplitContainer dataViewersVersusGlobalControlsSplitContainer;
		private System.Windows.Forms.SplitContainer graphsVersusListsSplitContainer;
		private System.Windows.Forms.TabControl graphsTabControl;
		private System.Windows.Forms.TabPage itemUsagePerThreadTab;
		private System.Windows.Forms.SplitContainer threadGraphAndControlsSplitContainer;
		private ItemUsagePerThreadControl itemGraph;
		private System.Windows.Forms.CheckBox itemGraphZoomAutoFitCheckBox;
		private System.Windows.Forms.Label perThreadInUseLegendLabel;
		private System.Windows.Forms.Label perThreadBlockedLegendLabel;
		private System.Windows.Forms.Label perThreadLoadUnloadLegendLabel;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label itemGraphZoomLabel;
		private System.Windows.Forms.NumericUpDown itemGraphZoomPercent;
		private System.Windows.Forms.TabPage threadUsagePerItemTabPage;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private ThreadUsagePerItemControl threadGraph;
		private System.Windows.Forms.CheckBox threadGraphZoomAutoFitCheckBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label threadGraphZoomLabel;
		private System.Windows.Forms.NumericUpDown threadGraphZoomPercent;
		private System.Windows.Forms.TabControl listsTabControl;
		private System.Windows.Forms.TabPage summaryTabPage;
		private SummaryControl summaryControl;
		private System.Windows.Forms.TabPage itemsTabPage;
		private ItemsControl itemsControl;
		private System.Windows.Forms.TabPage executionsTabPage;
		private ExecutionsControl executionsControl;
		private System.Windows.Forms.TabPage threadsTabPage;
		private ThreadsControl threadsControl;
		private System.Windows.Forms.TabPage operationsTabPage;
		private OperationsControl operationsControl;
		private System.Windows.Forms.TabPage eventsTabPage;
		private EventsControl eventsControl;
		private System.Windows.Forms.Button collectDataButton;
		private System.Windows.Forms.ImageList collectDataButtonImages;
		private System.Windows.Forms.Button updateButton;
		private System.Windows.Forms.ImageList updateButtonImages;
		private System.Windows.Forms.Label hideShortOperationsLabel;
		private System.Windows.Forms.NumericUpDown minimumOperationLengthNumericUpDown;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.ToolStripContainer toolStripContainer;
		private System.Windows.Forms.MenuStrip menuStrip;
		private System.Windows.Forms.ToolStripMenuItem fileMenu;
		private System.Windows.Forms.ToolStripMenuItem openMenuItem;
		private System.Windows.Forms.ToolStripMenuItem mergeMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem optimizeProfilingSpeedMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
		private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editMenu;
		private System.Windows.Forms.ToolStripMenuItem copyMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem selectAllMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectAllIntersectingTimespanMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectAllWithinTimespanMenuItem;
		private System.Windows.Forms.ToolStripMenuItem invertSelectionMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem moveSelectedOperationsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem diffSelectedThreadsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewMenu;
		private System.Windows.Forms.ToolStripMenuItem showWaitsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showProcessModelsMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
		private System.Windows.Forms.ToolStripMenuItem showCodeModulesSubMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showStepModulesMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showStepTypeModulesMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem moduleLoadsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem moduleUnloadsMenuItem;
		private System.Windows.Forms.ToolStripSeparator aboveAdaptersSeparatorMenuItem;
		private System.Windows.Forms.ToolStripSeparator belowAdaptersSeparatorMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showAllModuleOperationsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showNoModuleOperationsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showSynchronizationSubMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showLocksMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showAutoSchedulingMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showBatchMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showWaitOperationsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showRendezvousMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showQueuesMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showNotificationsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showSemaphoresMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem showAllSynchronizationOperationsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showNoSynchronizationMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showStepsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem showUUTsBatchesAndLotsMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem7;
		private System.Windows.Forms.ToolStripMenuItem selectedAssociatedSubMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectItemsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectExecutionsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectThreadsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectOperationsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectEventsMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem gotoSequenceFileMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gotoExecutionMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem8;
		private System.Windows.Forms.ToolStripMenuItem discardHiddenEventsMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
		private System.Windows.Forms.ToolStripMenuItem zoomInToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem zoomOutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem zoomToSelectionToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem timeUnitsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem secondsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem millisecondsMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpMenu;
		private System.Windows.Forms.ToolStripMenuItem helpOverviewMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpTopicMenuItem;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem copyContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteContextMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem9;
		private System.Windows.Forms.ToolStripMenuItem selectAllContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectAllIntersectingTimeSpanContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectAllWithinTimeSpanContextMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
		private System.Windows.Forms.ToolStripMenuItem selectAssociatedContextSubMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectItemsContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectExecutionsContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectThreadsContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectOperationsContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem selectEventsContextMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem moveSelectedOperationsContextMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripMenuItem gotoSequenceFileContextMenuItem;
		private System.Windows.Forms.ToolStripMenuItem gotoExecutionContextMenuItem;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Timer updateButtonAnimator;
		private System.Windows.Forms.ToolTip updateButtonToolTip;
		private System.Windows.Forms.ToolTip collectDataToolTip;
		/// <summary>
		/// Shared by all eight tables and graphs through Connect in the constructor. Its
		/// EventAnalyzer holds the visibility and time-unit settings that ResetToDefaults restores.
		/// </summary>
		private ProfilerComponent profilerComponent;
		private System.Windows.Forms.ToolStripMenuItem showSuspensionsMenuItem;

		#endregion

		// Ids collected by UpdateSelectAssociatedItemsMenuItems for the "select associated" commands.
		List<int> mAssociatedEventSelection = new List<int>();
		List<int> mAssociatedOperationSelection = new List<int>();
		List<int> mAssociatedThreadSelection = new List<int>();
		List<int> mAssociatedExecutionSelection = new List<int>();
		List<int> mAssociatedItemSelection = new List<int>();
		// Set by a menu click to keep the View menu open.
		bool mDoNotCloseMenu;
		// Set by a goto command; the next Locate message raises a window.
		bool mBringToFrontOnGotoLocation;
		// Menus open now; graph hover is off while any is.
		Dictionary<object, object> mOpenMenuSet = new Dictionary<object, object>();
		// Frame of the update button animation, 0..15.
		int mUpdateButtonAnimationIndex;
		/// <summary>
		/// Null when the engine's AppMgr option does not hold an ApplicationMgr; in that case no
		/// AfterUIMessageEvent handler is attached.
		/// </summary>
		ApplicationMgr mApplicationMgr;
		// When ProfilerToolTimer issues a DelayedClear; null when none is pending.
		DateTime? mDelayedClearTime;

		public ProfilerForm()
		{
			// Must run before the Localizer, which replaces the tag texts that InitializeComponent
			// sets on the controls.
			InitializeComponent();
			// Designer texts are tags; this also reaches the contextMenuStrip.
			new Localizer(Engine, null).LocalizeForm(this, EngineSingleton.DefaultCategory, false);

			// Every table and graph observes the same component and shares one context menu, so
			// the Edit and goto items on that menu act on whichever control is active.
			foreach (ProfilerBaseControl control in new ProfilerBaseControl[] { summaryControl, itemsControl, executionsControl, threadsControl, operationsControl, eventsControl, itemGraph, threadGraph })
			{
				control.Connect(profilerComponent);
				control.ContextMenuStrip = contextMenuStrip;
			}
			// The update flags are ignored; any update refreshes the buttons and the Edit menu
			// dimming.
			profilerComponent.UpdateCallback += flags => UpdateControls();

			itemGraph.NotifyPreZoomChange = ItemGraphZoomPercents_ConvertBack;
			threadGraph.NotifyPreZoomChange = ItemGraphZoomPercents_Convert;
			// Mouse-wheel zoom on each graph is routed to the form. NotifyZoomChanged reruns that
			// graph's update handler with EventArgs.Empty, so the number box can show the zoom the
			// graph settled on.
			itemGraph.NotifyZoomWheel = ChangeItemGraphZoom;
			threadGraph.NotifyZoomWheel = ChangeThreadGraphZoom;
			itemGraph.NotifyZoomChanged = () => OnItemGraphUpdate(itemGraph, EventArgs.Empty);
			threadGraph.NotifyZoomChanged = () => OnThreadGraphUpdate(threadGraph, EventArgs.Empty);
			itemGraph.NotifyPostMouseUp = OnItemsPane_Click;
			threadGraph.NotifyPostMouseUp = OnThreadsPane_Click;

			// Entering a table tab runs that table's own handler.
			threadsTabPage.Enter += OnThreadsTabPageEnter;
			operationsTabPage.Enter += OnOperationsTabPageEnter;
			itemsTabPage.Enter += OnItemsTabPageEnter;
			executionsTabPage.Enter += OnExecutionsTabPageEnter;
			eventsTabPage.Enter += OnEventsTabPageEnter;
			// Closing hooks on the View menu and its two submenus are where mDoNotCloseMenu is
			// acted on.
			viewMenu.DropDown.Closing += OnViewDropDownClosing;
			showSynchronizationSubMenuItem.DropDown.Closing += OnSynchronizationDropDownClosing;
			showCodeModulesSubMenuItem.DropDown.Closing += OnCodeModuleDropDownClosing;
			Activated += OnFormActivated;
			PreventGraphTrackingWhenAMenuIsOpen();

			mApplicationMgr = Engine.GetInternalOption(InternalOptions.InternalOptionAppMgr) as ApplicationMgr;
			if (mApplicationMgr != null)
			{
				mApplicationMgr.AfterUIMessageEvent += mApplicationMgr_AfterUIMessageEvent;
				// Detached on Closed, so that UI messages stop reaching the form once it has
				// closed.
				Closed += (sender, e) => mApplicationMgr.AfterUIMessageEvent -= mApplicationMgr_AfterUIMessageEvent;
			}

			// The window starts with the defaults.
			ResetToDefaults();
		}

		Engine Engine
		{
			// Goes through EngineSingleton on every access, so after EngineSingleton.Cleanup the
			// next use creates a new engine.
			get { return EngineSingleton.Engine; }
		}

		internal ProfilerComponent ProfilerComponent
		{
			get { return profilerComponent; }
		}

		OperationsControl OperationsControl
		{
			get { return operationsControl; }
		}

		internal string GetResourceString(string tag)
		{
			// Looks the tag up in the PROFILER_WINDOW category and returns an empty string when
			// the tag is missing.
			return EngineSingleton.GetResourceString(tag);
		}

		// The tab orders match the enums.
		public ProfilerGraph ActiveGraph
		{
			get { return (ProfilerGraph)graphsTabControl.SelectedIndex; }
			set { graphsTabControl.SelectedIndex = (int)value; }
		}

		public ProfilerTable ActiveTable
		{
			get { return (ProfilerTable)listsTabControl.SelectedIndex; }
			set { listsTabControl.SelectedIndex = (int)value; }
		}

		TimelineGraphControl ActiveGraphControl
		{
			// Any graph other than ItemUsagePerThread maps to threadGraph.
			get { return ActiveGraph == ProfilerGraph.ItemUsagePerThread ? (TimelineGraphControl)itemGraph : threadGraph; }
		}

		/// <summary>
		/// The active table when fromAPI, else the focused table or graph, else null.
		/// </summary>
		ProfilerBaseControl GetActiveProfilerControl(bool fromAPI)
		{
			// Assumes the first control of every table tab is a ProfilerBaseControl; otherwise the
			// cast throws.
			ProfilerBaseControl table = (ProfilerBaseControl)listsTabControl.SelectedTab.Controls[0];
			// API callers skip the focus test, so they act on the visible table even when the
			// window has no focus. For the UI, the focused table wins over the focused graph, and
			// nothing is chosen when neither has focus.
			if (fromAPI || table.ContainsFocus)
				return table;
			return ActiveGraphControl.ContainsFocus ? ActiveGraphControl : null;
		}

		IControlMenuItemFunctionality GetActiveIControlMenuItemFunctionality(bool fromAPI)
		{
			ProfilerBaseControl control = GetActiveProfilerControl(fromAPI);
			// Null when no control is active, which callers treat as nothing to do.
			return control != null ? control.IEditMenu : null;
		}

		public void SelectAll(bool fromAPI)
		{
			IControlMenuItemFunctionality functionality = GetActiveIControlMenuItemFunctionality(fromAPI);
			// Does nothing when there is no active control or it cannot select all.
			if (functionality != null && functionality.CanSelectAll)
				functionality.SelectAll();
		}

		public string Copy(bool fromAPI)
		{
			IControlMenuItemFunctionality functionality = GetActiveIControlMenuItemFunctionality(fromAPI);
			// Returns the copied text, or an empty string when there is no active control or it
			// cannot copy.
			return functionality != null && functionality.CanCopy ? functionality.Copy() : string.Empty;
		}

		// A mode or zoom set here also sets its AUTO_FIT box or number box.
		public ZoomModes ItemGraphZoomMode
		{
			get { return itemGraph.ZoomMode; }
			set
			{
				// The graph is set first, then the box is made to match: it is checked only for
				// FitToWindow.
				itemGraph.ZoomMode = value;
				itemGraphZoomAutoFitCheckBox.Checked = value == ZoomModes.FitToWindow;
			}
		}

		public ZoomModes ThreadGraphZoomMode
		{
			get { return threadGraph.ZoomMode; }
			set
			{
				threadGraph.ZoomMode = value;
				threadGraphZoomAutoFitCheckBox.Checked = value == ZoomModes.FitToWindow;
			}
		}

		// The graph clamps the zoom and reports it back through NotifyZoomChanged.
		public double ItemGraphZoomPercent
		{
			get { return itemGraph.ZoomPercent; }
			set
			{
				// Setting any percent switches to Manual first, which also clears the AUTO_FIT
				// box.
				ItemGraphZoomMode = ZoomModes.Manual;
				itemGraph.ZoomPercent = value;
			}
		}

		public double ThreadGraphZoomPercent
		{
			get { return threadGraph.ZoomPercent; }
			set
			{
				ThreadGraphZoomMode = ZoomModes.Manual;
				threadGraph.ZoomPercent = value;
			}
		}

		// Shows the graph's zoom without raising ValueChanged.
		void SetItemGraphZoomPercentNumericControl(decimal value)
		{
			// Without the unhook, showing a fit-to-window zoom would raise
			// itemGraphZoomPercent_ValueChanged and, through ItemGraphZoomPercent, force Manual
			// mode. NumericUpDown throws when the value lies outside its Minimum..Maximum.
			itemGraphZoomPercent.ValueChanged -= itemGraphZoomPercent_ValueChanged;
			itemGraphZoomPercent.Value = value;
			itemGraphZoomPercent.ValueChanged += itemGraphZoomPercent_ValueChanged;
		}

		void SetThreadGraphZoomPercentNumericControl(decimal value)
		{
			// Same unhook as for the item graph, so that displaying the value does not switch the
			// thread graph to Manual.
			threadGraphZoomPercent.ValueChanged -= threadGraphZoomPercent_ValueChanged;
			threadGraphZoomPercent.Value = value;
			threadGraphZoomPercent.ValueChanged += threadGraphZoomPercent_ValueChanged;
		}

		void ZoomToSelection()
		{
			// The graph turns itself to Manual.
			ActiveGraphControl.ZoomToSelection();
			// The graph changes its mode without going through the ZoomMode properties, so the box
			// is cleared here by hand.
			ActiveAutoFitCheckBox().Checked = false;
		}

		public bool DataCollectionEnabled
		{
			get { return ProfilerComponent.DataCollectionEnabled; }
			set
			{
				// Also refreshes the collect button image and text and the Edit menu dimming.
				ProfilerComponent.DataCollectionEnabled = value;
				UpdateControls();
			}
		}

		public bool DisplayUpdatesEnabled
		{
			get { return ProfilerComponent.Enabled; }
			set
			{
				// Only the update button image depends on this setting.
				ProfilerComponent.Enabled = value;
				UpdateUpdateButton();
			}
		}

		void UpdateUpdateButton()
		{
			// Image 0 is the disabled one; 1..16 animate while updates are on.
			updateButton.ImageIndex = DisplayUpdatesEnabled ? mUpdateButtonAnimationIndex + 1 : 0;
		}

		void UpdateControls()
		{
			// Image 0 and Running while collecting; image 1 and Paused otherwise.
			collectDataButton.ImageIndex = DataCollectionEnabled ? 0 : 1;
			collectDataButton.Text = DataCollectionEnabled ? "Running" : "Paused";
			UpdateUpdateButton();
			UpdateEditMenuDimming();
		}

		void UpdateEditMenuDimming()
		{
			// Uses focus (fromAPI false), so the items reflect the control the user last worked
			// in. The menu bar item and its context twin always get the same state.
			IControlMenuItemFunctionality functionality = GetActiveIControlMenuItemFunctionality(false);
			copyMenuItem.Enabled = copyContextMenuItem.Enabled = functionality != null && functionality.CanCopy;
			selectAllMenuItem.Enabled = selectAllContextMenuItem.Enabled = functionality != null && functionality.CanSelectAll;
			// Delete depends on CanDeleteSelectedItems rather than on the focused control.
			deleteMenuItem.Enabled = deleteContextMenuItem.Enabled = CanDeleteSelectedItems();
		}

		void SelectionOrFocusChanged(System.Windows.Forms.TabPage tabPage)
		{
			// The tab page argument is not used; any change just recomputes the dimming.
			UpdateEditMenuDimming();
		}

		/// <summary>
		/// Drops everything posted before this call; unprocessed queued events go too.
		/// </summary>
		public void Clear()
		{
			// Asks the component for a synchronization that also clears, then runs one update
			// without forcing excess data to be discarded.
			ProfilerComponent.RequestSynchronization(true, true);
			ProfilerComponent.DoUpdate(false);
		}

		public void DelayedClear(double seconds)
		{
			// Only one deadline is kept, so a later call replaces an earlier one. A zero or
			// negative delay clears on the next timer tick.
			mDelayedClearTime = DateTime.UtcNow.AddSeconds(seconds);
		}

		public void ProcessPendingProfilerEvents()
		{
			// Forces excess data to be discarded while catching up.
			ProcessPendingOutputMessages(true);
		}

		/// <summary>
		/// Returns when everything posted before the call is analysed. Messages are pumped while
		/// waiting, so the marker can come back whichever thread delivers it.
		/// </summary>
		void ProcessPendingOutputMessages(bool forceDiscardingOfExcessData)
		{
			// The returned count marks this request; HasSynchronized reports when the analyzer has
			// passed it.
			long synchronizingCount = ProfilerComponent.RequestSynchronization(false, false);
			ProfilerComponent.DoUpdate(forceDiscardingOfExcessData);
			// Also stops if the form is disposed, for example when it is closed during DoEvents,
			// so the loop cannot spin forever on a closed window.
			while (!ProfilerComponent.HasSynchronized(synchronizingCount) && !IsDisposed)
			{
				Application.DoEvents();
				// The 10 ms sleep keeps the wait from spinning at full load while other threads
				// deliver the marker.
				System.Threading.Thread.Sleep(10);
				ProfilerComponent.DoUpdate(forceDiscardingOfExcessData);
			}
		}

		/// <summary>
		/// Restores what the window starts with (the analyzer's and the designer's values), then
		/// hides what the engine does not collect.
		/// </summary>
		public void ResetToDefaults()
		{
			EventAnalyzer analyzer = ProfilerComponent.EventAnalyzer;
			// All mechanisms and every engine adapter are made visible first;
			// HideDataThatIsNotBeingCollectedByTheEngine runs later and narrows this down, and
			// running it earlier would have these lines undo it.
			analyzer.VisibleMechanisms = MechanismFlags.All;
			for (int i = 0; i < Engine.NumAdapters; i++)
				analyzer.SetAdapterHidden(Engine.GetAdapter(i).KeyName, false);
			analyzer.ShowModuleLoads = true;
			analyzer.ShowModuleUnloads = false;
			analyzer.IgnoreProcessModelEvents = true;
			analyzer.DiscardHiddenEvents = false;
			analyzer.MinimumVisibleOperationLength = 0;
			analyzer.TimeUnits = TimeUnits.Seconds;
			ShowBlockedThreads = true;
			TimeOriginInTables = TimeOrigin.FirstEvent;
			DisplayUpdatesEnabled = true;
			// Both graphs start in fit-to-window, which also checks both AUTO_FIT boxes.
			ItemGraphZoomMode = ZoomModes.FitToWindow;
			ThreadGraphZoomMode = ZoomModes.FitToWindow;
			ActiveGraph = ProfilerGraph.ItemUsagePerThread;
			ActiveTable = ProfilerTable.Summary;
			// Runs after TimeUnits is set to Seconds, so the time-unit menus and labels match the
			// new unit.
			UpdateUIForSelectedTimeUnits();
			HideDataThatIsNotBeingCollectedByTheEngine();
			// Runs last so the buttons and dimming reflect every setting changed above.
			UpdateControls();
		}

		#region Handlers

		private void ProfilerToolTimer_Tick(object sender, EventArgs e)
		{
			// A lifted comparison with a null time is false, so nothing happens while no clear is
			// pending.
			if (mDelayedClearTime <= DateTime.UtcNow)
			{
				// Reset before Clear, so each DelayedClear request clears only once.
				mDelayedClearTime = null;
				Clear();
			}
		}

		private void itemGraphZoomAutoFitCheckBoxClick(object sender, EventArgs e)
		{
			// Goes through ItemGraphZoomMode, so the graph's mode and the box stay in step.
			ItemGraphZoomMode = itemGraphZoomAutoFitCheckBox.Checked ? ZoomModes.FitToWindow : ZoomModes.Manual;
		}

		private void threadGraphZoomAutoFitCheckBoxClick(object sender, EventArgs e)
		{
			ThreadGraphZoomMode = threadGraphZoomAutoFitCheckBox.Checked ? ZoomModes.FitToWindow : ZoomModes.Manual;
		}

		private void itemGraphZoomPercent_ValueChanged(object sender, EventArgs e)
		{
			// A value typed by the user also switches the graph to Manual through
			// ItemGraphZoomPercent.
			ItemGraphZoomPercent = (double)itemGraphZoomPercent.Value;
		}

		private void threadGraphZoomPercent_ValueChanged(object sender, EventArgs e)
		{
			// Same as for the item graph: the thread graph goes to Manual with the typed zoom.
			ThreadGraphZoomPercent = (double)threadGraphZoomPercent.Value;
		}

		private void clearButton_Click(object sender, EventArgs e)
		{
			Clear();
		}

		private void ExitMenuItem_Click(object sender, EventArgs e)
		{
			// Closing the window also runs the Closed handler that detaches the UI message event.
			Close();
		}

		private void EditMenu_DropDownOpening(object sender, EventArgs e)
		{
			// Dimming is recomputed just before the menu shows, since focus may have moved since
			// the last update.
			UpdateEditMenuDimming();
		}

		private void CopyMenuItem_Click(object sender, EventArgs e)
		{
			// The returned text is dropped here.
			Copy(false);
		}

		private void SelectAllMenuItem_Click(object sender, EventArgs e)
		{
			SelectAll(false);
		}

		// The location items in the submenus do the work.
		private void gotoSequenceFileMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void gotoExecutionMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Both the Edit items and the goto items are refreshed before the context menu shows,
			// for whichever control was right-clicked.
			UpdateEditMenuDimming();
			UpdateGotoLocationMenuItems();
		}

		#endregion
	}
}
