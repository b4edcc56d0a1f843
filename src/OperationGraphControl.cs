/*
 * Draws each profiled operation as a horizontal timeline bar split into a waiting part and an
 * in-use part, on top of the generic timeline graph it derives from. The base graph asks this
 * class for item counts, start times, durations, colors and text, all read by index from
 * EventAnalyzer.Operations. The ShowWaits setting decides whether a bar spans the whole operation
 * or only its in-use time. UpdateRectangles fills two per-operation arrays of wait and in-use
 * rectangles that DrawTimelineItem later reads by the same index, so rectangles must be updated
 * before items are drawn. Draw creates the two frame pens that DrawTimelineItem uses and disposes
 * them once the base drawing returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Drawing;
using System.Linq;
using NationalInstruments.TestStand.TSUtils;

namespace NationalInstruments.TestStand.Profiler
{
    internal abstract class OperationGraphControl : TimelineGraphControl
    {
        #region Storage and state

        /// <summary>
        /// Frame pens for incomplete operations: red while the operation has no time in use yet,
        /// blue once it has. They exist only while Draw is inside base.Draw, so DrawTimelineItem
        /// must not run outside that call.
        /// </summary>
        Pen mWaitingFramePen;
        Pen mInUseFramePen;

        /// <summary>
        /// Per-operation sub-bars, indexed like EventAnalyzer.Operations, rebuilt by
        /// UpdateRectangles and read by DrawTimelineItem. A zero width means that part is not
        /// drawn.
        /// </summary>
        DoubleRectangle[] mWaitRectangles = new DoubleRectangle[0];
        DoubleRectangle[] mInUseRectangles = new DoubleRectangle[0];

        /// <summary>
        /// Localized label placed before the resource alternative index in item text, giving for
        /// example "{&lt;label&gt; 2}".
        /// </summary>
        protected string ResourceAlternativeLabel;

        #endregion

        #region Construction and destruction

        protected OperationGraphControl()
        {
            ResourceAlternativeLabel = EngineSingleton.GetResourceString("RESOURCE_ALTERNATIVE_INDEX");
        }

        #endregion

        #region Public and internal methods

        protected override void ClearLargeDataItems()
        {
            // Empty arrays free the memory and no longer match any nonzero operation count, so the
            // next UpdateRectangles reallocates them.
            mWaitRectangles = new DoubleRectangle[0];
            mInUseRectangles = new DoubleRectangle[0];
            base.ClearLargeDataItems();
        }

        #endregion

        #region Overridden implementation of graphing abstract methods

        // number of items

        protected override int NumberOfTimelineItems
        {
            get { return EventAnalyzer.Operations.Count; }
        }

        // selection

        public override ListSelection TimelineItemSelection
        {
            get { return ProfilerComponent.OperationSelection; }
        }

        // visible range

        protected override double TimelineDuration
        {
            get { return EventAnalyzer.DurationInSeconds; }
        }

        protected override double TimelineStartTime
        {
            get { return EventAnalyzer.FirstEventTimeInSeconds; }
        }

        protected override double GetTimelineItemDuration(int timelineItemIndex)
        {
            // With waits hidden, a bar covers only the time the operation held its resource.
            // Otherwise it covers the whole operation, including blocking.
            if (!ProfilerComponent.ShowWaits)
                return EventAnalyzer.Operations[timelineItemIndex].TimeInUse;
            return EventAnalyzer.Operations[timelineItemIndex].Duration;
        }

        protected override double GetTimelineItemStartTime(int timelineItemIndex)
        {
            OperationRecord operationRecord = EventAnalyzer.Operations[timelineItemIndex];
            double startTime = operationRecord.StartTime;
            // Hidden waits shift the start past the blocked time so the bar begins where use
            // began. For example, start 2.0 and blocked 0.5 give 2.5, which pairs with the in-use
            // duration from GetTimelineItemDuration.
            if (!ProfilerComponent.ShowWaits)
                startTime += operationRecord.TimeBlocked;
            return startTime;
        }

        protected override Color? GetTimelineItemColor(int timelineItemIndex)
        {
            // Taken from the operation's first action and may be null.
            return EventAnalyzer.Operations[timelineItemIndex].FirstAction.Color;
        }

        /// <summary>
        /// Shortens a module-step display name of the form "prefix: rest" to the rest. For tool
        /// tips it adds the prefix, plus any part moved out of the rest, on a second line. Names of
        /// other mechanisms, or names without a colon, come back unchanged.
        /// </summary>
        protected string GetFormattedDisplayName(OperationRecord operationRecord, bool forToolTip)
        {
            string displayName = operationRecord.ItemRecord.DisplayName;
            if ((operationRecord.FirstAction.Mechanism & (MechanismFlags.StepTypeModule | MechanismFlags.StepModule)) != 0)
            {
                int idx = displayName.IndexOf(':');
                if (idx >= 0)
                {
                    bool removeFromFront = true;
                    // item2 keeps the colon for now and loses it at the end only when nothing was
                    // appended. For example, "Call: Foo" gives item1 "Foo" and, for a tool tip,
                    // "Foo\nCall".
                    string item2 = displayName.Substring(0, idx + 1);
                    string item1 = displayName.Substring(idx + 1).Trim();
                    string adapterKeyName = operationRecord.FirstAction.AdapterKeyName;
                   
                    if (adapterKeyName == "G Flexible VI Adapter")
                    {
                        // The 9 added to the match index is the length of the ".lvproj, " marker.
                        // For example, "P.lvproj, Foo" moves "P.lvproj" onto item2 (the marker's
                        // last two characters are dropped) and leaves "Foo" as the name.
                        int slashindex = item1.IndexOf(@".lvproj, ", StringComparison.InvariantCultureIgnoreCase);
                        if (slashindex >= 0)
                        {
                            string item1a = item1.Substring(0, slashindex + 9);
                            item1 = item1.Substring(slashindex + 9);
                            item2 += item1a.Substring(0, item1a.Length - 2);
                            removeFromFront = false;
                        }
                    }
                    else if (adapterKeyName == "DotNet Adapter")
                    {
                        // Handle DotNet Adapter as special cases
                        // Move the assembly name to the second part of the name
                        int slashindex = item1.LastIndexOf(" - ");
                        // A " - " counts as the separator only if it follows the last closing
                        // parenthesis, so a dash inside the parameter list is left alone. For
                        // example, "M(a - b) - X.dll" splits into "M(a - b)" and "X.dll".
                        int paraindex = item1.LastIndexOf(@")");

                        if (slashindex >= 0 && (slashindex > paraindex))
                        {
                            string item1a = item1.Substring(slashindex + 3);
                            item1 = item1.Substring(0, slashindex);
                            item2 += item1a;
                            removeFromFront = false;
                        }

                        // Remove (Use Existing Object(...)) from display name
                        item1 = item1.Replace("Use Existing Object(...)", "");
                    }

                    // Drops the trailing colon only when no moved-out part was appended after it.
                    if (removeFromFront)
                        item2 = item2.Substring(0, item2.Length - 1);
                    displayName = item1;
                    if (forToolTip)
                        displayName = displayName + "\n" + item2;
                }
            }
            return displayName;
        }

        protected override string GetTimelineItemText(int timeLineItemIndex, bool forToolTip)
        {
            OperationRecord operationRecord = EventAnalyzer.Operations[timeLineItemIndex];
            string displayName = GetFormattedDisplayName(operationRecord, forToolTip);
            int resourceAlternativeIndex = operationRecord.ResourceAlternativeIndex;
            // A negative index means no resource alternative, so no suffix is added.
            if (resourceAlternativeIndex >= 0)
                displayName = displayName + " {" + ResourceAlternativeLabel + " " + resourceAlternativeIndex.ToString() + "}";
            if (forToolTip)
            {
                // The tool tip adds the events text plus the same time span the bar shows: the
                // whole duration with waits shown, the in-use time otherwise.
                displayName = displayName + "\n" + operationRecord.Events + " : " + EventAnalyzer.FormatTime(ProfilerComponent.ShowWaits ? operationRecord.Duration : operationRecord.TimeInUse) + " " + EventAnalyzer.TimeUnitsDisplayString;
                // The file line is left out for operations whose first action carries the UUT,
                // Batch or Lot mechanism flag.
                if (!string.IsNullOrEmpty(operationRecord.FileDisplayName) && (operationRecord.FirstAction.Mechanism & (MechanismFlags.UUT | MechanismFlags.Batch | MechanismFlags.Lot)) == 0)
                    displayName = displayName + "\n" + operationRecord.FileDisplayName;
            }
            return displayName;
        }

        protected override void UpdateRectangles()
        {
            base.UpdateRectangles();

            // Arrays are reallocated only when the operation count changes; otherwise the loop
            // below overwrites every entry.
            int numberOfOperations = NumberOfTimelineItems;
            if (numberOfOperations != mWaitRectangles.Length)
            {
                mWaitRectangles = new DoubleRectangle[numberOfOperations];
                mInUseRectangles = new DoubleRectangle[numberOfOperations];
            }

            bool showWaits = ProfilerComponent.ShowWaits;
            for (int operationIterator = 0; operationIterator < numberOfOperations; ++operationIterator)
            {
                DoubleRectangle timelineBar = TimelineItemRectangles[operationIterator];
                DoubleRectangle waitingBar = timelineBar;
                OperationRecord operationRecord = EventAnalyzer.Operations[operationIterator];
                // The wait part starts at the bar's left edge and gets the blocked share of the
                // bar's width, at least 1 unit so short waits stay visible. For example, width
                // 100, duration 4 and blocked 1 give a width of 25.
                if (operationRecord.TimeBlocked > 0 & showWaits)
                {
                    // draw wait portion of the timeline
                    double waitTime = timelineBar.Width * operationRecord.TimeBlocked / operationRecord.Duration;
                    waitingBar.Width = Math.Max(waitTime, 1);
                }
                else waitingBar.Width = 0;

                // The in-use part is right-aligned: continuing the example, in-use 3 gives width
                // 75 starting at X+25. With waits hidden it keeps the whole bar's extent. With no
                // in-use time it collapses to zero width at the right edge.
                DoubleRectangle inUseBar = timelineBar;
                if (operationRecord.TimeInUse > 0)
                {
                    // draw rununing portion of the timeline
                    if (showWaits)
                    {
                        double inUseTime = timelineBar.Width * operationRecord.TimeInUse / operationRecord.Duration;
                        inUseBar.X = inUseBar.Right - inUseTime;
                        inUseBar.X = Math.Max(inUseBar.X, waitingBar.Right); // prevent InUseRectangle from passing WaitingRectangle
                        inUseBar.Width = Math.Max(inUseTime, 1);
                    }
                }
                else
                {
                    inUseBar.X = inUseBar.Right;
                    inUseBar.Width = 0;
                }

                // Complete zero-duration operations keep their base rectangle. For any other
                // operation with no in-use time, this replacement leaves a zero-width item that
                // DrawTimelineItem skips.
                if (!showWaits && !(operationRecord.Complete && operationRecord.Duration == 0.0))
                    TimelineItemRectangles[operationIterator] = inUseBar;    // when waits not shown, stretch inuse to element horiz extents so we can easily check visibility

                mWaitRectangles[operationIterator] = waitingBar;
                mInUseRectangles[operationIterator] = inUseBar;
            }
        }

        protected override void DrawTimelineItem(Graphics graphics, int timeLineItemIndex, DoubleRectangle timeLineItemRectangle, bool selected, bool focused, bool hovered, List<DoubleRectangle> focusRectangles, List<DoubleRectangle> selectionRectangles)
        {
            OperationRecord operationRecord = EventAnalyzer.Operations[timeLineItemIndex];
            // Zero-width items are skipped entirely, including their selection and focus
            // rectangles.
            if (timeLineItemRectangle.Width > 0)
            {
                // The sub-bar colors below are half-blends with this background, so they follow
                // selection and hover: red for waiting, lime for in use, and deep sky blue for
                // Load and Unload operations.
                Color backgroundColor = selected ? Color.FromKnownColor(KnownColor.Highlight) : BackColor;
                if (hovered)
                    backgroundColor = DrawingSurface.DimColor(backgroundColor, selected ? 0.6 : 0.92);

                Color waitColor = DrawingSurface.BlendColor(Color.Red, 0.5, backgroundColor);
                Color baseColor = DrawingSurface.BlendColor(Color.Lime, 0.5, backgroundColor);
                if (operationRecord.FirstAction.ProfilerOperation == "Load" || operationRecord.FirstAction.ProfilerOperation == "Unload")
                    baseColor = DrawingSurface.BlendColor(Color.DeepSkyBlue, 0.5, backgroundColor);

                // Incomplete operations have both colors passed through DimColor with factor 1.6,
                // and hovered ones with factor 0.9. Both adjustments can apply to the same item.
                if (!operationRecord.Complete)
                {
                    baseColor = DrawingSurface.DimColor(baseColor, 1.6);
                    waitColor = DrawingSurface.DimColor(waitColor, 1.6);
                }

                if (hovered)
                {
                    baseColor = DrawingSurface.DimColor(baseColor, 0.9);
                    waitColor = DrawingSurface.DimColor(waitColor, 0.9);
                }
                DoubleRectangle waitIconRectangle = mWaitRectangles[timeLineItemIndex];
                DoubleRectangle runningIconRectangle = mInUseRectangles[timeLineItemIndex];
                if (waitIconRectangle.Width > 0)
                    drawingSurface.FillRectangleWithGradient(graphics, waitIconRectangle, waitColor, DrawingSurface.DimColor(waitColor, 0.7));
                if (runningIconRectangle.Width > 0)
                    drawingSurface.FillRectangleWithGradient(graphics, runningIconRectangle, baseColor, DrawingSurface.DimColor(baseColor, 0.7));

                // A custom color fills the bar inset by 2 on each side, drawn over the wait and
                // in-use parts.
                Color? customColor = TimelineRectangleColors[timeLineItemIndex];
                if (customColor != null)
                {
                    DoubleRectangle inflatedTimelineItemRectangle = timeLineItemRectangle;
                    inflatedTimelineItemRectangle.Inflate(-2, -2);
                    drawingSurface.FillRectangleWithGradient(graphics, inflatedTimelineItemRectangle, (Color)customColor, DrawingSurface.DimColor((Color)customColor, 0.7));
                }

                DoubleRectangle insetTimelineItemRectangle = timeLineItemRectangle;
                insetTimelineItemRectangle.Inflate(-2, -2);

                // Text is drawn only when the inset area is wider than 6 units, and always without
                // the tool-tip lines.
                if (insetTimelineItemRectangle.Width > 6)
                {
                    Brush textBrush = selected ? (hovered ? SelectedHoverTextBrush : SelectedTextBrush) : (hovered ? HoverTextBrush : TextBrush);
                    drawingSurface.DrawString(graphics, GetTimelineItemText(timeLineItemIndex, false), Font, textBrush, insetTimelineItemRectangle);
                }

                // The frame shows the operation's state: BorderPen when complete, the blue pen
                // once it has in-use time, the red pen while it is still only waiting.
                if (operationRecord.Complete)
                    drawingSurface.DrawRectangle(graphics, BorderPen, timeLineItemRectangle);
                else if (operationRecord.TimeInUse > 0)
                    drawingSurface.DrawRectangle(graphics, mInUseFramePen, timeLineItemRectangle);
                else
                    drawingSurface.DrawRectangle(graphics, mWaitingFramePen, timeLineItemRectangle);

                // Selection and focus rectangles are only collected into the caller's lists;
                // nothing is drawn for them here.
                if (selected)
                {
                    DoubleRectangle selectionRectangle = timeLineItemRectangle;
                    selectionRectangle.Inflate(-1, -1);
                    selectionRectangles.Add(selectionRectangle);
                }
                if (focused)
                {
                    // The focus rectangle is first reduced to the view's scale and then grown by
                    // 1, while the selection rectangle stays in item coordinates and is shrunk by
                    // 1.
                    DoubleRectangle debugBreakRectangle = ReduceRectangleToScaleOfViewRectangle(timeLineItemRectangle);
                    debugBreakRectangle.Inflate(1, 1);
                    focusRectangles.Add(debugBreakRectangle);
                }
            }
        }

        protected override void Draw(Graphics graphics)
        {
            // Pens are created for each paint and disposed after base.Draw returns, because
            // DrawTimelineItem reads them during that call.
            mWaitingFramePen = new Pen(Color.Red);
            mInUseFramePen = new Pen(Color.Blue);

            base.Draw(graphics);

            mWaitingFramePen.Dispose();
            mInUseFramePen.Dispose();
        }

        #endregion
    }
}
