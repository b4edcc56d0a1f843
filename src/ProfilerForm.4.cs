/*
 * Builds the complete profiler window in one pass. It creates every control, menu item, timer,
 * image list and the profiler component, sets their sizes and properties, nests them into
 * containers, and attaches each user action to a named handler on the form. Layout is suspended on
 * each container before any property is set and resumed only after all nesting is done, so the
 * sizes set here take effect together rather than one layout pass per assignment. The nesting runs
 * form, tool-strip container, outer top/bottom split (data views over the global buttons), inner
 * split (graph tabs over list tabs), and a per-graph split (graph over its zoom and legend bar).
 * The zoom boxes and the graph tab control get their starting values before their change handlers
 * are attached, so those starting values raise no handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using NationalInstruments.TestStand.Interop.UI;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Utility;

namespace NationalInstruments.TestStand.Profiler
{
	partial class ProfilerForm : Form
	{
		/// <summary>
		/// Works in four phases: construct every object, suspend layout and begin initialization,
		/// set properties and nesting, then end initialization and resume layout from the inner
		/// containers outward. Every object is constructed before any property block runs, so any
		/// block can refer to any other control. For example, the view menu's item list names
		/// showSuspensionsMenuItem, which is constructed last and configured after the list is
		/// built. Moving a construction line below the first block that uses it would put a null
		/// into that list or container.
		/// </summary>
		void InitializeComponent ()
		{
			// Holds the non-control components created below with it as their constructor
			// argument: the two timers, the two image lists, the two tooltips and the context
			// menu. Each of them adds itself to this container, so disposing the container
			// disposes all of them at once.
			this.components = new System.ComponentModel.Container();
			// Reads resources stored for the ProfilerForm type. In this method it supplies only
			// the two image-list streams and the form icon, looked up by the string keys passed to
			// GetObject. Those keys must match the resource names exactly, because the lookup
			// happens only at run time.
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilerForm));
			this.ProfilerToolTimer = new System.Windows.Forms.Timer(this.components);
			// Outer split that stacks all the data views above a fixed-height bar of global
			// buttons. The sizes set below assume this container fills the tool-strip content
			// panel.
			this.dataViewersVersusGlobalControlsSplitContainer = new System.Windows.Forms.SplitContainer();
			this.graphsVersusListsSplitContainer = new System.Windows.Forms.SplitContainer();
			// Upper tab control holding the two graph pages. It is the only tab control here with
			// a selection-change handler.
			this.graphsTabControl = new System.Windows.Forms.TabControl();
			this.itemUsagePerThreadTab = new System.Windows.Forms.TabPage();
			// Despite its name, this split holds itemGraph (the item-usage-per-thread graph) and
			// that graph's zoom and legend bar, not threadGraph.
			this.threadGraphAndControlsSplitContainer = new System.Windows.Forms.SplitContainer();
			this.itemGraph = new NationalInstruments.TestStand.Profiler.ItemUsagePerThreadControl();
			this.itemGraphZoomAutoFitCheckBox = new System.Windows.Forms.CheckBox();
			this.perThreadInUseLegendLabel = new System.Windows.Forms.Label();
			this.perThreadBlockedLegendLabel = new System.Windows.Forms.Label();
			this.perThreadLoadUnloadLegendLabel = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.itemGraphZoomLabel = new System.Windows.Forms.Label();
			this.itemGraphZoomPercent = new System.Windows.Forms.NumericUpDown();
			this.threadUsagePerItemTabPage = new System.Windows.Forms.TabPage();
			// Holds threadGraph and its own zoom and legend bar, with the same geometry as
			// threadGraphAndControlsSplitContainer on the other graph page.
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.threadGraph = new NationalInstruments.TestStand.Profiler.ThreadUsagePerItemControl();
			this.threadGraphZoomAutoFitCheckBox = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.threadGraphZoomLabel = new System.Windows.Forms.Label();
			this.threadGraphZoomPercent = new System.Windows.Forms.NumericUpDown();
			// Lower tab control holding the six list views. No selection-change handler is
			// attached to it in this method.
			this.listsTabControl = new System.Windows.Forms.TabControl();
			this.summaryTabPage = new System.Windows.Forms.TabPage();
			this.summaryControl = new NationalInstruments.TestStand.Profiler.SummaryControl();
			this.itemsTabPage = new System.Windows.Forms.TabPage();
			this.itemsControl = new NationalInstruments.TestStand.Profiler.ItemsControl();
			this.executionsTabPage = new System.Windows.Forms.TabPage();
			this.executionsControl = new NationalInstruments.TestStand.Profiler.ExecutionsControl();
			this.threadsTabPage = new System.Windows.Forms.TabPage();
			this.threadsControl = new NationalInstruments.TestStand.Profiler.ThreadsControl();
			this.operationsTabPage = new System.Windows.Forms.TabPage();
			this.operationsControl = new NationalInstruments.TestStand.Profiler.OperationsControl();
			this.eventsTabPage = new System.Windows.Forms.TabPage();
			this.eventsControl = new NationalInstruments.TestStand.Profiler.EventsControl();
			this.collectDataButton = new System.Windows.Forms.Button();
			// Receives the components container so it is disposed along with it. Its images come
			// from the resource stream assigned further down, not from files at run time.
			this.collectDataButtonImages = new System.Windows.Forms.ImageList(this.components);
			this.updateButton = new System.Windows.Forms.Button();
			this.updateButtonImages = new System.Windows.Forms.ImageList(this.components);
			this.hideShortOperationsLabel = new System.Windows.Forms.Label();
			this.minimumOperationLengthNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.clearButton = new System.Windows.Forms.Button();
			// Outer frame of the window. Its top tool-strip panel carries the menu strip, and its
			// content panel carries everything else.
			this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
			this.menuStrip = new System.Windows.Forms.MenuStrip();
			this.fileMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.openMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.mergeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.optimizeProfilingSpeedMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
			this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.editMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.copyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.selectAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectAllIntersectingTimespanMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectAllWithinTimespanMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.invertSelectionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.moveSelectedOperationsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.diffSelectedThreadsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.showWaitsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showProcessModelsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
			this.showCodeModulesSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showStepModulesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showStepTypeModulesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.moduleLoadsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.moduleUnloadsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.aboveAdaptersSeparatorMenuItem = new System.Windows.Forms.ToolStripSeparator();
			this.belowAdaptersSeparatorMenuItem = new System.Windows.Forms.ToolStripSeparator();
			this.showAllModuleOperationsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showNoModuleOperationsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showSynchronizationSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showLocksMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showAutoSchedulingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showBatchMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showWaitOperationsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showRendezvousMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showQueuesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showNotificationsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showSemaphoresMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.showAllSynchronizationOperationsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showNoSynchronizationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showStepsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.showUUTsBatchesAndLotsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
			this.selectedAssociatedSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectItemsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectExecutionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectThreadsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectOperationsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectEventsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.gotoSequenceFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gotoExecutionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
			this.discardHiddenEventsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
			this.zoomInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.zoomOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.zoomToSelectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.timeUnitsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.secondsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.millisecondsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.helpOverviewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpTopicMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			// Shortcut menu built with the components container, so it is disposed with the other
			// non-control components. Several of its items reuse the main menu's handlers.
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.copyContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
			this.selectAllContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectAllIntersectingTimeSpanContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectAllWithinTimeSpanContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
			this.selectAssociatedContextSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectItemsContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectExecutionsContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectThreadsContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectOperationsContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.selectEventsContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
			this.moveSelectedOperationsContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.gotoSequenceFileContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gotoExecutionContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			// Second UI timer, separate from ProfilerToolTimer. It also gets the components
			// container, so it is disposed with it.
			this.updateButtonAnimator = new System.Windows.Forms.Timer(this.components);
			this.updateButtonToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.collectDataToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.profilerComponent = new NationalInstruments.TestStand.Profiler.ProfilerComponent(this.components);
			// Constructed after everything else but listed in the view menu's items further down.
			// This works only because all construction finishes before any AddRange call reads the
			// fields.
			this.showSuspensionsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.dataViewersVersusGlobalControlsSplitContainer)).BeginInit();
			// Each SplitContainer panel is a control in its own right, so its layout is suspended
			// separately from the container. The BeginInit just before defers the split
			// container's own checks, such as SplitterDistance against Panel2MinSize, until
			// EndInit near the end. Size, SplitterDistance and Panel2MinSize can therefore be
			// assigned in any order below without hitting a momentarily invalid combination.
			this.dataViewersVersusGlobalControlsSplitContainer.Panel1.SuspendLayout();
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.SuspendLayout();
			this.dataViewersVersusGlobalControlsSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.graphsVersusListsSplitContainer)).BeginInit();
			this.graphsVersusListsSplitContainer.Panel1.SuspendLayout();
			this.graphsVersusListsSplitContainer.Panel2.SuspendLayout();
			this.graphsVersusListsSplitContainer.SuspendLayout();
			this.graphsTabControl.SuspendLayout();
			// Tab pages and tab controls are suspended too, because every one of them has children
			// added below. Each suspension here is matched by a ResumeLayout at the end of the
			// method.
			this.itemUsagePerThreadTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.threadGraphAndControlsSplitContainer)).BeginInit();
			this.threadGraphAndControlsSplitContainer.Panel1.SuspendLayout();
			this.threadGraphAndControlsSplitContainer.Panel2.SuspendLayout();
			this.threadGraphAndControlsSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.itemGraphZoomPercent)).BeginInit();
			this.threadUsagePerItemTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.threadGraphZoomPercent)).BeginInit();
			// The NumericUpDown boxes were put into initialization mode just before this, as were
			// the other two. In that mode Value is not checked against Minimum and Maximum on
			// assignment. The check runs once at EndInit, so each box's properties can be set in
			// any order.
			this.listsTabControl.SuspendLayout();
			this.summaryTabPage.SuspendLayout();
			this.itemsTabPage.SuspendLayout();
			this.executionsTabPage.SuspendLayout();
			this.threadsTabPage.SuspendLayout();
			this.operationsTabPage.SuspendLayout();
			this.eventsTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.minimumOperationLengthNumericUpDown)).BeginInit();
			this.toolStripContainer.ContentPanel.SuspendLayout();
			this.toolStripContainer.TopToolStripPanel.SuspendLayout();
			this.toolStripContainer.SuspendLayout();
			this.menuStrip.SuspendLayout();
			this.contextMenuStrip.SuspendLayout();
			// The form itself is suspended last and resumed last, so the whole tree is laid out in
			// a single pass after every child is in place.
			this.SuspendLayout();
			//
			// ProfilerToolTimer
			//
			this.ProfilerToolTimer.Enabled = true;
			// Enabled with the default Interval of 100 ms, so ProfilerToolTimer_Tick runs about
			// ten times a second once the message loop is running. A Windows Forms timer ticks
			// through the UI message loop, so the handler runs on the UI thread and never overlaps
			// other event handlers on the form.
			this.ProfilerToolTimer.Tick += new System.EventHandler(ProfilerToolTimer_Tick);
			//
			// dataViewersVersusGlobalControlsSplitContainer
			//
			this.dataViewersVersusGlobalControlsSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			// Panel2 is the fixed panel, so when the window is resized Panel2 keeps its height and
			// Panel1 (the data views) takes up all the change. With IsSplitterFixed the user
			// cannot drag the splitter either, so the button bar stays at the height worked out
			// below.
			this.dataViewersVersusGlobalControlsSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.dataViewersVersusGlobalControlsSplitContainer.IsSplitterFixed = true;
			this.dataViewersVersusGlobalControlsSplitContainer.Location = new System.Drawing.Point(0, 0);
			this.dataViewersVersusGlobalControlsSplitContainer.Name = "dataViewersVersusGlobalControlsSplitContainer";
			// In SplitContainer, Horizontal orientation stacks Panel1 above Panel2 with a
			// horizontal splitter, and SplitterDistance is then measured in pixels from the top.
			this.dataViewersVersusGlobalControlsSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			//
			// dataViewersVersusGlobalControlsSplitContainer.Panel1
			//
			this.dataViewersVersusGlobalControlsSplitContainer.Panel1.Controls.Add(this.graphsVersusListsSplitContainer);
			// Setting RightToLeft explicitly stops this panel from inheriting a right-to-left
			// setting from its parent. The absolute Locations used for the controls inside assume
			// left-to-right placement.
			this.dataViewersVersusGlobalControlsSplitContainer.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			//
			// dataViewersVersusGlobalControlsSplitContainer.Panel2
			//
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.BackColor = System.Drawing.SystemColors.Control;
			// Panel2 is the global control bar: update and collect buttons on the left, the
			// minimum-length filter in the middle, and Clear on the right. All except Clear use
			// absolute positions with default top-left anchoring.
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.Controls.Add(this.collectDataButton);
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.Controls.Add(this.updateButton);
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.Controls.Add(this.hideShortOperationsLabel);
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.Controls.Add(this.minimumOperationLengthNumericUpDown);
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.Controls.Add(this.clearButton);
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			// With the default 4 px splitter, Panel2 gets 642 − 590 − 4 = 48 px, one pixel above
			// this 47 px minimum. Changing Size, SplitterDistance or this minimum must keep that
			// arithmetic valid, or the checks deferred to EndInit will see an impossible split.
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2MinSize = 47;
			this.dataViewersVersusGlobalControlsSplitContainer.Size = new System.Drawing.Size(1012, 642);
			this.dataViewersVersusGlobalControlsSplitContainer.SplitterDistance = 590;
			this.dataViewersVersusGlobalControlsSplitContainer.TabIndex = 0;
			//
			// graphsVersusListsSplitContainer
			//
			this.graphsVersusListsSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.graphsVersusListsSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graphsVersusListsSplitContainer.Location = new System.Drawing.Point(0, 0);
			this.graphsVersusListsSplitContainer.Name = "graphsVersusListsSplitContainer";
			this.graphsVersusListsSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			//
			// graphsVersusListsSplitContainer.Panel1
			//
			this.graphsVersusListsSplitContainer.Panel1.Controls.Add(this.graphsTabControl);
			//
			// graphsVersusListsSplitContainer.Panel2
			//
			this.graphsVersusListsSplitContainer.Panel2.Controls.Add(this.listsTabControl);
			this.graphsVersusListsSplitContainer.Size = new System.Drawing.Size(1012, 590);
			// Splits the 590 px height into 294 px for the graphs and 590 − 294 − 4 = 292 px for
			// the lists. This one is not fixed, so the user can drag it to trade graph height for
			// list height.
			this.graphsVersusListsSplitContainer.SplitterDistance = 294;
			this.graphsVersusListsSplitContainer.TabIndex = 3;
			//
			// graphsTabControl
			//
			this.graphsTabControl.Controls.Add(this.itemUsagePerThreadTab);
			// Page order sets the tab indices: 0 is item usage per thread and 1 is thread usage
			// per item. SelectedIndex and any code that reads it use this order.
			this.graphsTabControl.Controls.Add(this.threadUsagePerItemTabPage);
			this.graphsTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graphsTabControl.Location = new System.Drawing.Point(0, 0);
			this.graphsTabControl.Name = "graphsTabControl";
			this.graphsTabControl.SelectedIndex = 0;
			this.graphsTabControl.Size = new System.Drawing.Size(1008, 290);
			this.graphsTabControl.TabIndex = 3;
			// The selection-change handler is attached after SelectedIndex has been set to 0, so
			// the starting selection does not call graphsTabControl_SelectedIndexChanged. Only
			// later tab switches do.
			this.graphsTabControl.SelectedIndexChanged += new System.EventHandler(this.graphsTabControl_SelectedIndexChanged);
			//
			// itemUsagePerThreadTab
			//
			this.itemUsagePerThreadTab.Controls.Add(this.threadGraphAndControlsSplitContainer);
			// The tab control places its pages in its own display area. These values record that
			// area: 1008 − 8 = 1000 wide, and 290 − 26 = 264 tall, after the tab strip and frame.
			this.itemUsagePerThreadTab.Location = new System.Drawing.Point(4, 22);
			this.itemUsagePerThreadTab.Name = "itemUsagePerThreadTab";
			// The 3 px padding is why the inner split sits at (3, 3) with size 1000 − 6 = 994 by
			// 264 − 6 = 258.
			this.itemUsagePerThreadTab.Padding = new System.Windows.Forms.Padding(3);
			this.itemUsagePerThreadTab.Size = new System.Drawing.Size(1000, 264);
			this.itemUsagePerThreadTab.TabIndex = 0;
			this.itemUsagePerThreadTab.Text = "ITEM_USAGE_PER_THREAD";
			this.itemUsagePerThreadTab.UseVisualStyleBackColor = true;
			//
			// threadGraphAndControlsSplitContainer
			//
			this.threadGraphAndControlsSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.threadGraphAndControlsSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			// Fixed panel plus fixed splitter again, so the zoom-and-legend bar under itemGraph
			// keeps its height while the graph absorbs every resize of the page.
			this.threadGraphAndControlsSplitContainer.IsSplitterFixed = true;
			this.threadGraphAndControlsSplitContainer.Location = new System.Drawing.Point(3, 3);
			this.threadGraphAndControlsSplitContainer.Name = "threadGraphAndControlsSplitContainer";
			this.threadGraphAndControlsSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			//
			// threadGraphAndControlsSplitContainer.Panel1
			//
			this.threadGraphAndControlsSplitContainer.Panel1.Controls.Add(this.itemGraph);
			this.threadGraphAndControlsSplitContainer.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			//
			// threadGraphAndControlsSplitContainer.Panel2
			//
			this.threadGraphAndControlsSplitContainer.Panel2.Controls.Add(this.itemGraphZoomAutoFitCheckBox);
			this.threadGraphAndControlsSplitContainer.Panel2.Controls.Add(this.perThreadInUseLegendLabel);
			this.threadGraphAndControlsSplitContainer.Panel2.Controls.Add(this.perThreadBlockedLegendLabel);
			this.threadGraphAndControlsSplitContainer.Panel2.Controls.Add(this.perThreadLoadUnloadLegendLabel);
			this.threadGraphAndControlsSplitContainer.Panel2.Controls.Add(this.label9);
			this.threadGraphAndControlsSplitContainer.Panel2.Controls.Add(this.itemGraphZoomLabel);
			this.threadGraphAndControlsSplitContainer.Panel2.Controls.Add(this.itemGraphZoomPercent);
			this.threadGraphAndControlsSplitContainer.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			// 258 − 224 − 4 = 30, exactly this minimum, so the bar sits at the smallest height the
			// split allows. Raising SplitterDistance or this minimum without also raising Size
			// leaves no valid splitter position.
			this.threadGraphAndControlsSplitContainer.Panel2MinSize = 30;
			this.threadGraphAndControlsSplitContainer.Size = new System.Drawing.Size(994, 258);
			this.threadGraphAndControlsSplitContainer.SplitterDistance = 224;
			this.threadGraphAndControlsSplitContainer.TabIndex = 0;
			//
			// itemGraph
			//
			this.itemGraph.AutoScroll = true;
			this.itemGraph.BackColor = System.Drawing.SystemColors.Window;
			this.itemGraph.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			// Dock Fill makes the graph follow Panel1's size, so the Size value below is just the
			// starting 994 × 224 of that panel.
			this.itemGraph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemGraph.HoverEnabled = true;
			this.itemGraph.Location = new System.Drawing.Point(0, 0);
			this.itemGraph.Name = "itemGraph";
			this.itemGraph.Size = new System.Drawing.Size(994, 224);
			this.itemGraph.TabIndex = 1;
			// Starts in FitToWindow mode at 100. itemGraphZoomPercent below is also given 100, but
			// the two values are set separately here and nothing in this method links them.
			this.itemGraph.ZoomMode = NationalInstruments.TestStand.Profiler.ZoomModes.FitToWindow;
			this.itemGraph.ZoomPercent = 100;
			//
			// itemGraphZoomAutoFitCheckBox
			//
			this.itemGraphZoomAutoFitCheckBox.AutoSize = true;
			// At x 195 this sits just right of the zoom box, which spans 72 to 182. Checked is not
			// set here, so it starts cleared.
			this.itemGraphZoomAutoFitCheckBox.Location = new System.Drawing.Point(195, 7);
			this.itemGraphZoomAutoFitCheckBox.Name = "itemGraphZoomAutoFitCheckBox";
			this.itemGraphZoomAutoFitCheckBox.Size = new System.Drawing.Size(78, 17);
			this.itemGraphZoomAutoFitCheckBox.TabIndex = 2;
			this.itemGraphZoomAutoFitCheckBox.Text = "AUTO_FIT";
			this.itemGraphZoomAutoFitCheckBox.UseVisualStyleBackColor = true;
			// Wired to Click rather than CheckedChanged. Click is raised by a user click, not by
			// assigning Checked in code, so code can set the box's state without calling
			// itemGraphZoomAutoFitCheckBoxClick.
			this.itemGraphZoomAutoFitCheckBox.Click += new System.EventHandler(this.itemGraphZoomAutoFitCheckBoxClick);
			//
			// perThreadInUseLegendLabel
			//
			this.perThreadInUseLegendLabel.BackColor = System.Drawing.Color.LimeGreen;
			this.perThreadInUseLegendLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			// Uses its own Arial 8.25 pt font instead of inheriting the form's font. The swatch
			// text is centred in a fixed 132 × 16 box that does not grow with the text.
			this.perThreadInUseLegendLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.perThreadInUseLegendLabel.Location = new System.Drawing.Point(498, 7);
			this.perThreadInUseLegendLabel.Name = "perThreadInUseLegendLabel";
			this.perThreadInUseLegendLabel.Size = new System.Drawing.Size(132, 16);
			this.perThreadInUseLegendLabel.TabIndex = 11;
			this.perThreadInUseLegendLabel.Text = "IN_USE_ACTIVE";
			this.perThreadInUseLegendLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// perThreadBlockedLegendLabel
			//
			this.perThreadBlockedLegendLabel.BackColor = System.Drawing.Color.Salmon;
			this.perThreadBlockedLegendLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.perThreadBlockedLegendLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.perThreadBlockedLegendLabel.Location = new System.Drawing.Point(642, 7);
			this.perThreadBlockedLegendLabel.Name = "perThreadBlockedLegendLabel";
			this.perThreadBlockedLegendLabel.Size = new System.Drawing.Size(132, 16);
			this.perThreadBlockedLegendLabel.TabIndex = 10;
			this.perThreadBlockedLegendLabel.Text = "BLOCKED";
			this.perThreadBlockedLegendLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// perThreadLoadUnloadLegendLabel
			//
			this.perThreadLoadUnloadLegendLabel.BackColor = System.Drawing.Color.DeepSkyBlue;
			this.perThreadLoadUnloadLegendLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.perThreadLoadUnloadLegendLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.perThreadLoadUnloadLegendLabel.Location = new System.Drawing.Point(786, 7);
			this.perThreadLoadUnloadLegendLabel.Name = "perThreadLoadUnloadLegendLabel";
			this.perThreadLoadUnloadLegendLabel.Size = new System.Drawing.Size(132, 16);
			this.perThreadLoadUnloadLegendLabel.TabIndex = 9;
			this.perThreadLoadUnloadLegendLabel.Text = "LOAD_UNLOAD";
			this.perThreadLoadUnloadLegendLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// label9
			//
			this.label9.Location = new System.Drawing.Point(357, 9);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(135, 13);
			this.label9.TabIndex = 4;
			this.label9.Text = "OPERATION_LEGEND";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// itemGraphZoomLabel
			//
			this.itemGraphZoomLabel.AutoSize = true;
			// AutoSize, so the label grows with its text from x 5. The zoom box starts at 72, so
			// longer text will run underneath it.
			this.itemGraphZoomLabel.Location = new System.Drawing.Point(5, 6);
			this.itemGraphZoomLabel.Name = "itemGraphZoomLabel";
			this.itemGraphZoomLabel.Size = new System.Drawing.Size(39, 13);
			this.itemGraphZoomLabel.TabIndex = 4;
			this.itemGraphZoomLabel.Text = "ZOOM";
			this.itemGraphZoomLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// itemGraphZoomPercent
			//
			this.itemGraphZoomPercent.DecimalPlaces = 7;
			// decimal(int[]) takes {low, mid, high, flags}, where the first three words form a
			// 96-bit integer and bits 16–23 of flags hold the scale. {20, 0, 0, 0} is therefore
			// 20, so each arrow press or up/down key moves the zoom by 20.
			this.itemGraphZoomPercent.Increment = new decimal(new int[] {
			20,
			0,
			0,
			0});
			this.itemGraphZoomPercent.Location = new System.Drawing.Point(72, 5);
			// Low 1410065408 and mid 2 give 2 × 2^32 + 1410065408 = 8589934592 + 1410065408 =
			// 10,000,000,000. That is the largest zoom the box accepts.
			this.itemGraphZoomPercent.Maximum = new decimal(new int[] {
			1410065408,
			2,
			0,
			0});
			// Flags 458752 is 0x70000, a scale of 7, so the value is 1 / 10^7 = 0.0000001. Because
			// the minimum is above zero, a zoom of zero or below cannot be entered.
			this.itemGraphZoomPercent.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			458752});
			this.itemGraphZoomPercent.Name = "itemGraphZoomPercent";
			this.itemGraphZoomPercent.Size = new System.Drawing.Size(110, 20);
			this.itemGraphZoomPercent.TabIndex = 1;
			// {100, 0, 0, 0} with scale 0 is 100. It is checked against the range above only at
			// EndInit, because the box is still in initialization mode.
			this.itemGraphZoomPercent.Value = new decimal(new int[] {
			100,
			0,
			0,
			0});
			// Attached after Value was set, so the starting value of 100 does not call
			// itemGraphZoomPercent_ValueChanged. Only later user or code changes do.
			this.itemGraphZoomPercent.ValueChanged += new System.EventHandler(this.itemGraphZoomPercent_ValueChanged);
			//
			// threadUsagePerItemTabPage
			//
			this.threadUsagePerItemTabPage.Controls.Add(this.splitContainer1);
			this.threadUsagePerItemTabPage.Location = new System.Drawing.Point(4, 22);
			this.threadUsagePerItemTabPage.Name = "threadUsagePerItemTabPage";
			this.threadUsagePerItemTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.threadUsagePerItemTabPage.Size = new System.Drawing.Size(1000, 264);
			this.threadUsagePerItemTabPage.TabIndex = 1;
			this.threadUsagePerItemTabPage.Text = "THREAD_USAGE_PER_ITEM";
			this.threadUsagePerItemTabPage.UseVisualStyleBackColor = true;
			//
			// splitContainer1
			//
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			// Same fixed bottom panel and fixed splitter as the first graph page, so only
			// threadGraph grows when the page is resized.
			this.splitContainer1.IsSplitterFixed = true;
			this.splitContainer1.Location = new System.Drawing.Point(3, 3);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			//
			// splitContainer1.Panel1
			//
			this.splitContainer1.Panel1.Controls.Add(this.threadGraph);
			this.splitContainer1.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			//
			// splitContainer1.Panel2
			//
			this.splitContainer1.Panel2.Controls.Add(this.threadGraphZoomAutoFitCheckBox);
			this.splitContainer1.Panel2.Controls.Add(this.label5);
			this.splitContainer1.Panel2.Controls.Add(this.label6);
			this.splitContainer1.Panel2.Controls.Add(this.label7);
			this.splitContainer1.Panel2.Controls.Add(this.label8);
			this.splitContainer1.Panel2.Controls.Add(this.threadGraphZoomLabel);
			this.splitContainer1.Panel2.Controls.Add(this.threadGraphZoomPercent);
			this.splitContainer1.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			// Same 258 − 224 − 4 = 30 arithmetic as the first page, with the bar again exactly at
			// its minimum height.
			this.splitContainer1.Panel2MinSize = 30;
			this.splitContainer1.Size = new System.Drawing.Size(994, 258);
			this.splitContainer1.SplitterDistance = 224;
			this.splitContainer1.TabIndex = 1;
			//
			// threadGraph
			//
			this.threadGraph.AutoScroll = true;
			this.threadGraph.BackColor = System.Drawing.SystemColors.Window;
			this.threadGraph.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.threadGraph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.threadGraph.HoverEnabled = true;
			this.threadGraph.Location = new System.Drawing.Point(0, 0);
			this.threadGraph.Name = "threadGraph";
			this.threadGraph.Size = new System.Drawing.Size(994, 224);
			this.threadGraph.TabIndex = 0;
			// Starts in FitToWindow at 100, the same starting state as itemGraph. The two graphs
			// each keep their own zoom properties.
			this.threadGraph.ZoomMode = NationalInstruments.TestStand.Profiler.ZoomModes.FitToWindow;
			this.threadGraph.ZoomPercent = 100;
			//
			// threadGraphZoomAutoFitCheckBox
			//
			this.threadGraphZoomAutoFitCheckBox.AutoSize = true;
			this.threadGraphZoomAutoFitCheckBox.Location = new System.Drawing.Point(195, 7);
			this.threadGraphZoomAutoFitCheckBox.Name = "threadGraphZoomAutoFitCheckBox";
			this.threadGraphZoomAutoFitCheckBox.Size = new System.Drawing.Size(78, 17);
			this.threadGraphZoomAutoFitCheckBox.TabIndex = 2;
			this.threadGraphZoomAutoFitCheckBox.Text = "AUTO_FIT";
			this.threadGraphZoomAutoFitCheckBox.UseVisualStyleBackColor = true;
			// Click is used here too, so setting Checked from code does not call
			// threadGraphZoomAutoFitCheckBoxClick.
			this.threadGraphZoomAutoFitCheckBox.Click += new System.EventHandler(this.threadGraphZoomAutoFitCheckBoxClick);
			//
			// label5
			//
			this.label5.BackColor = System.Drawing.Color.LimeGreen;
			this.label5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label5.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.label5.Location = new System.Drawing.Point(498, 7);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(132, 16);
			this.label5.TabIndex = 15;
			this.label5.Text = "IN_USE_ACTIVE";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// label6
			//
			this.label6.BackColor = System.Drawing.Color.Salmon;
			this.label6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label6.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.label6.Location = new System.Drawing.Point(642, 7);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(132, 16);
			this.label6.TabIndex = 14;
			this.label6.Text = "BLOCKED";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// label7
			//
			this.label7.BackColor = System.Drawing.Color.DeepSkyBlue;
			this.label7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label7.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.label7.Location = new System.Drawing.Point(786, 7);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(132, 16);
			this.label7.TabIndex = 13;
			this.label7.Text = "LOAD_UNLOAD";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// label8
			//
			this.label8.Location = new System.Drawing.Point(357, 9);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(135, 13);
			this.label8.TabIndex = 12;
			this.label8.Text = "OPERATION_LEGEND";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// threadGraphZoomLabel
			//
			this.threadGraphZoomLabel.Location = new System.Drawing.Point(5, 8);
			this.threadGraphZoomLabel.Name = "threadGraphZoomLabel";
			this.threadGraphZoomLabel.Size = new System.Drawing.Size(61, 13);
			this.threadGraphZoomLabel.TabIndex = 4;
			this.threadGraphZoomLabel.Text = "ZOOM";
			this.threadGraphZoomLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// threadGraphZoomPercent
			//
			this.threadGraphZoomPercent.DecimalPlaces = 7;
			// Same encoding and values as itemGraphZoomPercent. The step is 20.
			this.threadGraphZoomPercent.Increment = new decimal(new int[] {
			20,
			0,
			0,
			0});
			this.threadGraphZoomPercent.Location = new System.Drawing.Point(72, 5);
			// This maximum decodes to 10,000,000,000.
			this.threadGraphZoomPercent.Maximum = new decimal(new int[] {
			1410065408,
			2,
			0,
			0});
			// This minimum decodes to 0.0000001 (scale 7).
			this.threadGraphZoomPercent.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			458752});
			this.threadGraphZoomPercent.Name = "threadGraphZoomPercent";
			this.threadGraphZoomPercent.Size = new System.Drawing.Size(110, 20);
			this.threadGraphZoomPercent.TabIndex = 1;
			this.threadGraphZoomPercent.Value = new decimal(new int[] {
			100,
			0,
			0,
			0});
			// Attached after Value = 100 for the same reason as the first zoom box: the starting
			// value calls no handler.
			this.threadGraphZoomPercent.ValueChanged += new System.EventHandler(this.threadGraphZoomPercent_ValueChanged);
			//
			// listsTabControl
			//
			this.listsTabControl.Controls.Add(this.summaryTabPage);
			// Page order sets the indices 0 to 5: summary, items, executions, threads, operations,
			// events. SelectedIndex 0 opens on the summary.
			this.listsTabControl.Controls.Add(this.itemsTabPage);
			this.listsTabControl.Controls.Add(this.executionsTabPage);
			this.listsTabControl.Controls.Add(this.threadsTabPage);
			this.listsTabControl.Controls.Add(this.operationsTabPage);
			this.listsTabControl.Controls.Add(this.eventsTabPage);
			this.listsTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listsTabControl.Location = new System.Drawing.Point(0, 0);
			this.listsTabControl.Name = "listsTabControl";
			this.listsTabControl.SelectedIndex = 0;
			// 1008 wide to fit inside the 3D border, and 288 tall, which is the lower panel's 292
			// minus 4. Its pages come out 1000 × 262, that is 1008 − 8 by 288 − 26.
			this.listsTabControl.Size = new System.Drawing.Size(1008, 288);
			this.listsTabControl.TabIndex = 2;
			//
			// summaryTabPage
			//
			this.summaryTabPage.Controls.Add(this.summaryControl);
			this.summaryTabPage.Location = new System.Drawing.Point(4, 22);
			this.summaryTabPage.Name = "summaryTabPage";
			// The summary and items pages have 3 px padding, so their controls sit at (3, 3) with
			// size 994 × 256. The four pages after them have no padding, and their controls fill
			// the whole 1000 × 262.
			this.summaryTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.summaryTabPage.Size = new System.Drawing.Size(1000, 262);
			this.summaryTabPage.TabIndex = 0;
			this.summaryTabPage.Text = "SUMMARY";
			this.summaryTabPage.UseVisualStyleBackColor = true;
			//
			// summaryControl
			//
			this.summaryControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.summaryControl.Location = new System.Drawing.Point(3, 3);
			this.summaryControl.Name = "summaryControl";
			this.summaryControl.Size = new System.Drawing.Size(994, 256);
			this.summaryControl.TabIndex = 1;
			//
			// itemsTabPage
			//
			this.itemsTabPage.Controls.Add(this.itemsControl);
			this.itemsTabPage.Location = new System.Drawing.Point(4, 22);
			this.itemsTabPage.Name = "itemsTabPage";
			this.itemsTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.itemsTabPage.Size = new System.Drawing.Size(1000, 262);
			this.itemsTabPage.TabIndex = 1;
			this.itemsTabPage.Text = "ITEMS";
			this.itemsTabPage.UseVisualStyleBackColor = true;
			//
			// itemsControl
			//
			this.itemsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemsControl.Location = new System.Drawing.Point(3, 3);
			this.itemsControl.Name = "itemsControl";
			this.itemsControl.Size = new System.Drawing.Size(994, 256);
			this.itemsControl.TabIndex = 0;
			//
			// executionsTabPage
			//
			this.executionsTabPage.Controls.Add(this.executionsControl);
			this.executionsTabPage.Location = new System.Drawing.Point(4, 22);
			this.executionsTabPage.Name = "executionsTabPage";
			this.executionsTabPage.Size = new System.Drawing.Size(1000, 262);
			this.executionsTabPage.TabIndex = 2;
			this.executionsTabPage.Text = "EXECUTIONS";
			this.executionsTabPage.UseVisualStyleBackColor = true;
			//
			// executionsControl
			//
			this.executionsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.executionsControl.Location = new System.Drawing.Point(0, 0);
			this.executionsControl.Name = "executionsControl";
			this.executionsControl.Size = new System.Drawing.Size(1000, 262);
			this.executionsControl.TabIndex = 0;
			//
			// threadsTabPage
			//
			this.threadsTabPage.Controls.Add(this.threadsControl);
			this.threadsTabPage.Location = new System.Drawing.Point(4, 22);
			this.threadsTabPage.Name = "threadsTabPage";
			this.threadsTabPage.Size = new System.Drawing.Size(1000, 262);
			this.threadsTabPage.TabIndex = 3;
			this.threadsTabPage.Text = "THREADS";
			this.threadsTabPage.UseVisualStyleBackColor = true;
			//
			// threadsControl
			//
			this.threadsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.threadsControl.Location = new System.Drawing.Point(0, 0);
			this.threadsControl.Name = "threadsControl";
			this.threadsControl.Size = new System.Drawing.Size(1000, 262);
			this.threadsControl.TabIndex = 0;
			//
			// operationsTabPage
			//
			this.operationsTabPage.Controls.Add(this.operationsControl);
			this.operationsTabPage.Location = new System.Drawing.Point(4, 22);
			this.operationsTabPage.Name = "operationsTabPage";
			this.operationsTabPage.Size = new System.Drawing.Size(1000, 262);
			this.operationsTabPage.TabIndex = 4;
			this.operationsTabPage.Text = "OPERATIONS";
			this.operationsTabPage.UseVisualStyleBackColor = true;
			//
			// operationsControl
			//
			this.operationsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.operationsControl.Location = new System.Drawing.Point(0, 0);
			this.operationsControl.Name = "operationsControl";
			this.operationsControl.Size = new System.Drawing.Size(1000, 262);
			this.operationsControl.TabIndex = 0;
			//
			// eventsTabPage
			//
			this.eventsTabPage.Controls.Add(this.eventsControl);
			this.eventsTabPage.Location = new System.Drawing.Point(4, 22);
			this.eventsTabPage.Name = "eventsTabPage";
			this.eventsTabPage.Size = new System.Drawing.Size(1000, 262);
			this.eventsTabPage.TabIndex = 5;
			this.eventsTabPage.Text = "EVENTS";
			this.eventsTabPage.UseVisualStyleBackColor = true;
			//
			// eventsControl
			//
			this.eventsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.eventsControl.Location = new System.Drawing.Point(0, 0);
			this.eventsControl.Name = "eventsControl";
			this.eventsControl.Size = new System.Drawing.Size(1000, 262);
			this.eventsControl.TabIndex = 0;
			//
			// collectDataButton
			//
			this.collectDataButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.collectDataButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.collectDataButton.ImageIndex = 0;
			this.collectDataButton.ImageList = this.collectDataButtonImages;
			// Placed at x 57, 9 px right of updateButton, which spans 7 to 48. Both buttons are 41
			// px tall and fit inside the 48 px bar.
			this.collectDataButton.Location = new System.Drawing.Point(57, 1);
			this.collectDataButton.Margin = new System.Windows.Forms.Padding(1);
			this.collectDataButton.Name = "collectDataButton";
			this.collectDataButton.Size = new System.Drawing.Size(96, 41);
			this.collectDataButton.TabIndex = 2;
			this.collectDataButton.Text = "Running";
			this.collectDataButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.collectDataButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.collectDataButton.UseVisualStyleBackColor = true;
			// Only the Click event is handled. Any change to the button's image or text at run
			// time comes from code outside this method.
			this.collectDataButton.Click += new System.EventHandler(this.collectDataButton_Click);
			//
			// collectDataButtonImages
			//
			this.collectDataButtonImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("collectDataButtonImages.ImageStream")));
			this.collectDataButtonImages.TransparentColor = System.Drawing.Color.Transparent;
			this.collectDataButtonImages.Images.SetKeyName(0, "Run_Hgher.ico");
			this.collectDataButtonImages.Images.SetKeyName(1, "pause_higher.ico");
			//
			// updateButton
			//
			this.updateButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			// Shows image only, with no Text, in a square 41 × 41 button. It starts on index 0 of
			// updateButtonImages.
			this.updateButton.ImageIndex = 0;
			this.updateButton.ImageList = this.updateButtonImages;
			this.updateButton.Location = new System.Drawing.Point(7, 1);
			this.updateButton.Margin = new System.Windows.Forms.Padding(1);
			this.updateButton.Name = "updateButton";
			this.updateButton.Size = new System.Drawing.Size(41, 41);
			this.updateButton.TabIndex = 1;
			this.updateButton.UseVisualStyleBackColor = true;
			// Click goes to updateButton_Click. The button has its own image list, separate from
			// collectDataButton's.
			this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
			//
			// updateButtonImages
			//
			this.updateButtonImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("updateButtonImages.ImageStream")));
			this.updateButtonImages.TransparentColor = System.Drawing.Color.Transparent;
			this.updateButtonImages.Images.SetKeyName(0, "UpdateDisabled3.ico");
			this.updateButtonImages.Images.SetKeyName(1, "UpdateEnabled3.ico");
			this.updateButtonImages.Images.SetKeyName(2, "UpdateEnabled3.1.ico");
			this.updateButtonImages.Images.SetKeyName(3, "UpdateEnabled3.2.ico");
			this.updateButtonImages.Images.SetKeyName(4, "UpdateEnabled3.3.ico");
			this.updateButtonImages.Images.SetKeyName(5, "UpdateEnabled3.4.ico");
			this.updateButtonImages.Images.SetKeyName(6, "UpdateEnabled3.5.ico");
			this.updateButtonImages.Images.SetKeyName(7, "UpdateEnabled3.6.ico");
			this.updateButtonImages.Images.SetKeyName(8, "UpdateEnabled3.7.ico");
			this.updateButtonImages.Images.SetKeyName(9, "UpdateEnabled3.8.ico");
			this.updateButtonImages.Images.SetKeyName(10, "UpdateEnabled3.9.ico");
			this.updateButtonImages.Images.SetKeyName(11, "UpdateEnabled3.10.ico");
			this.updateButtonImages.Images.SetKeyName(12, "UpdateEnabled3.11.ico");
			this.updateButtonImages.Images.SetKeyName(13, "UpdateEnabled12.ico");
			this.updateButtonImages.Images.SetKeyName(14, "UpdateEnabled13.ico");
			this.updateButtonImages.Images.SetKeyName(15, "UpdateEnabled14.ico");
			this.updateButtonImages.Images.SetKeyName(16, "UpdateEnabled15.ico");
			//
			// hideShortOperationsLabel
			//
			this.hideShortOperationsLabel.AutoSize = true;
			// At x 218 and AutoSize, so the label's width follows its text. Long text reaches
			// toward the number box, which starts at x 466.
			this.hideShortOperationsLabel.Location = new System.Drawing.Point(218, 15);
			this.hideShortOperationsLabel.Name = "hideShortOperationsLabel";
			this.hideShortOperationsLabel.Size = new System.Drawing.Size(204, 13);
			this.hideShortOperationsLabel.TabIndex = 6;
			this.hideShortOperationsLabel.Text = "HIDE_OPERATIONS_SHORTER_THAN";
			this.hideShortOperationsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// minimumOperationLengthNumericUpDown
			//
			this.minimumOperationLengthNumericUpDown.DecimalPlaces = 6;
			// Flags 196608 is 0x30000, a scale of 3, so the increment is 1 / 10^3 = 0.001.
			this.minimumOperationLengthNumericUpDown.Increment = new decimal(new int[] {
			1,
			0,
			0,
			196608});
			this.minimumOperationLengthNumericUpDown.Location = new System.Drawing.Point(466, 14);
			// {100000000, 0, 0, 0} is 100,000,000. Minimum is not set, so it keeps the default of
			// 0, and Value also starts at 0.
			this.minimumOperationLengthNumericUpDown.Maximum = new decimal(new int[] {
			100000000,
			0,
			0,
			0});
			this.minimumOperationLengthNumericUpDown.Name = "minimumOperationLengthNumericUpDown";
			this.minimumOperationLengthNumericUpDown.Size = new System.Drawing.Size(101, 20);
			this.minimumOperationLengthNumericUpDown.TabIndex = 3;
			// Attached while Value is still at its default, so no change event has been raised
			// yet. Every later edit of the box calls
			// minimumOperationLengthNumericUpDown_ValueChanged.
			this.minimumOperationLengthNumericUpDown.ValueChanged += new System.EventHandler(this.minimumOperationLengthNumericUpDown_ValueChanged);
			//
			// clearButton
			//
			this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.clearButton.AutoSize = true;
			this.clearButton.Location = new System.Drawing.Point(902, 7);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(103, 29);
			this.clearButton.TabIndex = 4;
			this.clearButton.Text = "CLEAR";
			this.clearButton.UseVisualStyleBackColor = true;
			// Clear is handled by clearButton_Click.
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			//
			// toolStripContainer
			//
			//
			// toolStripContainer.BottomToolStripPanel
			//
			this.toolStripContainer.BottomToolStripPanelVisible = false;
			//
			// toolStripContainer.ContentPanel
			//
			this.toolStripContainer.ContentPanel.AutoScroll = true;
			// The content panel holds only the outer split, which docks to fill it.
			this.toolStripContainer.ContentPanel.Controls.Add(this.dataViewersVersusGlobalControlsSplitContainer);
			// 642 = 666 − 24. The content area is the whole container minus the 24 px menu strip
			// in the top panel.
			this.toolStripContainer.ContentPanel.Size = new System.Drawing.Size(1012, 642);
			this.toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			// Left and right tool-strip panels are hidden, as is the bottom one just above. Only
			// the top panel is shown, and it holds the menu strip.
			this.toolStripContainer.LeftToolStripPanelVisible = false;
			this.toolStripContainer.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer.Name = "toolStripContainer";
			this.toolStripContainer.RightToolStripPanelVisible = false;
			this.toolStripContainer.Size = new System.Drawing.Size(1012, 666);
			this.toolStripContainer.TabIndex = 1;
			this.toolStripContainer.Text = "toolStripContainer1";
			//
			// toolStripContainer.TopToolStripPanel
			//
			this.toolStripContainer.TopToolStripPanel.Controls.Add(this.menuStrip);
			//
			// menuStrip
			//
			this.menuStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.fileMenu,
			this.editMenu,
			this.viewMenu,
			this.helpMenu});
			this.menuStrip.Location = new System.Drawing.Point(0, 0);
			this.menuStrip.Name = "menuStrip";
			this.menuStrip.Size = new System.Drawing.Size(1012, 24);
			this.menuStrip.TabIndex = 0;
			this.menuStrip.Text = "menuStrip";
			//
			// fileMenu
			//
			this.fileMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			// The two separators split the File menu into three groups: open/merge/save, optimize
			// profiling speed, and exit.
			this.fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.openMenuItem,
			this.mergeMenuItem,
			this.saveMenuItem,
			this.toolStripSeparator3,
			this.optimizeProfilingSpeedMenuItem,
			this.toolStripMenuItem6,
			this.exitMenuItem});
			this.fileMenu.Name = "fileMenu";
			this.fileMenu.Size = new System.Drawing.Size(79, 20);
			this.fileMenu.Text = "FILE_MENU";
			//
			// openMenuItem
			//
			this.openMenuItem.Name = "openMenuItem";
			// Ctrl+O opens. Menu shortcuts are checked by the form before the focused control
			// handles the key, so this works from any focused child while the item is enabled.
			this.openMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control)));
			this.openMenuItem.Size = new System.Drawing.Size(260, 22);
			this.openMenuItem.Text = "OPEN_ITEM";
			this.openMenuItem.Click += new System.EventHandler(this.openMenuItem_Click);
			//
			// mergeMenuItem
			//
			this.mergeMenuItem.Name = "mergeMenuItem";
			this.mergeMenuItem.Size = new System.Drawing.Size(260, 22);
			this.mergeMenuItem.Text = "MERGE_ITEM";
			// Merge has no shortcut key and is reachable only through the menu.
			this.mergeMenuItem.Click += new System.EventHandler(this.mergeMenuItem_Click);
			//
			// saveMenuItem
			//
			this.saveMenuItem.Name = "saveMenuItem";
			// Ctrl+S is handled by saveMenuItem_Click.
			this.saveMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control)));
			this.saveMenuItem.Size = new System.Drawing.Size(260, 22);
			this.saveMenuItem.Text = "SAVE_ITEM";
			this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
			//
			// toolStripSeparator3
			//
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(257, 6);
			//
			// optimizeProfilingSpeedMenuItem
			//
			this.optimizeProfilingSpeedMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.optimizeProfilingSpeedMenuItem.Name = "optimizeProfilingSpeedMenuItem";
			this.optimizeProfilingSpeedMenuItem.Size = new System.Drawing.Size(260, 22);
			this.optimizeProfilingSpeedMenuItem.Text = "OPTIMIZE_PROFILING_SPEED_ITEM";
			this.optimizeProfilingSpeedMenuItem.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			// The handler name drops the MenuItem suffix. It is still tied to this item only.
			this.optimizeProfilingSpeedMenuItem.Click += new System.EventHandler(this.optimizeProfilingSpeed_Click);
			//
			// toolStripMenuItem6
			//
			this.toolStripMenuItem6.Name = "toolStripMenuItem6";
			this.toolStripMenuItem6.Size = new System.Drawing.Size(257, 6);
			//
			// exitMenuItem
			//
			this.exitMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.exitMenuItem.Name = "exitMenuItem";
			this.exitMenuItem.Size = new System.Drawing.Size(260, 22);
			this.exitMenuItem.Text = "EXIT_ITEM";
			this.exitMenuItem.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			// Exit is handled by ExitMenuItem_Click.
			this.exitMenuItem.Click += new System.EventHandler(this.ExitMenuItem_Click);
			//
			// editMenu
			//
			this.editMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			// The Edit menu groups copy and delete, then the selection commands, then the commands
			// that act on a selection.
			this.editMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.copyMenuItem,
			this.deleteMenuItem,
			this.toolStripMenuItem1,
			this.selectAllMenuItem,
			this.selectAllIntersectingTimespanMenuItem,
			this.selectAllWithinTimespanMenuItem,
			this.invertSelectionMenuItem,
			this.toolStripSeparator5,
			this.moveSelectedOperationsMenuItem,
			this.diffSelectedThreadsToolStripMenuItem});
			this.editMenu.Name = "editMenu";
			this.editMenu.Size = new System.Drawing.Size(82, 20);
			this.editMenu.Text = "EDIT_MENU";
			// DropDownOpening is raised each time before the Edit list is shown, so item state set
			// in EditMenu_DropDownOpening reflects the moment the user opens it.
			this.editMenu.DropDownOpening += new System.EventHandler(this.EditMenu_DropDownOpening);
			//
			// copyMenuItem
			//
			this.copyMenuItem.Name = "copyMenuItem";
			// Ctrl+C goes through the menu's shortcut handling before the focused control sees it.
			// The context menu's copy item calls the same CopyMenuItem_Click but has no shortcut
			// of its own.
			this.copyMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control)));
			this.copyMenuItem.Size = new System.Drawing.Size(283, 22);
			this.copyMenuItem.Text = "COPY_ITEM";
			this.copyMenuItem.Click += new System.EventHandler(this.CopyMenuItem_Click);
			//
			// deleteMenuItem
			//
			this.deleteMenuItem.Name = "deleteMenuItem";
			// A bare Delete is a shortcut here. While the item is enabled, the Delete key is
			// routed to deleteMenuItem_Click from anywhere in the form.
			this.deleteMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Delete;
			this.deleteMenuItem.Size = new System.Drawing.Size(283, 22);
			this.deleteMenuItem.Text = "DELETE_ITEM";
			this.deleteMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
			//
			// toolStripMenuItem1
			//
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(280, 6);
			//
			// selectAllMenuItem
			//
			this.selectAllMenuItem.Name = "selectAllMenuItem";
			// Ctrl+A is shared in the same way. The context menu's select-all item calls the same
			// SelectAllMenuItem_Click.
			this.selectAllMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control)));
			this.selectAllMenuItem.Size = new System.Drawing.Size(283, 22);
			this.selectAllMenuItem.Text = "SELECT_ALL_ITEM";
			this.selectAllMenuItem.Click += new System.EventHandler(this.SelectAllMenuItem_Click);
			//
			// selectAllIntersectingTimespanMenuItem
			//
			this.selectAllIntersectingTimespanMenuItem.Name = "selectAllIntersectingTimespanMenuItem";
			this.selectAllIntersectingTimespanMenuItem.Size = new System.Drawing.Size(283, 22);
			this.selectAllIntersectingTimespanMenuItem.Text = "SELECT_ALL_INTERSECTING_TIMESPAN";
			// The field spells Timespan, but the handler spells TimeSpan. The context menu's
			// intersecting item uses this same handler.
			this.selectAllIntersectingTimespanMenuItem.Click += new System.EventHandler(this.selectAllIntersectingTimeSpanMenuItem_Click);
			//
			// selectAllWithinTimespanMenuItem
			//
			this.selectAllWithinTimespanMenuItem.Name = "selectAllWithinTimespanMenuItem";
			this.selectAllWithinTimespanMenuItem.Size = new System.Drawing.Size(283, 22);
			this.selectAllWithinTimespanMenuItem.Text = "SELECT_ALL_WITHIN_TIMESPAN";
			// The within-timespan item shares selectAllWithinTimespanMenuItem_Click with its
			// context-menu twin.
			this.selectAllWithinTimespanMenuItem.Click += new System.EventHandler(this.selectAllWithinTimespanMenuItem_Click);
			//
			// invertSelectionMenuItem
			//
			this.invertSelectionMenuItem.Name = "invertSelectionMenuItem";
			this.invertSelectionMenuItem.Size = new System.Drawing.Size(283, 22);
			this.invertSelectionMenuItem.Text = "INVERT_SELECTION";
			// Invert selection exists only in the Edit menu. The shortcut menu has no item for it.
			this.invertSelectionMenuItem.Click += new System.EventHandler(this.invertSelectionMenuItem_Click);
			//
			// toolStripSeparator5
			//
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(280, 6);
			//
			// moveSelectedOperationsMenuItem
			//
			this.moveSelectedOperationsMenuItem.Name = "moveSelectedOperationsMenuItem";
			this.moveSelectedOperationsMenuItem.Size = new System.Drawing.Size(283, 22);
			this.moveSelectedOperationsMenuItem.Text = "MOVE_SELECTED_OPERATIONS";
			// Each menu calls its own handler for moving selected operations. The context item's
			// handler is moveSelectedOperationsContextMenuItem_Click, so the two can differ.
			this.moveSelectedOperationsMenuItem.Click += new System.EventHandler(this.moveSelectedOperationsToolStripMenuItem_Click);
			//
			// diffSelectedThreadsToolStripMenuItem
			//
			this.diffSelectedThreadsToolStripMenuItem.Name = "diffSelectedThreadsToolStripMenuItem";
			this.diffSelectedThreadsToolStripMenuItem.Size = new System.Drawing.Size(283, 22);
			this.diffSelectedThreadsToolStripMenuItem.Text = "DIFF_SELECTED_THREADS";
			// Diff selected threads is only reachable through the Edit menu.
			this.diffSelectedThreadsToolStripMenuItem.Click += new System.EventHandler(this.diffSelectedThreadsToolStripMenuItem_Click);
			//
			// viewMenu
			//
			this.viewMenu.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			// showSuspensionsMenuItem sits here between the UUT item and a separator, even though
			// its properties are set only near the end of the method.
			this.viewMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.showWaitsMenuItem,
			this.showProcessModelsMenuItem,
			this.toolStripMenuItem5,
			this.showCodeModulesSubMenuItem,
			this.showSynchronizationSubMenuItem,
			this.showStepsMenuItem,
			this.showUUTsBatchesAndLotsMenuItem,
			this.showSuspensionsMenuItem,
			this.toolStripMenuItem7,
			this.selectedAssociatedSubMenuItem,
			this.toolStripMenuItem2,
			this.gotoSequenceFileMenuItem,
			this.gotoExecutionMenuItem,
			this.toolStripMenuItem8,
			this.discardHiddenEventsMenuItem,
			this.toolStripMenuItem10,
			this.zoomInToolStripMenuItem,
			this.zoomOutToolStripMenuItem,
			this.zoomToSelectionToolStripMenuItem,
			this.toolStripSeparator4,
			this.timeUnitsMenuItem});
			this.viewMenu.Name = "viewMenu";
			this.viewMenu.Size = new System.Drawing.Size(85, 20);
			this.viewMenu.Text = "VIEW_MENU";
			// viewMenu_DropDownOpening is raised before each display of the View menu. Its nested
			// submenus have their own DropDownOpening handlers below.
			this.viewMenu.DropDownOpening += new System.EventHandler(this.viewMenu_DropDownOpening);
			//
			// showWaitsMenuItem
			//
			this.showWaitsMenuItem.Checked = true;
			// With CheckOnClick, the item flips its own Checked value before raising Click, so
			// showWaitsMenuItem_Click reads the new state.
			this.showWaitsMenuItem.CheckOnClick = true;
			this.showWaitsMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.showWaitsMenuItem.Name = "showWaitsMenuItem";
			this.showWaitsMenuItem.Size = new System.Drawing.Size(260, 22);
			this.showWaitsMenuItem.Text = "SHOW_WAITS_ITEM";
			this.showWaitsMenuItem.Click += new System.EventHandler(this.showWaitsMenuItem_Click);
			//
			// showProcessModelsMenuItem
			//
			this.showProcessModelsMenuItem.CheckOnClick = true;
			this.showProcessModelsMenuItem.Name = "showProcessModelsMenuItem";
			this.showProcessModelsMenuItem.Size = new System.Drawing.Size(260, 22);
			this.showProcessModelsMenuItem.Text = "SHOW_PROCESS_MODELS_ITEM";
			this.showProcessModelsMenuItem.Click += new System.EventHandler(this.showProcessModelsMenuItem_Click);
			//
			// toolStripMenuItem5
			//
			this.toolStripMenuItem5.Name = "toolStripMenuItem5";
			this.toolStripMenuItem5.Size = new System.Drawing.Size(257, 6);
			//
			// showCodeModulesSubMenuItem
			//
			this.showCodeModulesSubMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.showStepModulesMenuItem,
			this.showStepTypeModulesMenuItem,
			this.toolStripSeparator2,
			this.moduleLoadsMenuItem,
			this.moduleUnloadsMenuItem,
			this.aboveAdaptersSeparatorMenuItem,
			this.belowAdaptersSeparatorMenuItem,
			this.showAllModuleOperationsMenuItem,
			this.showNoModuleOperationsMenuItem});
			this.showCodeModulesSubMenuItem.Name = "showCodeModulesSubMenuItem";
			this.showCodeModulesSubMenuItem.Size = new System.Drawing.Size(260, 22);
			this.showCodeModulesSubMenuItem.Text = "SHOW_CODE_MODULES";
			// A submenu raises its own DropDownOpening when it is expanded, separate from the View
			// menu's event.
			this.showCodeModulesSubMenuItem.DropDownOpening += new System.EventHandler(this.showCodeModulesSubMenuItem_DropDownOpening);
			//
			// showStepModulesMenuItem
			//
			this.showStepModulesMenuItem.Name = "showStepModulesMenuItem";
			this.showStepModulesMenuItem.Size = new System.Drawing.Size(241, 22);
			this.showStepModulesMenuItem.Text = "STEP_MODULES";
			// This item and the next are not CheckOnClick, so any check mark they show has to be
			// set by code.
			this.showStepModulesMenuItem.Click += new System.EventHandler(this.stepModulesMenuItem_Click);
			//
			// showStepTypeModulesMenuItem
			//
			this.showStepTypeModulesMenuItem.Name = "showStepTypeModulesMenuItem";
			this.showStepTypeModulesMenuItem.Size = new System.Drawing.Size(241, 22);
			this.showStepTypeModulesMenuItem.Text = "STEP_TYPE_MODULES";
			this.showStepTypeModulesMenuItem.Click += new System.EventHandler(this.stepTypeModulesMenuItem_Click);
			//
			// toolStripSeparator2
			//
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(238, 6);
			//
			// moduleLoadsMenuItem
			//
			this.moduleLoadsMenuItem.Name = "moduleLoadsMenuItem";
			this.moduleLoadsMenuItem.Size = new System.Drawing.Size(241, 22);
			this.moduleLoadsMenuItem.Text = "MODULE_LOADS";
			this.moduleLoadsMenuItem.Click += new System.EventHandler(this.moduleLoadsMenuItem_Click);
			//
			// moduleUnloadsMenuItem
			//
			this.moduleUnloadsMenuItem.Name = "moduleUnloadsMenuItem";
			this.moduleUnloadsMenuItem.Size = new System.Drawing.Size(241, 22);
			this.moduleUnloadsMenuItem.Text = "MODULE_UNLOADS";
			this.moduleUnloadsMenuItem.Click += new System.EventHandler(this.moduleUnloadsMenuItem_Click);
			//
			// aboveAdaptersSeparatorMenuItem
			//
			this.aboveAdaptersSeparatorMenuItem.Name = "aboveAdaptersSeparatorMenuItem";
			// The two adapter separators are adjacent in this list, with no item between them.
			this.aboveAdaptersSeparatorMenuItem.Size = new System.Drawing.Size(238, 6);
			//
			// belowAdaptersSeparatorMenuItem
			//
			this.belowAdaptersSeparatorMenuItem.Name = "belowAdaptersSeparatorMenuItem";
			this.belowAdaptersSeparatorMenuItem.Size = new System.Drawing.Size(238, 6);
			//
			// showAllModuleOperationsMenuItem
			//
			this.showAllModuleOperationsMenuItem.Name = "showAllModuleOperationsMenuItem";
			this.showAllModuleOperationsMenuItem.Size = new System.Drawing.Size(241, 22);
			this.showAllModuleOperationsMenuItem.Text = "SHOW_ALL_OPERATIONS_ITEM";
			// Shows the same text as showAllSynchronizationOperationsMenuItem, but it calls a
			// different handler, which acts on the module submenu.
			this.showAllModuleOperationsMenuItem.Click += new System.EventHandler(this.showAllModuleOperationsMenuItem_Click);
			//
			// showNoModuleOperationsMenuItem
			//
			this.showNoModuleOperationsMenuItem.Name = "showNoModuleOperationsMenuItem";
			this.showNoModuleOperationsMenuItem.Size = new System.Drawing.Size(241, 22);
			this.showNoModuleOperationsMenuItem.Text = "SHOW_NO_OPERATIONS_ITEM";
			// Its text matches the synchronization submenu's none item. Its own handler keeps the
			// two submenus independent.
			this.showNoModuleOperationsMenuItem.Click += new System.EventHandler(this.showNoModuleOperationsMenuItem_Click);
			//
			// showSynchronizationSubMenuItem
			//
			this.showSynchronizationSubMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.showLocksMenuItem,
			this.showAutoSchedulingMenuItem,
			this.showBatchMenuItem,
			this.showWaitOperationsMenuItem,
			this.showRendezvousMenuItem,
			this.showQueuesMenuItem,
			this.showNotificationsMenuItem,
			this.showSemaphoresMenuItem,
			this.toolStripSeparator1,
			this.showAllSynchronizationOperationsMenuItem,
			this.showNoSynchronizationMenuItem});
			this.showSynchronizationSubMenuItem.Name = "showSynchronizationSubMenuItem";
			this.showSynchronizationSubMenuItem.Size = new System.Drawing.Size(260, 22);
			this.showSynchronizationSubMenuItem.Text = "SHOW_SYNCHRONIZATION";
			// Expanding the synchronization submenu raises this handler each time, separately from
			// the View menu.
			this.showSynchronizationSubMenuItem.DropDownOpening += new System.EventHandler(this.showSynchronizationSubMenuItem_DropDownOpening);
			//
			// showLocksMenuItem
			//
			this.showLocksMenuItem.Name = "showLocksMenuItem";
			this.showLocksMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showLocksMenuItem.Text = "SHOW_LOCKS_ITEM";
			// Like the other synchronization items, this one has no CheckOnClick. Its check state
			// is not toggled automatically.
			this.showLocksMenuItem.Click += new System.EventHandler(this.showLocksMenuItem_Click);
			//
			// showAutoSchedulingMenuItem
			//
			this.showAutoSchedulingMenuItem.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.showAutoSchedulingMenuItem.Name = "showAutoSchedulingMenuItem";
			this.showAutoSchedulingMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showAutoSchedulingMenuItem.Text = "SHOW_AUTOSCHEDULING_ITEM";
			this.showAutoSchedulingMenuItem.Click += new System.EventHandler(this.showAutoSchedulingMenuItem_Click);
			//
			// showBatchMenuItem
			//
			this.showBatchMenuItem.Name = "showBatchMenuItem";
			this.showBatchMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showBatchMenuItem.Text = "SHOW_BATCH_ITEM";
			this.showBatchMenuItem.Click += new System.EventHandler(this.showBatchMenuItem_Click);
			//
			// showWaitOperationsMenuItem
			//
			this.showWaitOperationsMenuItem.Name = "showWaitOperationsMenuItem";
			this.showWaitOperationsMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showWaitOperationsMenuItem.Text = "SHOW_WAIT_OPERATIONS_ITEM";
			this.showWaitOperationsMenuItem.Click += new System.EventHandler(this.showWaitOperationsMenuItem_Click);
			//
			// showRendezvousMenuItem
			//
			this.showRendezvousMenuItem.Name = "showRendezvousMenuItem";
			this.showRendezvousMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showRendezvousMenuItem.Text = "SHOW_RENDEZVOUS_ITEM";
			this.showRendezvousMenuItem.Click += new System.EventHandler(this.showRendezvousMenuItem_Click);
			//
			// showQueuesMenuItem
			//
			this.showQueuesMenuItem.Name = "showQueuesMenuItem";
			this.showQueuesMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showQueuesMenuItem.Text = "SHOW_QUEUES_ITEM";
			this.showQueuesMenuItem.Click += new System.EventHandler(this.showQueuesMenuItem_Click);
			//
			// showNotificationsMenuItem
			//
			this.showNotificationsMenuItem.Name = "showNotificationsMenuItem";
			this.showNotificationsMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showNotificationsMenuItem.Text = "SHOW_NOTIFICATIONS_ITEM";
			this.showNotificationsMenuItem.Click += new System.EventHandler(this.showNotificationsMenuItem_Click);
			//
			// showSemaphoresMenuItem
			//
			this.showSemaphoresMenuItem.Name = "showSemaphoresMenuItem";
			this.showSemaphoresMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showSemaphoresMenuItem.Text = "SHOW_SEMAPHORES_ITEM";
			this.showSemaphoresMenuItem.Click += new System.EventHandler(this.showSemaphoresMenuItem_Click);
			//
			// toolStripSeparator1
			//
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(247, 6);
			//
			// showAllSynchronizationOperationsMenuItem
			//
			this.showAllSynchronizationOperationsMenuItem.Name = "showAllSynchronizationOperationsMenuItem";
			this.showAllSynchronizationOperationsMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showAllSynchronizationOperationsMenuItem.Text = "SHOW_ALL_OPERATIONS_ITEM";
			this.showAllSynchronizationOperationsMenuItem.Click += new System.EventHandler(this.showAllSynchronizationOperationsMenuItem_Click);
			//
			// showNoSynchronizationMenuItem
			//
			this.showNoSynchronizationMenuItem.Name = "showNoSynchronizationMenuItem";
			this.showNoSynchronizationMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showNoSynchronizationMenuItem.Text = "SHOW_NO_OPERATIONS_ITEM";
			// The handler name includes Operations while the field name does not. This item alone
			// calls showNoSynchronizationOperationsMenuItem_Click.
			this.showNoSynchronizationMenuItem.Click += new System.EventHandler(this.showNoSynchronizationOperationsMenuItem_Click);
			//
			// showStepsMenuItem
			//
			this.showStepsMenuItem.Name = "showStepsMenuItem";
			this.showStepsMenuItem.Size = new System.Drawing.Size(260, 22);
			this.showStepsMenuItem.Text = "SHOW_STEPS";
			// Not CheckOnClick, unlike the two View items at the top, so a click does not change
			// Checked by itself.
			this.showStepsMenuItem.Click += new System.EventHandler(this.showStepsMenuItem_Click);
			//
			// showUUTsBatchesAndLotsMenuItem
			//
			this.showUUTsBatchesAndLotsMenuItem.Name = "showUUTsBatchesAndLotsMenuItem";
			this.showUUTsBatchesAndLotsMenuItem.Size = new System.Drawing.Size(260, 22);
			this.showUUTsBatchesAndLotsMenuItem.Text = "SHOW_UUTS_BATCHES_AND_LOTS";
			this.showUUTsBatchesAndLotsMenuItem.Click += new System.EventHandler(this.showUUTsBatchesAndLotsMenuItem_Click);
			//
			// toolStripMenuItem7
			//
			this.toolStripMenuItem7.Name = "toolStripMenuItem7";
			this.toolStripMenuItem7.Size = new System.Drawing.Size(257, 6);
			//
			// selectedAssociatedSubMenuItem
			//
			this.selectedAssociatedSubMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.selectItemsMenuItem,
			this.selectExecutionsMenuItem,
			this.selectThreadsMenuItem,
			this.selectOperationsMenuItem,
			this.selectEventsMenuItem});
			this.selectedAssociatedSubMenuItem.Name = "selectedAssociatedSubMenuItem";
			this.selectedAssociatedSubMenuItem.Size = new System.Drawing.Size(260, 22);
			this.selectedAssociatedSubMenuItem.Text = "SELECT_ASSOCIATED_ITEM";
			// The same DropDownOpening handler is attached to the context menu's select-associated
			// submenu. The sender argument tells the two submenus apart.
			this.selectedAssociatedSubMenuItem.DropDownOpening += new System.EventHandler(this.selectedAssociatedSubMenuItem_DropDownOpening);
			//
			// selectItemsMenuItem
			//
			this.selectItemsMenuItem.Name = "selectItemsMenuItem";
			this.selectItemsMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectItemsMenuItem.Text = "SELECT_ITEMS_ITEM";
			// Each select item here shares its Click handler with the matching item in the context
			// menu's select-associated submenu.
			this.selectItemsMenuItem.Click += new System.EventHandler(this.selectItemsMenuItem_Click);
			//
			// selectExecutionsMenuItem
			//
			this.selectExecutionsMenuItem.Name = "selectExecutionsMenuItem";
			this.selectExecutionsMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectExecutionsMenuItem.Text = "SELECT_EXECUTIONS_ITEM";
			this.selectExecutionsMenuItem.Click += new System.EventHandler(this.selectExecutionsMenuItem_Click);
			//
			// selectThreadsMenuItem
			//
			this.selectThreadsMenuItem.Name = "selectThreadsMenuItem";
			this.selectThreadsMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectThreadsMenuItem.Text = "SELECT_THREADS_ITEM";
			this.selectThreadsMenuItem.Click += new System.EventHandler(this.selectThreadsMenuItem_Click);
			//
			// selectOperationsMenuItem
			//
			this.selectOperationsMenuItem.Name = "selectOperationsMenuItem";
			this.selectOperationsMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectOperationsMenuItem.Text = "SELECT_OPERATIONS_ITEM";
			this.selectOperationsMenuItem.Click += new System.EventHandler(this.selectOperationsMenuItem_Click);
			//
			// selectEventsMenuItem
			//
			this.selectEventsMenuItem.Name = "selectEventsMenuItem";
			this.selectEventsMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectEventsMenuItem.Text = "SELECT_EVENTS_ITEM";
			this.selectEventsMenuItem.Click += new System.EventHandler(this.selectEventsMenuItem_Click);
			//
			// toolStripMenuItem2
			//
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(257, 6);
			//
			// gotoSequenceFileMenuItem
			//
			this.gotoSequenceFileMenuItem.Name = "gotoSequenceFileMenuItem";
			this.gotoSequenceFileMenuItem.Size = new System.Drawing.Size(260, 22);
			this.gotoSequenceFileMenuItem.Text = "GOTO_SEQUENCE_FILE_ITEM";
			this.gotoSequenceFileMenuItem.Click += new System.EventHandler(this.gotoSequenceFileMenuItem_Click);
			//
			// gotoExecutionMenuItem
			//
			this.gotoExecutionMenuItem.Name = "gotoExecutionMenuItem";
			this.gotoExecutionMenuItem.Size = new System.Drawing.Size(260, 22);
			this.gotoExecutionMenuItem.Text = "GOTO_EXECUTION_ITEM";
			// The two goto items in the View menu have Click handlers attached. The matching
			// context items further down get only a name and text here.
			this.gotoExecutionMenuItem.Click += new System.EventHandler(this.gotoExecutionMenuItem_Click);
			//
			// toolStripMenuItem8
			//
			this.toolStripMenuItem8.Name = "toolStripMenuItem8";
			this.toolStripMenuItem8.Size = new System.Drawing.Size(257, 6);
			//
			// discardHiddenEventsMenuItem
			//
			this.discardHiddenEventsMenuItem.Name = "discardHiddenEventsMenuItem";
			this.discardHiddenEventsMenuItem.Size = new System.Drawing.Size(260, 22);
			this.discardHiddenEventsMenuItem.Text = "DISCARD_HIDDEN_EVENTS_ITEM";
			// Discard hidden events is handled by discardHiddenEventsMenuItem_Click.
			this.discardHiddenEventsMenuItem.Click += new System.EventHandler(this.discardHiddenEventsMenuItem_Click);
			//
			// toolStripMenuItem10
			//
			this.toolStripMenuItem10.Name = "toolStripMenuItem10";
			this.toolStripMenuItem10.Size = new System.Drawing.Size(257, 6);
			//
			// zoomInToolStripMenuItem
			//
			this.zoomInToolStripMenuItem.Name = "zoomInToolStripMenuItem";
			// Keys.Oemplus is the main keyboard's =/+ key, not the numeric keypad's Add key. The
			// display string replaces the key's own name with "Ctrl +", and pressing Ctrl with the
			// keypad plus does not trigger this item.
			this.zoomInToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl +";
			this.zoomInToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Oemplus | System.Windows.Forms.Keys.Control)));
			this.zoomInToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
			this.zoomInToolStripMenuItem.Text = "ZOOM_IN";
			this.zoomInToolStripMenuItem.Click += new System.EventHandler(this.zoomInToolStripMenuItem_Click);
			//
			// zoomOutToolStripMenuItem
			//
			this.zoomOutToolStripMenuItem.Name = "zoomOutToolStripMenuItem";
			this.zoomOutToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl -";
			// OemMinus is likewise the main keyboard's minus key. The keypad's Subtract key does
			// not trigger this item.
			this.zoomOutToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.OemMinus | System.Windows.Forms.Keys.Control)));
			this.zoomOutToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
			this.zoomOutToolStripMenuItem.Text = "ZOOM_OUT";
			this.zoomOutToolStripMenuItem.Click += new System.EventHandler(this.zoomOutToolStripMenuItem_Click);
			//
			// zoomToSelectionToolStripMenuItem
			//
			this.zoomToSelectionToolStripMenuItem.Name = "zoomToSelectionToolStripMenuItem";
			// Ctrl+Space is handled by zoomToSelectionToolStripMenuItem_Click.
			this.zoomToSelectionToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control)));
			this.zoomToSelectionToolStripMenuItem.Size = new System.Drawing.Size(260, 22);
			this.zoomToSelectionToolStripMenuItem.Text = "ZOOM_TO_SELECTION";
			this.zoomToSelectionToolStripMenuItem.Click += new System.EventHandler(this.zoomToSelectionToolStripMenuItem_Click);
			//
			// toolStripSeparator4
			//
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(257, 6);
			//
			// timeUnitsMenuItem
			//
			this.timeUnitsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.secondsMenuItem,
			this.millisecondsMenuItem});
			this.timeUnitsMenuItem.Name = "timeUnitsMenuItem";
			this.timeUnitsMenuItem.Size = new System.Drawing.Size(260, 22);
			this.timeUnitsMenuItem.Text = "TIME_UNITS";
			// Raised each time the Time Units submenu opens, before its two items are shown.
			this.timeUnitsMenuItem.DropDownOpening += new System.EventHandler(this.timeUnitsToolStripMenuItem_DropDownOpening);
			//
			// secondsMenuItem
			//
			this.secondsMenuItem.Name = "secondsMenuItem";
			this.secondsMenuItem.Size = new System.Drawing.Size(155, 22);
			this.secondsMenuItem.Text = "SECONDS";
			// Neither unit item uses CheckOnClick, and nothing in this method checks either one.
			// Seconds and milliseconds each have their own handler.
			this.secondsMenuItem.Click += new System.EventHandler(this.secondsToolStripMenuItem_Click);
			//
			// millisecondsMenuItem
			//
			this.millisecondsMenuItem.Name = "millisecondsMenuItem";
			this.millisecondsMenuItem.Size = new System.Drawing.Size(155, 22);
			this.millisecondsMenuItem.Text = "MILLISECONDS";
			this.millisecondsMenuItem.Click += new System.EventHandler(this.millisecondsToolStripMenuItem_Click);
			//
			// helpMenu
			//
			this.helpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.helpOverviewMenuItem,
			this.helpTopicMenuItem});
			this.helpMenu.Name = "helpMenu";
			this.helpMenu.Size = new System.Drawing.Size(86, 20);
			this.helpMenu.Text = "HELP_MENU";
			// The Help menu also gets a DropDownOpening handler, raised before each display.
			this.helpMenu.DropDownOpening += new System.EventHandler(this.helpMenu_DropDownOpening);
			//
			// helpOverviewMenuItem
			//
			this.helpOverviewMenuItem.Name = "helpOverviewMenuItem";
			// Ctrl+F1 goes to the overview. A bare F1, on the next item, goes to the topic
			// handler.
			this.helpOverviewMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F1 | System.Windows.Forms.Keys.Control)));
			this.helpOverviewMenuItem.Size = new System.Drawing.Size(241, 22);
			this.helpOverviewMenuItem.Text = "HELP_OVERVIEW_ITEM";
			this.helpOverviewMenuItem.Click += new System.EventHandler(this.helpOverviewMenuItem_Click);
			//
			// helpTopicMenuItem
			//
			this.helpTopicMenuItem.Name = "helpTopicMenuItem";
			// F1 alone is a menu shortcut. While the item is enabled, pressing F1 anywhere in the
			// form is routed to helpTopicMenuItem_Click.
			this.helpTopicMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
			this.helpTopicMenuItem.Size = new System.Drawing.Size(241, 22);
			this.helpTopicMenuItem.Text = "HELP_TOPIC_ITEM";
			this.helpTopicMenuItem.Click += new System.EventHandler(this.helpTopicMenuItem_Click);
			//
			// contextMenuStrip
			//
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.copyContextMenuItem,
			this.deleteContextMenuItem,
			this.toolStripMenuItem9,
			this.selectAllContextMenuItem,
			this.selectAllIntersectingTimeSpanContextMenuItem,
			this.selectAllWithinTimeSpanContextMenuItem,
			this.toolStripMenuItem3,
			this.selectAssociatedContextSubMenuItem,
			this.toolStripMenuItem4,
			this.moveSelectedOperationsContextMenuItem,
			this.toolStripSeparator6,
			this.gotoSequenceFileContextMenuItem,
			this.gotoExecutionContextMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			// Hides the image column on the left of the shortcut menu, so its items show text
			// only.
			this.contextMenuStrip.ShowImageMargin = false;
			this.contextMenuStrip.Size = new System.Drawing.Size(259, 226);
			// Opening uses a CancelEventHandler. ContextMenu_Opening runs before every display,
			// and setting e.Cancel there stops the menu from appearing.
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenu_Opening);
			//
			// copyContextMenuItem
			//
			this.copyContextMenuItem.Name = "copyContextMenuItem";
			this.copyContextMenuItem.Size = new System.Drawing.Size(258, 22);
			this.copyContextMenuItem.Text = "COPY_ITEM";
			// Calls the same CopyMenuItem_Click as the Edit menu. There is no ShortcutKeys here,
			// because Ctrl+C is already bound on the main menu item.
			this.copyContextMenuItem.Click += new System.EventHandler(this.CopyMenuItem_Click);
			//
			// deleteContextMenuItem
			//
			this.deleteContextMenuItem.Name = "deleteContextMenuItem";
			this.deleteContextMenuItem.Size = new System.Drawing.Size(258, 22);
			this.deleteContextMenuItem.Text = "DELETE_ITEM";
			// Calls the same deleteMenuItem_Click as the Edit menu's Delete item.
			this.deleteContextMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
			//
			// toolStripMenuItem9
			//
			this.toolStripMenuItem9.Name = "toolStripMenuItem9";
			this.toolStripMenuItem9.Size = new System.Drawing.Size(255, 6);
			//
			// selectAllContextMenuItem
			//
			this.selectAllContextMenuItem.Name = "selectAllContextMenuItem";
			this.selectAllContextMenuItem.Size = new System.Drawing.Size(258, 22);
			this.selectAllContextMenuItem.Text = "SELECT_ALL_ITEM";
			// The select-all context items share handlers with the Edit menu:
			// SelectAllMenuItem_Click here, then the intersecting and within handlers.
			this.selectAllContextMenuItem.Click += new System.EventHandler(this.SelectAllMenuItem_Click);
			//
			// selectAllIntersectingTimeSpanContextMenuItem
			//
			this.selectAllIntersectingTimeSpanContextMenuItem.Name = "selectAllIntersectingTimeSpanContextMenuItem";
			this.selectAllIntersectingTimeSpanContextMenuItem.Size = new System.Drawing.Size(258, 22);
			this.selectAllIntersectingTimeSpanContextMenuItem.Text = "SELECT_ALL_INTERSECTING_TIMESPAN";
			this.selectAllIntersectingTimeSpanContextMenuItem.Click += new System.EventHandler(this.selectAllIntersectingTimeSpanMenuItem_Click);
			//
			// selectAllWithinTimeSpanContextMenuItem
			//
			this.selectAllWithinTimeSpanContextMenuItem.Name = "selectAllWithinTimeSpanContextMenuItem";
			this.selectAllWithinTimeSpanContextMenuItem.Size = new System.Drawing.Size(258, 22);
			this.selectAllWithinTimeSpanContextMenuItem.Text = "SELECT_ALL_WITHIN_TIMESPAN";
			this.selectAllWithinTimeSpanContextMenuItem.Click += new System.EventHandler(this.selectAllWithinTimespanMenuItem_Click);
			//
			// toolStripMenuItem3
			//
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			this.toolStripMenuItem3.Size = new System.Drawing.Size(255, 6);
			//
			// selectAssociatedContextSubMenuItem
			//
			this.selectAssociatedContextSubMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.selectItemsContextMenuItem,
			this.selectExecutionsContextMenuItem,
			this.selectThreadsContextMenuItem,
			this.selectOperationsContextMenuItem,
			this.selectEventsContextMenuItem});
			this.selectAssociatedContextSubMenuItem.Name = "selectAssociatedContextSubMenuItem";
			this.selectAssociatedContextSubMenuItem.Size = new System.Drawing.Size(258, 22);
			this.selectAssociatedContextSubMenuItem.Text = "SELECT_ASSOCIATED_ITEM";
			// This shares the View menu submenu's DropDownOpening handler. The items inside it
			// also share that submenu's Click handlers.
			this.selectAssociatedContextSubMenuItem.DropDownOpening += new System.EventHandler(this.selectedAssociatedSubMenuItem_DropDownOpening);
			//
			// selectItemsContextMenuItem
			//
			this.selectItemsContextMenuItem.Name = "selectItemsContextMenuItem";
			this.selectItemsContextMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectItemsContextMenuItem.Text = "SELECT_ITEMS_ITEM";
			this.selectItemsContextMenuItem.Click += new System.EventHandler(this.selectItemsMenuItem_Click);
			//
			// selectExecutionsContextMenuItem
			//
			this.selectExecutionsContextMenuItem.Name = "selectExecutionsContextMenuItem";
			this.selectExecutionsContextMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectExecutionsContextMenuItem.Text = "SELECT_EXECUTIONS_ITEM";
			this.selectExecutionsContextMenuItem.Click += new System.EventHandler(this.selectExecutionsMenuItem_Click);
			//
			// selectThreadsContextMenuItem
			//
			this.selectThreadsContextMenuItem.Name = "selectThreadsContextMenuItem";
			this.selectThreadsContextMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectThreadsContextMenuItem.Text = "SELECT_THREADS_ITEM";
			this.selectThreadsContextMenuItem.Click += new System.EventHandler(this.selectThreadsMenuItem_Click);
			//
			// selectOperationsContextMenuItem
			//
			this.selectOperationsContextMenuItem.Name = "selectOperationsContextMenuItem";
			this.selectOperationsContextMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectOperationsContextMenuItem.Text = "SELECT_OPERATIONS_ITEM";
			this.selectOperationsContextMenuItem.Click += new System.EventHandler(this.selectOperationsMenuItem_Click);
			//
			// selectEventsContextMenuItem
			//
			this.selectEventsContextMenuItem.Name = "selectEventsContextMenuItem";
			this.selectEventsContextMenuItem.Size = new System.Drawing.Size(220, 22);
			this.selectEventsContextMenuItem.Text = "SELECT_EVENTS_ITEM";
			this.selectEventsContextMenuItem.Click += new System.EventHandler(this.selectEventsMenuItem_Click);
			//
			// toolStripMenuItem4
			//
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			this.toolStripMenuItem4.Size = new System.Drawing.Size(255, 6);
			//
			// moveSelectedOperationsContextMenuItem
			//
			this.moveSelectedOperationsContextMenuItem.Name = "moveSelectedOperationsContextMenuItem";
			this.moveSelectedOperationsContextMenuItem.Size = new System.Drawing.Size(258, 22);
			this.moveSelectedOperationsContextMenuItem.Text = "MOVE_SELECTED_OPERATIONS";
			// The only context item with a handler of its own rather than a shared one.
			this.moveSelectedOperationsContextMenuItem.Click += new System.EventHandler(this.moveSelectedOperationsContextMenuItem_Click);
			//
			// toolStripSeparator6
			//
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(255, 6);
			//
			// gotoSequenceFileContextMenuItem
			//
			this.gotoSequenceFileContextMenuItem.Name = "gotoSequenceFileContextMenuItem";
			this.gotoSequenceFileContextMenuItem.Size = new System.Drawing.Size(258, 22);
			this.gotoSequenceFileContextMenuItem.Text = "GOTO_SEQUENCE_FILE_ITEM";
			//
			// gotoExecutionContextMenuItem
			//
			this.gotoExecutionContextMenuItem.Name = "gotoExecutionContextMenuItem";
			this.gotoExecutionContextMenuItem.Size = new System.Drawing.Size(258, 22);
			// The two goto context items get only Name, Size and Text in this method.
			this.gotoExecutionContextMenuItem.Text = "GOTO_EXECUTION_ITEM";
			//
			// checkBox1
			//
			this.checkBox1.AutoSize = true;
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox1.Location = new System.Drawing.Point(504, 17);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(101, 17);
			this.checkBox1.TabIndex = 6;
			this.checkBox1.Text = "SHOW_WAITS";
			this.checkBox1.UseVisualStyleBackColor = true;
			//
			// comboBox1
			//
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.DropDownWidth = 162;
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point(91, 14);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(162, 21);
			this.comboBox1.TabIndex = 3;
			//
			// label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(77, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "ZOOM_MODE";
			//
			// label2
			//
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(287, 18);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "ZOOM_PERCENT";
			//
			// updateButtonAnimator
			//
			this.updateButtonAnimator.Enabled = true;
			// Enabled with the default 100 ms interval, like ProfilerToolTimer.
			// updateButtonAnimator_Tick therefore runs on the UI thread about ten times a second
			// once the message loop runs.
			this.updateButtonAnimator.Tick += new System.EventHandler(this.updateButtonAnimator_Tick);
			//
			// profilerComponent
			//
			this.profilerComponent.DataCollectionEnabled = true;
			// The event-count limit of 100000 and the duration limit of 1000000 are stored here,
			// but both LimitNumberOfEvents and LimitProfilerDuration are false at start.
			this.profilerComponent.LimitNumberOfEvents = false;
			this.profilerComponent.ProfilerDurationLimit = 1000000;
			this.profilerComponent.LimitProfilerDuration = false;
			this.profilerComponent.NumberOfEventsLimit = 100000;
			// ShowWaits starts true, matching the checked showWaitsMenuItem above. Nothing in this
			// method ties the two together.
			this.profilerComponent.ShowWaits = true;
			//
			// showSuspensionsMenuItem
			//
			this.showSuspensionsMenuItem.Name = "showSuspensionsMenuItem";
			this.showSuspensionsMenuItem.Size = new System.Drawing.Size(260, 22);
			this.showSuspensionsMenuItem.Text = "SHOW_SUSPENSIONS";
			// Configured last, after the View menu list that already holds this object. Setting
			// properties on it now still affects that menu entry, because it is the same object.
			this.showSuspensionsMenuItem.Click += new System.EventHandler(this.showSuspensionsMenuItem_Click);
			//
			// ProfilerForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			// A client area of 1012 × 666 matches the tool-strip container's size, so the docked
			// container needs no resize on the first layout.
			this.ClientSize = new System.Drawing.Size(1012, 666);
			this.Controls.Add(this.toolStripContainer);
			// The window icon comes from the same resource manager as the image lists.
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ProfilerForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "PROFILER_WINDOW_TITLE";
			// Resumes without an immediate layout pass. PerformLayout is then called only on
			// panels that hold AutoSize children, so those children are placed with their final
			// sizes.
			this.dataViewersVersusGlobalControlsSplitContainer.Panel1.ResumeLayout(false);
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.ResumeLayout(false);
			this.dataViewersVersusGlobalControlsSplitContainer.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataViewersVersusGlobalControlsSplitContainer)).EndInit();
			// Deferred checks run in EndInit just above, before the container resumes layout, so
			// the final layout uses the validated splitter distance.
			this.dataViewersVersusGlobalControlsSplitContainer.ResumeLayout(false);
			this.graphsVersusListsSplitContainer.Panel1.ResumeLayout(false);
			this.graphsVersusListsSplitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.graphsVersusListsSplitContainer)).EndInit();
			this.graphsVersusListsSplitContainer.ResumeLayout(false);
			this.graphsTabControl.ResumeLayout(false);
			this.itemUsagePerThreadTab.ResumeLayout(false);
			this.threadGraphAndControlsSplitContainer.Panel1.ResumeLayout(false);
			this.threadGraphAndControlsSplitContainer.Panel2.ResumeLayout(false);
			this.threadGraphAndControlsSplitContainer.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.threadGraphAndControlsSplitContainer)).EndInit();
			this.threadGraphAndControlsSplitContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.itemGraphZoomPercent)).EndInit();
			// EndInit on itemGraphZoomPercent, just above, checks the deferred Value of 100
			// against the 0.0000001 to 10,000,000,000 range.
			this.threadUsagePerItemTabPage.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.threadGraphZoomPercent)).EndInit();
			this.listsTabControl.ResumeLayout(false);
			this.summaryTabPage.ResumeLayout(false);
			this.itemsTabPage.ResumeLayout(false);
			this.executionsTabPage.ResumeLayout(false);
			this.threadsTabPage.ResumeLayout(false);
			this.operationsTabPage.ResumeLayout(false);
			// All six list pages are resumed without a layout pass. Their docked controls are
			// sized in the single pass when the form lays out.
			this.eventsTabPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.minimumOperationLengthNumericUpDown)).EndInit();
			// The minimum-length box's EndInit, just above, checks its Value of 0 against its
			// range of 0 to 100,000,000.
			this.toolStripContainer.ContentPanel.ResumeLayout(false);
			this.toolStripContainer.TopToolStripPanel.ResumeLayout(false);
			// The top panel and the menu strip are laid out explicitly so the 24 px strip is in
			// place before the content panel takes up the rest of the height.
			this.toolStripContainer.TopToolStripPanel.PerformLayout();
			this.toolStripContainer.ResumeLayout(false);
			this.toolStripContainer.PerformLayout();
			this.menuStrip.ResumeLayout(false);
			this.menuStrip.PerformLayout();
			this.contextMenuStrip.ResumeLayout(false);
			// The final ResumeLayout(false) leaves the whole form to lay out in one pass the next
			// time it is shown or resized.
			this.ResumeLayout(false);
		}
	}
}
