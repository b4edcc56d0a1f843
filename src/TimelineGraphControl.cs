using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.TSUtils;
using NationalInstruments.TestStand.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	[DesignTimeVisible(false)]
	internal abstract partial class TimelineGraphControl : ProfilerBaseControl
	{
		#region Members

		/// <summary>
		/// The number of pixels we need on the right edge when displaying the axis.
		/// </summary>
		private int TimelineExtraWidthForLastAxisLabel = 40;

		private const double cDefaultPixelsPerSecond = 20;
		private double mPixelsPerSecond = cDefaultPixelsPerSecond;

		private ZoomModes mZoomMode = ZoomModes.FitToWindow;

		private const int cLegendHorizontalMargin = 3;
		private const int cTimelineItemAreaHorizontalMargin = 1;
		private const int cVerticalRowMargin = 3;
		protected const int cTextMargin = 2;

		private int mLegendWidth;
		private int mLegendTextWidth;
		private int mRowHeight;

		/// <summary>
		/// The Rectangle (in document/unscrolled DrawingSurface client coordinates) that is currently 
		/// being displayed in the DrawingSurface client area.
		/// </summary>
		private DoubleRectangle mViewRectangle = new DoubleRectangle(0, 0, 0, 0);

		/// <summary>
		/// The size (in document coordinates) of the area over which we can scroll.
		/// 
		/// This is not necessarily the same size as the DrawingSurface client area.
		/// In particular, if the DrawingSurface client area is taller than the 
		/// document size then we're not allowed vertically scroll.
		/// </summary>
		private DoubleSize mDocumentSize;

		// All rectangles are in document coordinates

		private TSToolTip mToolTip;

		/// <summary>
		/// This is our top-left corner legend area, which contains the row headers.
		/// 
		/// Some of its width might be eaten away by a vertical scrollbar,
		/// but we ignore that and always draw this legend across the whole w
		/// width of the DrawingSurface.
		/// </summary>
		private DoubleRectangle mLegendRectangle;

		/// <summary>
		/// A fixed, very large integer range for both scrollbars, so thumb positions keep fine
		/// resolution even when the document is far wider than the screen; pixel offsets are mapped
		/// onto this range as fractions.
		/// </summary>
		private const int cScrollRange = 2000000000;

		private const int cMaxClipboardMemory = 50000000; // for copying to clipboard as a bitmap


		protected System.Drawing.Brush TextBrush;
		protected System.Drawing.Brush SelectedTextBrush;
		protected System.Drawing.Brush HoverTextBrush;
		protected System.Drawing.Brush SelectedHoverTextBrush;
		protected System.Drawing.Brush SelectionBrush;
		protected System.Drawing.Pen BorderPen;
		protected System.Drawing.Pen FocusPen;
		protected System.Drawing.Pen RuleLinesPen;

		private DoubleRectangle[] mRowGroupRectangles = new DoubleRectangle[0];

		protected DoubleRectangle[] TimelineItemRectangles = new DoubleRectangle[0];

		protected Color?[] TimelineRectangleColors = new Color?[0];

		public delegate double PreZoomChange(double oldZoom, double newZoom);
		public PreZoomChange NotifyPreZoomChange;

		private DoublePoint? mDragSelectStartLocation;

		/// <summary>
		/// Remembers what timeline region (if any) and what row or row group (if any)
		///   the user clicked. 
		/// </summary>
		private ListSelection mClickedSelection;
		/// <summary>
		/// The timeline item index or row group index in mClickedSelection.
		/// Should be -1 if mClickedSelection is null.
		/// </summary>
		private int mClickedItemIndex = -1;

		private bool mIsMouseDown;
		private bool mHoverEnabled = true;

		private DoubleRectangle? mDragRectangle;
		private List<int> mSelectionAtStartOfDrag;

		protected int TimelineItemHoverIndex = -1;
		protected int RowGroupHoverIndex = -1;
		private double mTimelineItemHoverStartTime;
		private double mRowGroupHoverStartTime;

		private enum SelectionAction
		{
			None,
			Clear,
			ToggleSingleItem,
			SelectSingleItem
		}

		#endregion

		protected abstract ListSelection RowGroupSelection { get; }
		protected abstract double TimelineDuration { get; }
		protected abstract double TimelineStartTime { get; }
		protected abstract int NumberOfRows { get; }
		protected abstract int NumberOfRowGroups { get; }
		protected abstract string GetRowGroupText(int rowGroupIndex);
		protected abstract int GetNumberOfSubRows(int rowIndex);
		protected abstract int NumberOfTimelineItems { get; }
		public abstract ListSelection TimelineItemSelection { get; }
		protected abstract int[] GetTimelineItemRowGroups();
		protected abstract int GetTimelineItemSubRowOffset(int timelineItemIndex);
		protected abstract double GetTimelineItemDuration(int timelineItemIndex);
		protected abstract double GetTimelineItemStartTime(int timelineItemIndex);
		protected abstract Color? GetTimelineItemColor(int timelineItemIndex);
		protected abstract string GetTimelineItemText(int timeLineItemIndex, bool forToolTip);
		protected abstract void DrawTimelineItem(
			Graphics graphics,
			int timeLineItemIndex,
			DoubleRectangle timeLineItemRectangle,
			bool selected,
			bool focused,
			bool hovered,
			List<DoubleRectangle> focusRectangles,
			List<DoubleRectangle> selectionRectangles);

		protected TimelineGraphControl()
		{
			mComponents = new System.ComponentModel.Container();

			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
			vScrollBar.Maximum = cScrollRange;
			hScrollBar.Maximum = cScrollRange;
			drawingSurface.Paint += PaintGraph;
			drawingSurface.MouseMove += HandleMouseMove;
			drawingSurface.MouseDown += HandleMouseDown;
			drawingSurface.MouseUp += HandleMouseUp;
			this.MouseWheel += TimelineGraphControl_MouseWheel;

			mToolTip = new TSToolTip(drawingSurface, mComponents, QueryHasToolTip);
			mToolTip.HorizTextPadding = 2;
			mToolTip.TopTextPadding = 2;
			mToolTip.BottomTextPadding = 2;

			this.SizeChanged += HandleSizeChanged;

		    drawingSurface.OnWMKeyDown += HandleKeyDown;
		}

		/// <summary>
		/// When invisible graphs are not updated, the data is rebuilt on becoming visible and the
		/// large arrays are dropped on hiding.
		/// </summary>
		private void TimelineGraphControl_VisibleChanged(object sender, EventArgs e)
		{
			if (this.Disposing)
			{
				return;
			}
			if (DoNotUpdateInvisibleGraphs)
			{
				if (this.Visible)
				{
					// Update when we become visible.
					ProfilerUpdate(UpdateFlags.AllDataChanged);
				}
				else
				{
					// We need to free up memory if we don't update when not visible
					ClearLargeDataItems();
				}
			}
		}

		public bool DoNotUpdateInvisibleGraphs = true;

		public delegate void ZoomWheelMoved(int zoomIn);
		public ZoomWheelMoved NotifyZoomWheel;

		public Action NotifyZoomChanged;

		public delegate void PostMouseUp(object sender, MouseEventArgs mouseEventArgs);
		public PostMouseUp NotifyPostMouseUp;

		private void TimelineGraphControl_MouseWheel(object sender, MouseEventArgs e)
		{
			// With Ctrl held, the wheel is passed to the zoom subscriber instead of scrolling.
			if ((Win32.GetKeyState((int)Win32.VirtualKeyStates.VK_CONTROL) & 0x8000) != 0)
			{
				if (NotifyZoomWheel != null)
				{
					NotifyZoomWheel(e.Delta);
				}
			}
			else
			{
				// Each wheel notch scrolls the configured number of rows. For example, 3 lines
				// with a 22 pixel row pitch and one 120-unit notch scrolls 66 pixels.
				int dy = (mRowHeight + 2 * cVerticalRowMargin) * SystemInformation.MouseWheelScrollLines * e.Delta / SystemInformation.MouseWheelScrollDelta;
				ScrollPosition = new DoublePoint(ScrollPosition.X, ScrollPosition.Y - dy);
			}
		}

		#region Row Group Numbering

		protected virtual int GetRowGroupDataIndex(int rowGroupDisplayIndex)
		{
			return rowGroupDisplayIndex;
		}

		protected virtual int GetRowGroupDisplayIndex(int rowGroupIndex)
		{
			return rowGroupIndex;
		}

		#endregion

		protected override void OnNotifyConnect(ProfilerComponent ProfilerComponent)
		{
			this.VisibleChanged += TimelineGraphControl_VisibleChanged;
			ProfilerComponent.UpdateCallback += ProfilerUpdate;
			TimelineItemSelection.SelectionOrFocusChanged += HandleTimelineItemSelectionChanged;
			RowGroupSelection.SelectionOrFocusChanged += HandleRowGroupSelectionChanged;
			IEditMenu = new GraphControlMenuItemFunctionality(this, this.HelpTopicId);
		}

		#region Methods for Copy to Clipboard

		/// <summary>
		/// Creates an image of the entire document size, overriding any zoom the user has set manually.
		/// </summary>
		/// <returns>
		/// The graph image. May return null if the image size is not yet known, because <see cref="UpdateGraphSize"/>
		/// has not yet been run yet.
		/// </returns>
		public Bitmap GetGraphImage()
		{
			if (this.DocumentSize.Width <= 0 || this.DocumentSize.Height <= 0)
			{
				return null;
			}

			DoublePoint savedScrollPosition = ScrollPosition;
			double savedZoomFactor = ZoomPercent;

			// Try to export at 10,000 pixels wide, though the image might end up bigger than that if the height is large.
			const double cTryWidth = 10000;
			double widthScaleFactor = cTryWidth / DocumentSize.Width;
			ZoomPercent = ZoomPercent * widthScaleFactor;

			DoubleRectangle imageSize = new DoubleRectangle(new DoublePoint(0, 0), DocumentSize);

			double scaleFactorWidth = 1.0;
			double scaleFactorHeight = 1.0;
			const double maxPixels = 12500000;
			int dim = (int)Math.Sqrt(maxPixels);

			// For example, a 10000 by 5000 document has 50 million pixels, over the 12.5 million
			// cap. maxWidth = max(2500, 3535) = 3535, so the width scale is 0.3535; that gives
			// about 17.7 million pixels, still too many. maxHeight = max(3535, 3535) = 3535, so
			// the height scale is 0.707.
			if (imageSize.Width * imageSize.Height > maxPixels)
			{
				// image is too big for a .Net bitmap - let's scale it
				int maxWidth = (int)Math.Max(maxPixels / imageSize.Height, dim);

				if (imageSize.Width > maxWidth)
				{
					// user has a really tall flow window - we need to compress the horizontal direction
					scaleFactorWidth = maxWidth / (double)imageSize.Width;
				}

				if (scaleFactorWidth * (double)imageSize.Width * (double)imageSize.Height > maxPixels)
				{
					// zoom is so tight that even after scaling width we are still too tall; scale height too
					int maxHeight = Math.Max((int)(maxPixels / (scaleFactorWidth * imageSize.Width)), dim);

					if (imageSize.Height > maxHeight)
					{
						// user has a really wide flow window - we need to compress the vertical direction too
						scaleFactorHeight = maxHeight / (double)imageSize.Height;
					}
				}
			}

			imageSize.Width = (int)(imageSize.Width * scaleFactorWidth + 0.5);
			imageSize.Height = (int)(imageSize.Height * scaleFactorHeight + 0.5);
			Graphics drawingSurfaceGraphics = drawingSurface.CreateGraphics();
			Bitmap image = new Bitmap((int)(imageSize.Width), (int)(imageSize.Height), drawingSurfaceGraphics);
			drawingSurfaceGraphics.Dispose();
			Graphics imageGraphics = Graphics.FromImage(image);
			imageGraphics.ScaleTransform((float)scaleFactorWidth, (float)scaleFactorHeight);

			// Setting the view rectangle to the whole document makes Draw clip to and translate
			// for the full document instead of the on-screen region; the restored ZoomPercent and
			// ScrollPosition rebuild the real view afterwards.
			mViewRectangle = new DoubleRectangle(new DoublePoint(0, 0), this.DocumentSize);
			System.Drawing.Brush drawingSurfaceBackgroundBrush = new SolidBrush(drawingSurface.BackColor);
			imageGraphics.FillRectangle(drawingSurfaceBackgroundBrush, mViewRectangle.ToRectangle());

			try
			{
				Draw(imageGraphics);
			}
			catch (Exception)
			{
				// Absorb exception. Returns partial image.
			}

			// Zoom is restored before the scroll position, because changing the zoom also moves
			// the scroll position.
			ZoomPercent = savedZoomFactor;
			ScrollPosition = savedScrollPosition;
			drawingSurfaceBackgroundBrush.Dispose();
			imageGraphics.Dispose();
			return image;
		}

		#endregion

		/// <summary>
		/// Returns a rectangle the size of the container, moved the least distance needed to hold
		/// the containee. When the containee is larger than the container along an axis, the move
		/// along that axis is limited so the container still overlaps the side it already covered.
		/// </summary>
		private static DoubleRectangle BestContainmentRect(DoubleRectangle container, DoubleRectangle containee)
		{
			if (container.Contains(containee))
			{
				return container;
			}

			DoubleRectangle result = container;

			// Moves left only when the containee sticks out on the left alone. The Min limits the
			// shift so the right edge does not pass the containee's right edge.
			if (containee.Left < container.Left)
			{
				if (containee.Right < container.Right)
				{
					// Make enough room to move left
					result.X = container.X - Math.Min(
						container.Left - containee.Left,
						container.Right - containee.Right);
				}
			}
			else if (containee.Right > container.Right)
			{
				if (containee.Left > container.Left)
				{
					// Make enough room to move right
					result.X = container.X + Math.Min(
						containee.Left - container.Left,
						containee.Right - container.Right);
				}
			}
			if (containee.Top < container.Top)
			{
				if (containee.Bottom < container.Bottom)
				{
					// Make enough room to move up
					result.Y = container.Y - Math.Min(
						container.Top - containee.Top,
						container.Bottom - containee.Bottom);
				}
			}
			else if (containee.Bottom > container.Bottom)
			{
				if (containee.Top > container.Top)
				{
					// Make enough room to move down
					result.Y = container.Y + Math.Min(
						containee.Top - container.Top,
						containee.Bottom - container.Bottom);
				}
			}
			return result;
		}

		/// <summary>
		/// Calculates the bounding rectangle of all selected and focused records.
		/// </summary>
		/// <returns>
		/// The total bounding rectangle. May be empty if there are no selected or focused records.
		/// </returns>
		private DoubleRectangle UpdateSelectionAndFocusBounds()
		{
			DoubleRectangle selectionBounds = DoubleRectangle.Empty;

			List<int> selectedIndices = TimelineItemSelection.SelectionIndices;

			int focusIndex = TimelineItemSelection.FocusIndex;
			foreach (int operationIndex in selectedIndices)
			{
				if (selectionBounds.IsEmpty)
				{
					selectionBounds = TimelineItemRectangles[operationIndex];
				}
				else
				{
					selectionBounds = DoubleRectangle.Union(selectionBounds, TimelineItemRectangles[operationIndex]);
				}
			}
			if (focusIndex >= 0)
			{
				if (selectionBounds.IsEmpty)
				{
					selectionBounds = TimelineItemRectangles[focusIndex];
				}
				else
				{
					selectionBounds = DoubleRectangle.Union(selectionBounds, TimelineItemRectangles[focusIndex]);
				}
			}

			return selectionBounds;
		}

		private bool mDeferredScrollToSelectionWhileMouseDown;

		/// <summary>
		/// Scrolls the control to a position that allows the entire current selection to be seen.
		/// </summary>
		private void ScrollToSelection(bool centerContainedSelection)
		{
			if (mIsMouseDown)
			{
				mDeferredScrollToSelectionWhileMouseDown = true;
			}
			else
			{
				DoubleRectangle selectionBounds = UpdateSelectionAndFocusBounds();

				if (!selectionBounds.IsEmpty)
				{
					// Display a slight margin around the selection if possible.
					selectionBounds.Inflate(4, 4);
				}

				if (selectionBounds.IsEmpty == false)
				{
					// Try to scroll only as much as necessary to have the entire
					// selection bounding rectangle appear in the view rectangle.
					DoubleRectangle bestRectangle = BestContainmentRect(ViewRectangle, selectionBounds);

					// Special case for centering.
					if (centerContainedSelection)
					{
						// With centring requested, any spare width is split evenly on both sides
						// of the selection. For example, a 600 pixel view around a 200 pixel
						// selection starts 200 pixels to its left.
						double extraWidth = bestRectangle.Width - selectionBounds.Width;
						if (extraWidth > 0)
						{
							bestRectangle.X = selectionBounds.X - extraWidth / 2.0;
						}
					}

					ScrollPosition = bestRectangle.Location;
				}
			}
		}

		private void HandleTimelineItemSelectionChanged()
		{
			if (this.Visible || !DoNotUpdateInvisibleGraphs)
			{
				if (!this.ProfilerComponent.DataListsChanging && !DragSelectionInProgress)
				{
					ScrollToSelection(false);
				}
			}
		}

		private bool mDeferredScrollToRowGroupSelectionWhileMouseDown;

		private void ScrollToRowGroupSelection()
		{
			if (mIsMouseDown)
			{
				mDeferredScrollToRowGroupSelectionWhileMouseDown = true;
			}
			else
			{
				DoubleRectangle selectionAndFocusBounds = DoubleRectangle.Empty;

				List<int> selectedIndices = RowGroupSelection.SelectionIndices;

				int focusIndex = RowGroupSelection.FocusIndex;
				foreach (int selectedRowGroup in selectedIndices)
				{
					var displayIndex = GetRowGroupDisplayIndex(selectedRowGroup);
					if (selectionAndFocusBounds.IsEmpty)
					{
						selectionAndFocusBounds = mRowGroupRectangles[displayIndex];
					}
					else
					{
						selectionAndFocusBounds = DoubleRectangle.Union(selectionAndFocusBounds, mRowGroupRectangles[displayIndex]);
					}
				}
				if (focusIndex >= 0)
				{
					var displayIndex = GetRowGroupDisplayIndex(focusIndex);
					if (selectionAndFocusBounds.IsEmpty)
					{
						selectionAndFocusBounds = mRowGroupRectangles[displayIndex];
					}
					else
					{
						selectionAndFocusBounds = DoubleRectangle.Union(selectionAndFocusBounds, mRowGroupRectangles[displayIndex]);
					}
				}

				if (selectionAndFocusBounds.IsEmpty == false)
				{
					// Scroll only as much as necessary to have the entire
					// selection bounding rectangle appear in the view rectangle.
					DoubleRectangle bestRectangle = BestContainmentRect(ViewRectangle, selectionAndFocusBounds);
					ScrollPosition = bestRectangle.Location;
				}
			}
		}

		private void HandleRowGroupSelectionChanged()
		{
			if (this.Visible || !DoNotUpdateInvisibleGraphs)
			{
				if (!this.ProfilerComponent.DataListsChanging && !DragSelectionInProgress)
				{
					ScrollToRowGroupSelection();
				}
			}
		}

		#region Object Model

		public double ZoomPercent
		{
			get
			{
				return 100.0 * mPixelsPerSecond / cDefaultPixelsPerSecond;
			}
			set
			{
				if (NotifyPreZoomChange != null)
				{
					// The subscriber may adjust or limit the requested zoom before it is applied.
					value = NotifyPreZoomChange(this.ZoomPercent, value);
				}
				double newPixelsPerSecond = value / 100.0 * cDefaultPixelsPerSecond;
				// Zooming keeps the time under the mouse cursor fixed on screen, or the time at
				// the centre of the view when the cursor is outside it. The time is computed from
				// the old scale before mPixelsPerSecond changes, and the new scroll X then puts
				// that time back at the same client X.
				if (newPixelsPerSecond != mPixelsPerSecond)
				{
					DoublePoint mouseScreen = new DoublePoint(Cursor.Position);
					DoublePoint mouseClient = drawingSurface.PointToClient(mouseScreen);
					DoublePoint mouseGraph = mouseClient;
					mouseGraph.Offset(ViewRectangle.Location);

					double timeToAnchorZoomOn = 0;
					double clientXToAnchorZoom = 0;

					if (ViewRectangle.Contains(mouseGraph))
					{
						// For example, with a 100 pixel legend, the mouse at document X 600 and 20
						// pixels per second, the anchor is 25 s; after zooming to 40 pixels per
						// second, that time lies at document X 1100.
						timeToAnchorZoomOn = (mouseGraph.X - mLegendWidth) / mPixelsPerSecond;
						clientXToAnchorZoom = mouseClient.X;
					}
					else
					{
						timeToAnchorZoomOn = (ViewRectangle.X + ViewRectangle.Width / 2.0 - mLegendWidth) / mPixelsPerSecond;
						clientXToAnchorZoom = ViewRectangle.Width / 2.0;
					}

					mPixelsPerSecond = newPixelsPerSecond;

					if (EventAnalyzer != null)
					{
						// The graph size must be recomputed with the new scale before scrolling,
						// because scrolling clamps against DocumentSize.
						UpdateGraphSize();

						double newScrollX = mLegendWidth + timeToAnchorZoomOn * mPixelsPerSecond;
						ScrollPosition = new DoublePoint(
							newScrollX - clientXToAnchorZoom,
							ScrollPosition.Y);
					}

					if (NotifyZoomChanged != null)
					{
						NotifyZoomChanged();
					}
				}
			}
		}

		public void ZoomToSelection()
		{
			ZoomMode = ZoomModes.Manual;

			DoubleRectangle bounds = UpdateSelectionAndFocusBounds();
			double ratioNeededToFit;
			// A zero-width selection cannot be fitted, so the zoom is simply doubled.
			if (bounds.ActualWidth <= 0)
			{
				ratioNeededToFit = 2.0;     // If the item is as skinny as a line, then just zoom in by 2x
			}
			else
			{
				ratioNeededToFit = (double)mViewRectangle.Width / (double)bounds.ActualWidth;
				// Fits the selection into 98% of the view width, leaving a small gap at the edges.
				ratioNeededToFit *= 0.98;
			}

			ZoomPercent *= ratioNeededToFit;

			ScrollToSelection(true);
		}

		public ZoomModes ZoomMode
		{
			get
			{
				return mZoomMode;
			}
			set
			{
				if (mZoomMode != value)
				{
					mZoomMode = value;
					if (EventAnalyzer != null)
					{
						UpdateGraphSize();
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// In FitToWindow mode, sets the scale so the whole duration fills the width left after the
		/// legend, the last-label margin and the item margins. For example, an 800 pixel client, a
		/// 100 pixel legend, a 40 pixel label margin, 2 margin pixels and 1 spare pixel leave 657
		/// pixels; over 10 s that is 65.7 pixels per second.
		/// </summary>
		private void UpdateZoom(bool verticalScrollbarRequired)
		{
			if ((ZoomMode == ZoomModes.FitToWindow) && (TimelineDuration > 0))
			{
				int requiredWidth = ClientRectangle.Width - mLegendWidth - TimelineExtraWidthForLastAxisLabel - 2 * cTimelineItemAreaHorizontalMargin - 1;
				if (verticalScrollbarRequired)
				{
					// To make sure we don't get a "double scrollbar", subtract the scrollbar that we will temporarily show
					// for the purpose of UpdateZoom().
					requiredWidth -= vScrollBar.Width;
				}
				// Keeps the scale positive when the window is narrower than the legend and
				// margins.
				if (requiredWidth < 1)
				{
					requiredWidth = 1;
				}

				double newPixelsPerSecond = requiredWidth / (double)TimelineDuration;

				if (newPixelsPerSecond != mPixelsPerSecond)
				{
					double newZoomPercent = newPixelsPerSecond * 100 / cDefaultPixelsPerSecond;
					if (NotifyPreZoomChange != null)
					{
						newZoomPercent = NotifyPreZoomChange(this.ZoomPercent, newZoomPercent);
						newPixelsPerSecond = newZoomPercent / 100.0 * cDefaultPixelsPerSecond;
					}

					mPixelsPerSecond = newPixelsPerSecond;

					if (NotifyZoomChanged != null)
					{
						NotifyZoomChanged();
					}
				}
			}
		}

		private void UpdateLegendWidth(Graphics graphics)
		{
			int maxRowTextWidth = 0;
			int numberOfRowGroups = this.NumberOfRowGroups;
			for (int rowGroupIndex = 0; rowGroupIndex < numberOfRowGroups; ++rowGroupIndex)
			{
				string rowGroupText = GetRowGroupText(rowGroupIndex);
				int rowTextWidth = (int)(graphics.MeasureString(rowGroupText, this.Font).Width + 1);
				maxRowTextWidth = Math.Max(maxRowTextWidth, rowTextWidth);
			}

			mLegendTextWidth = maxRowTextWidth;
			mLegendWidth = (int)mLegendTextWidth
				+ 2 * cLegendHorizontalMargin   // left and right margin
				+ 2 * cTextMargin;              // text margins
		}

		/// <summary>
		/// Order matters. The row height and legend width must be known before the zoom is fitted.
		/// The zoom must be known before the canvas width is computed. The document size must exist
		/// before the view rectangle and scrollbars are updated, and the item rectangles are built
		/// last from all of these.
		/// </summary>
		private void UpdateGraphSize()
		{
			double requiredCanvasHeight = 0;
			double requiredCanvasWidth = 0;

			int numberOfRows = this.NumberOfRows;

			using (Graphics graphics = this.CreateGraphics())
			{
				// Row height is taken from a sample string measured in the current font, plus the
				// text margins on both sides.
				mRowHeight = (int)(graphics.MeasureString("ABCXYZ", this.Font).Height + 0.5) + 2 * cTextMargin;

				UpdateLegendWidth(graphics);

				// Add a fixed amount of height to show the time axis.
				requiredCanvasHeight = TimeAxisHeight + numberOfRows * (mRowHeight + 2 * cVerticalRowMargin);

				// The vertical scrollbar is predicted from the height alone, so the fitted zoom
				// can leave room for it before the view rectangle is laid out.
				bool verticalScrollbarRequired = requiredCanvasHeight > this.ClientRectangle.Height;
				UpdateZoom(verticalScrollbarRequired);

				// We need to calculate this in order to calculate the document size, which we need to determine
				// whether the scroll bar is required (which we need during mouse wheel handling)
				UpdateTimelineExtraWidthForLastAxisLabel(graphics);
			}

			// For example, 10 s at 20 pixels per second with a 100 pixel legend gives 200 + 100 +
			// 2 = 302 pixels, plus the last-label margin.
			requiredCanvasWidth = TimelineDuration * mPixelsPerSecond + mLegendWidth + 2 * cTimelineItemAreaHorizontalMargin;

			// Make room for the last time label on the end.
			requiredCanvasWidth += TimelineExtraWidthForLastAxisLabel;

			mDocumentSize = new DoubleSize(requiredCanvasWidth, requiredCanvasHeight);

			UpdateViewRectangleSizeAndScrollbars();
			UpdateRectangles();
			InvalidateControl();
		}

		public DoubleSize DocumentSize
		{
			get
			{
				return mDocumentSize;
			}
		}
		private DoubleRectangle ViewRectangle
		{
			get
			{
				return mViewRectangle;
			}
		}

		/// <summary>
		/// This is the top left corner of the view area rectangle.
		/// Do not set the X and Y members of the returned value.
		/// </summary>
		private DoublePoint ScrollPosition
		{
			get
			{
				return mViewRectangle.Location;
			}
			// Only acts on a real change, which is what stops the recursion between this setter
			// and UpdateViewRectangleSizeAndScrollbars.
			set
			{
				if (value != ScrollPosition)
				{
					SetScrollPositionNoThumbs(value);
					UpdateScrollbarThumbs();
				}
			}
		}

		/// <summary>
		/// Sets the scroliing area according to percentage of the document size occupied by each scrolling axis.
		/// </summary>
		private void UpdateScrollbarThumbs()
		{
			double excessVerticalDataArea = DocumentSize.Height - ViewRectangle.Height;
			// The thumb can only travel from 0 to Maximum minus LargeChange, so the position is
			// mapped onto that reduced range; for example Y = 300 with 600 pixels of excess puts
			// the thumb at half of that range.
			int possibleVerticalRange = cScrollRange - vScrollBar.LargeChange;
			if ((excessVerticalDataArea > 0) && (possibleVerticalRange > 0))
			{
				vScrollBar.Value = (int)((ViewRectangle.Y / excessVerticalDataArea) * (double)possibleVerticalRange);
			}

			double excessHorizontalDataArea = DocumentSize.Width - ViewRectangle.Width;
			int possibleHorizontalRange = cScrollRange - hScrollBar.LargeChange;
			if ((excessHorizontalDataArea > 0) && (possibleHorizontalRange > 0))
			{
				hScrollBar.Value = (int)((ViewRectangle.X / excessHorizontalDataArea) * (double)possibleHorizontalRange);
			}
		}

		/// <summary>
		/// Use the ScrollPosition property, not this member function,
		/// unless updating the scrollbar thumb positions is not wanted.
		/// </summary>
		private void SetScrollPositionNoThumbs(DoublePoint position)
		{
			mViewRectangle.Location = position;
			UpdateViewRectangleSizeAndScrollbars();
			InvalidateControl();
		}

		/// <summary>
		/// Decides whether each scrollbar is needed. Showing one bar shrinks the other dimension of
		/// the view, which can make the second bar necessary, so each check is repeated with the
		/// reduced size. The position is then clamped so the view never runs past the document or
		/// below zero.
		/// </summary>
		private void UpdateViewRectangleSizeAndScrollbars()
		{
			bool vscroll = (this.ClientRectangle.Height < DocumentSize.Height);
			bool hscroll = (this.ClientRectangle.Width < DocumentSize.Width);

			mViewRectangle.Width = this.ClientRectangle.Width;
			if (vscroll)
			{
				mViewRectangle.Width -= vScrollBar.Width;

				if (!hscroll && (mViewRectangle.Width < DocumentSize.Width))
				{
					// We now need the horizontal bar, which was previously not needed.
					hscroll = true;

					// Remake sure there is room for the horizontal scroll bar
					mViewRectangle.Height -= hScrollBar.Height;
				}
			}
			// Height is reset from the client area here, so any reduction made in the vertical
			// branch above is overwritten; only the horizontal branch below sets the final height.
			mViewRectangle.Height = this.ClientRectangle.Height;
			if (hscroll)
			{
				mViewRectangle.Height -= hScrollBar.Height;

				if (!vscroll && (mViewRectangle.Height < DocumentSize.Height))
				{
					// We now need the vertical bar, which was previously not needed.
					vscroll = true;

					// Make sure there is room for the vertical scroll bar
					mViewRectangle.Width -= vScrollBar.Width;
				}
			}

			// Update scrollbars based on final decisions.
			if (vscroll)
			{
				double viewportFractionOfWholePage = (double)mViewRectangle.Height / (double)DocumentSize.Height;
				if (DocumentSize.Height - mViewRectangle.Height > 0)
				{
					// LargeChange equals the visible fraction of the scroll range. For example, a
					// 400 pixel view of a 1000 pixel document gives 0.4 * 2000000000 = 800000000;
					// SmallChange is one thirtieth of that, and at least 1.
					vScrollBar.LargeChange = (int)(viewportFractionOfWholePage * cScrollRange + 0.5);
					vScrollBar.SmallChange = Math.Max(1, vScrollBar.LargeChange / 30);
				}
				else
				{
					vscroll = false;
				}
			}
			if (hscroll)
			{
				double viewportFractionOfWholePage = (double)mViewRectangle.Width / (double)DocumentSize.Width;
				if (DocumentSize.Width - mViewRectangle.Width > 0)
				{
					hScrollBar.LargeChange = Math.Max(1, (int)(viewportFractionOfWholePage * cScrollRange + 0.5));
					hScrollBar.SmallChange = Math.Max(1, hScrollBar.LargeChange / 30);
				}
				else
				{
					hscroll = false;
				}
			}

			hScrollBar.Visible = hscroll;
			vScrollBar.Visible = vscroll;

			// Clamp order matters: Min against the maximum offset comes first, then Max against 0,
			// so a document smaller than the view ends up at 0 rather than at a negative offset.
			DoublePoint newScrollPosition = new DoublePoint();
			newScrollPosition.X = Math.Max(
				Math.Min(
					ScrollPosition.X,
					DocumentSize.Width - ViewRectangle.Width),
				0);
			newScrollPosition.Y = Math.Max(
				Math.Min(
					ScrollPosition.Y,
					DocumentSize.Height - ViewRectangle.Height),
				0);
			// Setting ScrollPosition calls SetScrollPositionNoThumbs, which calls this method
			// again; the recursion ends because the setter does nothing once the clamped position
			// equals the current one.
			ScrollPosition = newScrollPosition;
		}

		#region Scrolling

		private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			double requiredDataHeight = DocumentSize.Height - ViewRectangle.Height;
			// When LargeChange has grown to the whole scroll range, the view already covers the
			// document and there is no usable thumb travel, so the position is left alone.
			if (vScrollBar.LargeChange < cScrollRange)
			{
				// Maps the thumb value linearly onto the excess height. For example, with a
				// document 1000 pixels tall and a 400 pixel view, a thumb halfway along its usable
				// range gives Y = 600 * 0.5 + 0.5 = 300.5.
				double scrollFraction = (double)e.NewValue / (cScrollRange - vScrollBar.LargeChange);
				SetScrollPositionNoThumbs(
					new DoublePoint(
						ScrollPosition.X,
						requiredDataHeight * scrollFraction + 0.5));
			}
			else
			{
				// No scroll bars due to no excess data. ViewRectangle = DocumentRectangle.
			}
		}

		private void hScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			double requiredDataWidth = DocumentSize.Width - ViewRectangle.Width;

			if (hScrollBar.LargeChange < cScrollRange)
			{
				// The keys pass the old value; the bar's own Scroll event under Mono carries none (-1)
				// and comes while the bar still holds the old value.
				int diff = e.NewValue - (e.OldValue >= 0 ? e.OldValue : hScrollBar.Value);
				if (diff != 0)
				{
					double range = cScrollRange - hScrollBar.LargeChange;
					// The horizontal bar moves by the relative change between old and new thumb
					// values rather than by absolute thumb position, so ScrollPosition.X is
					// adjusted incrementally; the sign of diff sets the direction after the
					// magnitude is taken with Math.Abs.
					double scrollFraction = diff / range;
					// For some reason, the hScrollBar uses a negative direction from my intuition. I have not
					// figured out why yet - scrolling right usually gives a negative value, scrolling left gives a positive value
					// this is especially noticeable when there is no waveform action yet - when there is waveform action, it
					// seems to be a little more unpredictable
					double scrollPositionDifference = Math.Abs(requiredDataWidth * scrollFraction);
					// Small steps are capped at 90% of the view width. For example, with a 600
					// pixel view a single arrow or wheel step moves at most 540 pixels, so some of
					// the previous screen always stays visible.
					if ((e.Type == ScrollEventType.SmallIncrement) || (e.Type == ScrollEventType.SmallDecrement))
					{
						// Don't allow small scrolls to 'traverse' more than 90% of a screenful. This allows horizontal
						// scrolls with the wheel+ctrl + keys left/right to not completely page through the data.
						double allowableValue = 0.9 * ViewRectangle.Width;
						scrollPositionDifference = Math.Min(scrollPositionDifference, allowableValue);
					}

					if (diff < 0)
					{
						scrollPositionDifference = -scrollPositionDifference;
					}
					if ((diff < 0) && (e.NewValue == 0) ||
						(diff > 0) && (e.NewValue >= range))
					{
						double newScrollPosition = (diff < 0) ? 0 : requiredDataWidth;
						SetScrollPositionNoThumbs(
							new DoublePoint(
								newScrollPosition,
								ScrollPosition.Y));
					}
					else
					{
						SetScrollPositionNoThumbs(
							new DoublePoint(
								ScrollPosition.X + scrollPositionDifference,
								ScrollPosition.Y));
					}
				}
			}
			else
			{
				// No scroll bars due to no excess data. ViewRectangle = DocumentRectangle.
			}
		}

		private void InvalidateControl()
		{
			drawingSurface.Invalidate();
		}

		private double AmountScrolledPastTheRightEdge()
		{
			return DocumentSize.Width - ViewRectangle.Right;
		}

		private bool IsScrolledToTheRight()
		{
			return (AmountScrolledPastTheRightEdge() <= 0);
		}

		private double AmountScrolledPastTheBottomEdge()
		{
			return DocumentSize.Height - ViewRectangle.Bottom;
		}

		private bool IsScrolledToTheBottom()
		{
			return (AmountScrolledPastTheBottomEdge() <= 0);
		}

		private void ScrollToRightEdge()
		{
			double amountToScroll = AmountScrolledPastTheRightEdge();
			if (amountToScroll > 0)
			{
				ScrollPosition = new DoublePoint(
					ScrollPosition.X + amountToScroll,
					ScrollPosition.Y);
			}
		}

		private void ScrollToBottomEdge()
		{
			double amountToScroll = AmountScrolledPastTheBottomEdge();
			if (amountToScroll > 0)
			{
				ScrollPosition = new DoublePoint(
					ScrollPosition.X,
					ScrollPosition.Y + amountToScroll);
			}
		}
		#endregion

		protected virtual void ProfilerUpdate(UpdateFlags updateFlags)
		{
			if (this.Visible || !DoNotUpdateInvisibleGraphs)
			{
				double currentTimestamp = ((IEngine)EngineSingleton.Engine).SecondsSinceStart;

				if (updateFlags != UpdateFlags.NoChange)
				{
					// The right and bottom edge states are read before resizing, so a view that
					// was following the growing end of the data keeps following it. In FitToWindow
					// mode the width already fits, so only the bottom is followed.
					bool scrolledToRightBeforeUpdate = IsScrolledToTheRight();
					bool scrolledToBottomBeforeUpdate = IsScrolledToTheBottom();

					DoublePoint scrollPositionBeforeUpdate = ScrollPosition;

					UpdateGraphSize();
					ScrollPosition = scrollPositionBeforeUpdate;

					if (scrolledToRightBeforeUpdate)
					{
						if (ZoomMode != ZoomModes.FitToWindow)
						{
							ScrollToRightEdge();
						}
					}
					if (scrolledToBottomBeforeUpdate)
					{
						ScrollToBottomEdge();
					}
					InvalidateControl();
				}

				// The hover state is rechecked on every update even without data changes, because
				// items can move under a still cursor.
				if (UpdateHoverIndices())
				{
					InvalidateControl();
				}
			}
		}

		#region Drawing

		private void DrawLegend(System.Drawing.Graphics graphics)
		{
			Color legendColor = DrawingSurface.BlendColor(Color.SeaGreen, 0.25, this.BackColor);
			Color legendHighlightColor = DrawingSurface.BlendColor(Color.SeaGreen, 0.60, this.BackColor);
			DoubleRectangle legendRectangle = mLegendRectangle;

			drawingSurface.FillRectangleWithGradient(graphics, legendRectangle, legendColor, legendHighlightColor);

			int numberOfRowGroups = this.NumberOfRowGroups;

			for (int rowGroupDataIndex = 0; rowGroupDataIndex < numberOfRowGroups; ++rowGroupDataIndex)
			{
				string rowGroupText = GetRowGroupText(rowGroupDataIndex);
				var displayIndex = GetRowGroupDisplayIndex(rowGroupDataIndex);
				DoubleRectangle rowArea = mRowGroupRectangles[displayIndex];
				// The rows span the full document width; removing the last-label margin keeps them
				// from extending under the trailing axis label.
				rowArea.Width -= TimelineExtraWidthForLastAxisLabel;
				if (rowArea.IntersectsWith(ViewRectangle))
				{
					// This is a hack to handle long operations.
					rowArea = ReduceRectangleToScaleOfViewRectangle(rowArea);
					// This must have been calculated ahead of time in UpdateRectangles
					DoubleRectangle legendTextRectangle = new DoubleRectangle(
						cLegendHorizontalMargin + cTextMargin,
						rowArea.Y + cVerticalRowMargin,
						mLegendTextWidth,
						mRowHeight);

					bool selected = RowGroupSelection.IsSelected(rowGroupDataIndex);
					bool focused = RowGroupSelection.FocusIndex == rowGroupDataIndex;
					bool hovered = (rowGroupDataIndex == RowGroupHoverIndex) && !DragSelectionInProgress;

					Brush textBrush;
					if (selected)
					{
						Color faintSelectionColor = DrawingSurface.BlendColor(legendColor, 0.4, SystemColors.Highlight);
						faintSelectionColor = DrawingSurface.BlendColor(faintSelectionColor, 0.6, this.drawingSurface.BackColor);

						if (hovered)
						{
							faintSelectionColor = DrawingSurface.DimColor(faintSelectionColor, 0.95);
						}
						drawingSurface.FillRectangleWithGradient(
							graphics,
							rowArea,
							faintSelectionColor,
							DrawingSurface.DimColor(faintSelectionColor, 0.7));
					}
					else if (hovered)
					{
						Color dimLegendColor = DrawingSurface.DimColor(legendColor, 0.95);
						Color dimBackColor = DrawingSurface.DimColor(drawingSurface.BackColor, 0.96);
						DoubleRectangle textArea = rowArea;
						textArea.Intersect(legendRectangle);
						DoubleRectangle restArea = rowArea;
						// When hovered, the part under the legend and the part over the timeline
						// get different gradients; restArea starts where the legend part ends.
						double overdraw = textArea.Right - restArea.X;
						if (overdraw > 0)
						{
							restArea.X += overdraw;
							restArea.Width -= overdraw;
						}
						drawingSurface.FillRectangleWithGradient(
							graphics,
							textArea,
							dimLegendColor,
							DrawingSurface.DimColor(dimLegendColor, 0.7));
						drawingSurface.FillRectangleWithGradient(
							graphics,
							restArea,
							dimBackColor,
							DrawingSurface.DimColor(dimBackColor, 0.92));
					}

					if (selected)
					{
						if (hovered)
						{
							textBrush = SelectedHoverTextBrush;
						}
						else
						{
							textBrush = SelectedTextBrush;
						}
					}
					else
					{
						if (hovered)
						{
							textBrush = HoverTextBrush;
						}
						else
						{
							textBrush = TextBrush;
						}
					}

					drawingSurface.DrawString(graphics, rowGroupText, this.Font, textBrush, legendTextRectangle);
					drawingSurface.DrawRectangle(graphics, BorderPen, rowArea);


					// Selection and Focus for Legend

					if (focused)
					{
						DoubleRectangle focusRectangle = rowArea;
						focusRectangle.Inflate(-1, -1);
						drawingSurface.DrawRectangle(graphics, FocusPen, focusRectangle);
						focusRectangle.Inflate(-1, -1);
						drawingSurface.DrawRectangle(graphics, FocusPen, focusRectangle);
					}
				}
			}
			drawingSurface.DrawRectangle(graphics, BorderPen, legendRectangle);
		}

		/// <summary>
		/// Bug 510752 - This is a hack to handle long operations.
		/// </summary>
		/// <remarks>
		/// Sometimes operations are so long that the doubles that represent their coordinates
		/// and sizes are too big to safely fit into the many STL data structures.
		/// This method scales such operations down to more reasonable size based on the viewable area.
		/// </remarks>
		/// <param name="rectangle">The rectangle to scale if currently too big.</param>
		protected DoubleRectangle ReduceRectangleToScaleOfViewRectangle(DoubleRectangle rectangle)
		{
			DoubleRectangle buffer = ViewRectangle;
			buffer.Inflate(5000, 5000);

			// Just intersect them to get a good empirical endpoint.
			rectangle.Intersect(buffer);
			return rectangle;
		}

		/// <summary>
		/// This is called whenever the graph size changes for any reason.
		/// </summary>
		protected virtual void UpdateRectangles()
		{
			// Update legend area
			mLegendRectangle = new DoubleRectangle(
				0,
				0,
				mLegendWidth,
				Math.Max(this.DocumentSize.Height - this.TimeAxisHeight - 1, 0));

			UpdateRowGroupRectangles();
			UpdateTimelineItemRectangles();
		}

		/// <summary>
		/// The array is indexed by display position while the loop runs over data indices, so the
		/// two index mappings must be inverses of each other.
		/// </summary>
		private void UpdateRowGroupRectangles()
		{
			List<int> rowGroupTopSubRows = GetRowGroupSubRowOffsets();

			// Update row rectangles
			int numberOfRowGroups = this.NumberOfRowGroups;
			// do not update row rectangles for disposed dataset (bug 328968)
			if (numberOfRowGroups != mRowGroupRectangles.Length)
			{
				mRowGroupRectangles = new DoubleRectangle[numberOfRowGroups];
			}
			for (int rowGroupDataIndex = 0; rowGroupDataIndex < numberOfRowGroups; ++rowGroupDataIndex)
			{
				var displayIndex = GetRowGroupDisplayIndex(rowGroupDataIndex);
				mRowGroupRectangles[displayIndex] = GetRowGroupBounds(
					rowGroupTopSubRows[displayIndex],
					this.GetNumberOfSubRows(rowGroupDataIndex),
					false);
			}
		}

		/// <summary>
		/// Sub-row offsets are cumulative and in display order. For example, groups with 2, 1 and 3
		/// sub-rows start at 0, 2 and 3.
		/// </summary>
		private List<int> GetRowGroupSubRowOffsets()
		{
			int numberOfRowGroups = this.NumberOfRowGroups;

			List<int> rowGroupTopSubRows = new System.Collections.Generic.List<int>();
			int currentRowTop = 0;
			for (int rowDataIndex = 0; rowDataIndex < numberOfRowGroups; ++rowDataIndex)
			{
				rowGroupTopSubRows.Add(currentRowTop);
				currentRowTop += this.GetNumberOfSubRows(GetRowGroupDataIndex(rowDataIndex));
			}
			return rowGroupTopSubRows;
		}

		/// <summary>
		/// Each item sits in its group's sub-row plus its own offset. X is its start relative to
		/// the timeline start, scaled and shifted past the legend. The width is at least 1 pixel so
		/// very short items still show, while ActualWidth keeps the exact value.
		/// </summary>
		private void UpdateTimelineItemRectangles()
		{
			int numberOfTimelineItems = this.NumberOfTimelineItems;

			// do not recreate timeline item rectangles for disposed dataset (bug 328968)
			if (numberOfTimelineItems != TimelineItemRectangles.Length)
			{
				TimelineItemRectangles = new DoubleRectangle[numberOfTimelineItems];
			}
			TimelineRectangleColors = new Color?[numberOfTimelineItems];
			List<int> rowGroupTopSubRows = GetRowGroupSubRowOffsets();

			// Update activity rectangles
			int[] timelineItemRowGroups = GetTimelineItemRowGroups();
			double startTime = TimelineStartTime;
			for (int timelineItemIndex = 0; timelineItemIndex < numberOfTimelineItems; ++timelineItemIndex)
			{
				int rowGroupIndex = timelineItemRowGroups[timelineItemIndex];
				var displayIndex = GetRowGroupDisplayIndex(rowGroupIndex);
				int row = rowGroupTopSubRows[displayIndex] + GetTimelineItemSubRowOffset(timelineItemIndex);
				DoubleRectangle rectangle = GetRowGroupBounds(row, 1, true);
				rectangle.X = (GetTimelineItemStartTime(timelineItemIndex) - startTime) * mPixelsPerSecond;
				rectangle.ActualWidth = mPixelsPerSecond * GetTimelineItemDuration(timelineItemIndex);
				rectangle.Width = Math.Max(1, rectangle.ActualWidth);
				rectangle.Offset(mLegendWidth + 1, 0);
				TimelineItemRectangles[timelineItemIndex] = rectangle;
				TimelineRectangleColors[timelineItemIndex] = GetTimelineItemColor(timelineItemIndex);
			}
		}

		/// <summary>
		/// Each sub-row takes the row height plus a margin above and below. For example, a 16 pixel
		/// row with 3 pixel margins gives a 22 pixel pitch; item bounds drop those margins and are
		/// 16 pixels tall, starting 3 pixels down.
		/// </summary>
		private DoubleRectangle GetRowGroupBounds(int baseSubRow, int numOfSubRowsToEnclose, bool subtractVerticalRowMargin)
		{
			int yo = mRowHeight + 2 * cVerticalRowMargin;
			DoubleRectangle bounds = new DoubleRectangle();

			bounds.X = 0;
			bounds.Y = baseSubRow * yo;
			if (subtractVerticalRowMargin)
			{
				bounds.Y += cVerticalRowMargin;
			}
			bounds.Width = this.DocumentSize.Width;
			bounds.Height = yo * numOfSubRowsToEnclose;
			if (subtractVerticalRowMargin)
			{
				bounds.Height -= 2 * cVerticalRowMargin;
			}

			return bounds;
		}

		private void DrawTimeAxisLabel(
			System.Drawing.Graphics graphics,
			double time,
			double xCoordinate,
			double yCoordinate,
			OverlapCalculator<object> axisLabelOverlaper,
			bool addSecondsSuffix)
		{
			string labelText;
			if (this.EventAnalyzer.TimeUnits == TimeUnits.Seconds)
			{
				labelText = time.ToString("0.######");
			}
			else
			{
				labelText = (time * 1000.0).ToString("0.######");
			}
			if (addSecondsSuffix)
			{
				labelText = labelText + " " + this.EventAnalyzer.TimeUnitsDisplayString;
			}
			SizeF labelSizeF = graphics.MeasureString(labelText, this.Font);
			double labelWidth = labelSizeF.Width + 1; // let's give a little bit of extra space
			DoubleRectangle labelRectangle = new DoubleRectangle(
				xCoordinate - (labelWidth / 2.0),
				yCoordinate,
				labelWidth,
				(int)(labelSizeF.Height + 1));
			DoubleRectangle labelRectangleWithMargins = labelRectangle;
			labelRectangleWithMargins.Inflate(3, 0);

			// A label is drawn only if it is visible, lies within the document and does not
			// overlap a label already placed, including a 3 pixel margin on each side.
			if ((labelRectangle.IntersectsWith(ViewRectangle)) &&
				(labelRectangle.Right <= DocumentSize.Width) &&
				!axisLabelOverlaper.Overlaps(
					labelRectangleWithMargins.Left,
					labelRectangleWithMargins.Right))
			{
				drawingSurface.DrawString(graphics, labelText, this.Font, TextBrush, labelRectangle);
				axisLabelOverlaper.Add(null, labelRectangleWithMargins.Left, labelRectangleWithMargins.Right);
			}
		}

		/// <summary>
		/// Reserves half the width of the widest possible end label, sized from the integer digits
		/// of the duration plus 6 characters for fractional digits. The label is centred on the
		/// last tick, so half of it extends past the timeline end.
		/// </summary>
		private void UpdateTimelineExtraWidthForLastAxisLabel(Graphics graphics)
		{
			//// Time value text
			double durationInSeconds = this.EventAnalyzer.DurationInSeconds;
			if (this.EventAnalyzer.TimeUnits == TimeUnits.Milliseconds)
			{
				durationInSeconds = durationInSeconds * 1000.0;
			}
			int labelNumericWidthInChars = ((int)durationInSeconds).ToString().Length + 6; // +6 so we have enough room for some fractional digits
			string maximumLengthTimeLabel = String.Empty.PadLeft(labelNumericWidthInChars, '0') + ".";

			//// Time axis label measuring

			// There's always room for at least half of one end label, but when zoomed in
			// we need extra space because of a long last end time label
			this.TimelineExtraWidthForLastAxisLabel = (int)((graphics.MeasureString(maximumLengthTimeLabel + " " + this.EventAnalyzer.TimeUnitsDisplayString, this.Font).Width + 1) / 2 + 0.5);
		}

		/// <summary>
		/// Major ticks fall on powers of ten at least 250 pixels apart. For example, at 20 pixels
		/// per second the minimum is 12.5 s, so the major interval is 10 s and the minor interval
		/// is 1 s. Drawing starts at the major tick at or before the first visible time and stops
		/// at the end of the view or of the duration.
		/// </summary>
		private void CalculateTimeAxisDrawingInfo(out double t0PixelLocation, out double drawStartTime, out double drawEndTime, out double majorTickInterval, out double minorTickInterval)
		{
			double minimumMajorTickSizeInPixels = 250;          // mimimum separation of two labeled ticks in pixels
			double minimumMajorTickSizeInSeconds = minimumMajorTickSizeInPixels / (double)mPixelsPerSecond;
			majorTickInterval = Math.Pow(10.0, Math.Floor(Math.Log10(minimumMajorTickSizeInSeconds)));    // major ticks in nice round numbers (powers of 10)
			minorTickInterval = majorTickInterval / 10.0;                                     // minor tick interval is one tenth the major tick interval

			//Only draw start time label if user has not scrolled to hide it
			t0PixelLocation = (mLegendWidth + cTimelineItemAreaHorizontalMargin);  // pixel location of timeline seconds 0
			double FirstVisibleChartPixel = Math.Max(ViewRectangle.Left, t0PixelLocation);
			double numberOfVisibleSeconds = (ViewRectangle.Right - FirstVisibleChartPixel) / mPixelsPerSecond;
			double secondsBetweenZeroAndFirstVisible = (FirstVisibleChartPixel - t0PixelLocation) / mPixelsPerSecond;

			drawStartTime = Math.Floor(secondsBetweenZeroAndFirstVisible / majorTickInterval) * majorTickInterval;
			drawEndTime = Math.Min(
				secondsBetweenZeroAndFirstVisible + numberOfVisibleSeconds,
				this.EventAnalyzer.DurationInSeconds);
		}

		private int TimeAxisHeight
		{
			get
			{
				return mRowHeight * 2;
			}
		}

		/// <summary>
		/// The end labels and boundary ticks are drawn before the regular ticks, so the overlap
		/// calculator gives priority to the end time label over any label that would collide with
		/// it.
		/// </summary>
		private void DrawTimeAxis(Graphics graphics)
		{
			double timelineDuration = this.EventAnalyzer.DurationInSeconds;
			if (timelineDuration <= 0)
			{
				return; // avoid division by zero
			}

			// Calculate some settings based on zoom and scroll
			double majorTickInterval, minorTickInterval;
			double t0PixelLocation, drawStartTime, drawEndTime;

			CalculateTimeAxisDrawingInfo(out t0PixelLocation, out drawStartTime, out drawEndTime, out majorTickInterval, out minorTickInterval);

			// Pixel location of first visible tick
			double firstVisibleTickPixelLocation = drawStartTime;

			// tick locations are in seconds relative to this start time
			// tick positions are in pixels relative to document coordinates, where the node sequence scrolls (not the axis or legend area).

			double tickTopPixelLocation = DocumentSize.Height - TimeAxisHeight + 1;
			double majorTickTopPixelLocation = DocumentSize.Height - TimeAxisHeight + 1;
			double majorTickBottomPixelLocation = majorTickTopPixelLocation + 7;
			double majorLabelTopPixelLocation = majorTickTopPixelLocation + 11 + 3;
			double minorTickBottomPixelLocation = majorTickTopPixelLocation + 3;

			// Used for drawing tick labels so they don't overlap.
			OverlapCalculator<object> axisLabelOverlaper = new OverlapCalculator<object>();

			if (tickTopPixelLocation <= ViewRectangle.Bottom)     // don't bother drawing things out of view - do this check now because XMargin is constant
			{
				// Draw the end boundaries of the timeline with a wider tick column than the minor tick marks.
				// This is the left end boundary of the timeline.
				double leftEndPixelLocation = t0PixelLocation;

				// this is the right end of the timeline
				double rightEndPixelLocation = t0PixelLocation + timelineDuration * mPixelsPerSecond;

				DrawTimeAxisLabel(graphics, timelineDuration, rightEndPixelLocation, majorLabelTopPixelLocation, axisLabelOverlaper, true);

				DoubleRectangle leftTickRectangle = new DoubleRectangle(new DoublePoint(leftEndPixelLocation - 1, tickTopPixelLocation), new DoubleSize(3, 11));
				DoubleRectangle rightTickRectangle = new DoubleRectangle(new DoublePoint(rightEndPixelLocation - 1, tickTopPixelLocation), new DoubleSize(3, 11));

				// Draw backing behind widened ticks before ticks themselves to make them look widened.
				drawingSurface.FillRectangle(graphics, Brushes.LightGray, leftTickRectangle);
				drawingSurface.FillRectangle(graphics, Brushes.LightGray, rightTickRectangle);

				drawingSurface.FillRectangle(graphics, Brushes.Black, new DoubleRectangle(new DoublePoint(leftEndPixelLocation, tickTopPixelLocation), new DoubleSize(1, 11)));
				drawingSurface.FillRectangle(graphics, Brushes.Black, new DoubleRectangle(new DoublePoint(rightEndPixelLocation, tickTopPixelLocation), new DoubleSize(1, 11)));

				while (firstVisibleTickPixelLocation < drawEndTime)
				{
					double labelPixelLocation = t0PixelLocation + firstVisibleTickPixelLocation * mPixelsPerSecond;  // location of tick in pixels

					// Draw the major tick and its text if inside the visible region of the time axis (between zoom limits).
					// Note that there is no label drawn for the x = 0 tick; there is only a vertical tick line.
					if (labelPixelLocation > (double)leftTickRectangle.Right && labelPixelLocation < (double)rightTickRectangle.Left - 1)
					{
						drawingSurface.DrawLine(graphics, Pens.Black, new DoublePoint(labelPixelLocation, majorTickTopPixelLocation), new DoublePoint(labelPixelLocation, majorTickBottomPixelLocation));
					}

					DrawTimeAxisLabel(graphics, firstVisibleTickPixelLocation, labelPixelLocation, majorLabelTopPixelLocation, axisLabelOverlaper, false);

					// Draw minor ticks between the major ticks.
					for (int i = 0; i < 9; i++)
					{
						firstVisibleTickPixelLocation += minorTickInterval;
						if (firstVisibleTickPixelLocation < drawEndTime)
						{
							labelPixelLocation = t0PixelLocation + firstVisibleTickPixelLocation * mPixelsPerSecond;  // location of tick in pixels
							if (labelPixelLocation > (double)leftTickRectangle.Right && labelPixelLocation < (double)rightTickRectangle.Left - 1)
							{
								drawingSurface.DrawLine(graphics, Pens.Black, new DoublePoint(labelPixelLocation, majorTickTopPixelLocation), new DoublePoint(labelPixelLocation, minorTickBottomPixelLocation));
							}
						}
					}
					firstVisibleTickPixelLocation += minorTickInterval;
				}
			}
		}

		private void DrawContents(Graphics graphics)
		{
			DrawLegend(graphics);
			// Rule lines are drawn before the items, so the item bars are painted over them.
			DrawRuleLines(graphics, UpdateSelectionAndFocusBounds());
			DrawTimeAxis(graphics);

			DoubleRectangle viewRectangle = ViewRectangle;

			// Draw activities
			int numberOfTimelineItems = NumberOfTimelineItems;
			List<DoubleRectangle> focusRectangles = new List<DoubleRectangle>();
			List<DoubleRectangle> selectionRectangles = new List<DoubleRectangle>();
			for (int activityIndex = 0; activityIndex < numberOfTimelineItems; ++activityIndex)
			{
				bool focused = activityIndex == TimelineItemSelection.FocusIndex;
				bool selected = TimelineItemSelection.IsSelected(activityIndex);
				bool hovered = (activityIndex == TimelineItemHoverIndex) && !DragSelectionInProgress;

				DoubleRectangle timelineItemRectangle = TimelineItemRectangles[activityIndex];
				if ((timelineItemRectangle.Width > 0) &&
					(timelineItemRectangle.Height > 0) &&
					(viewRectangle.IntersectsWith(timelineItemRectangle)))
				{
					DrawTimelineItem(graphics, activityIndex, timelineItemRectangle, selected, focused, hovered, focusRectangles, selectionRectangles);
				}
			}
			// Selection and focus outlines are collected while the items are drawn and painted
			// after all items, so no later item covers them.
			foreach (DoubleRectangle selectionRect in selectionRectangles)
			{
				DrawSelection(graphics, selectionRect);
			}
			foreach (DoubleRectangle focusRect in focusRectangles)
			{
				DrawOperationFocus(graphics, focusRect);
			}
			if (DragSelectionInProgress)
			{
				DoubleRectangle outerDragRectangle = mDragRectangle.Value;
				DrawFocus(graphics, outerDragRectangle);
				outerDragRectangle.Inflate(-1, -1);
				DrawFocus(graphics, outerDragRectangle);
			}
		}

		protected virtual void DrawSelection(System.Drawing.Graphics graphics, DoubleRectangle rectangle)
		{
			drawingSurface.DrawRectangle(graphics, BorderPen, rectangle);
		}

		protected virtual void DrawFocus(System.Drawing.Graphics graphics, DoubleRectangle rectangle)
		{
			drawingSurface.DrawRectangle(graphics, FocusPen, rectangle);
		}

		protected virtual void DrawRuleLines(Graphics graphics, DoubleRectangle rectangle)
		{
			double screenTop = this.ViewRectangle.Top;
			double screenBottom = this.DocumentSize.Height - this.TimeAxisHeight;
			drawingSurface.DrawLine(
				graphics,
				RuleLinesPen,
				new DoublePoint(rectangle.Left, screenTop),
				new DoublePoint(rectangle.Left, screenBottom));
			drawingSurface.DrawLine(
				graphics,
				RuleLinesPen,
				new DoublePoint(rectangle.Right, screenTop),
				new DoublePoint(rectangle.Right, screenBottom));
		}

		protected virtual void DrawOperationFocus(System.Drawing.Graphics graphics, DoubleRectangle rectangle)
		{
			drawingSurface.DrawRectangle(graphics, FocusPen, rectangle);
			rectangle.Inflate(1, 1);
			drawingSurface.DrawRectangle(graphics, FocusPen, rectangle);
			rectangle.Inflate(1, 1);
			drawingSurface.DrawRectangle(graphics, FocusPen, rectangle);
		}

		/// <summary>
		/// The pens and brushes are created for each paint and disposed at the end. Subclasses may
		/// only use them inside DrawTimelineItem and the other drawing calls. An exception during
		/// drawing prints its message in the view instead of propagating from the paint handler.
		/// </summary>
		protected virtual void Draw(Graphics graphics)
		{
			try
			{
				if (EventAnalyzer != null)
				{
					if (GuardAgainstReentrancy)
					{
						return;
					}
					double currentTimestamp = ((IEngine)EngineSingleton.Engine).SecondsSinceStart;

					// Clips to the view and translates by the scroll offset, so all drawing below
					// uses document coordinates.
					drawingSurface.IntersectClip(graphics, ViewRectangle);
					drawingSurface.TranslateTransform(-ViewRectangle.X, -ViewRectangle.Y);

					Color textColor = Color.FromKnownColor(KnownColor.WindowText);
					Color selectedTextColor = Color.FromKnownColor(KnownColor.HighlightText);

					TextBrush = new SolidBrush(textColor);
					SelectedTextBrush = new SolidBrush(selectedTextColor);
					HoverTextBrush = new SolidBrush(DrawingSurface.BlendColor(Color.Blue, 0.5, textColor));
					SelectedHoverTextBrush = new SolidBrush(DrawingSurface.BlendColor(Color.DarkBlue, 0.2, selectedTextColor));
					SelectionBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight));
					BorderPen = new Pen(Color.Black);
					FocusPen = new Pen(Color.Black);
					FocusPen.DashStyle = DashStyle.Dot;
					RuleLinesPen = new Pen(Color.Gray);
					RuleLinesPen.DashStyle = DashStyle.DashDot;

					DrawContents(graphics);

					drawingSurface.ResetTransform();

					TextBrush.Dispose();
					SelectedTextBrush.Dispose();
					HoverTextBrush.Dispose();
					SelectedHoverTextBrush.Dispose();
					SelectionBrush.Dispose();
					BorderPen.Dispose();
					FocusPen.Dispose();
					RuleLinesPen.Dispose();
				}
			}
			catch (Exception e)
			{
				try
				{
					drawingSurface.DrawString(graphics, e.Message, this.Font, Brushes.Black, ViewRectangle);
				}
				catch
				{
					// ignore further problems
				}
			}
		}

		private void PaintGraph(object sender, PaintEventArgs e)
		{
			Draw(e.Graphics);
		}

		private void HandleSizeChanged(object sender, EventArgs e)
		{
			if (EventAnalyzer != null)
			{
				UpdateGraphSize();
			}
		}

		private void IdentifyClick(MouseButtons mouseButton)
		{
			//  Figure out if mouse selection region belongs to timeline items or row groups.
			mClickedSelection = null;
			mClickedItemIndex = FindTimelineItemAtPoint(new DoublePoint(Cursor.Position));
			if (mClickedItemIndex >= 0)
			{
				mClickedSelection = TimelineItemSelection;
			}
			else
			{
				mClickedItemIndex = FindRowGroupAtPoint(new DoublePoint(Cursor.Position));
				if (mClickedItemIndex >= 0)
				{
					mClickedSelection = RowGroupSelection;
				}
			}
		}

		/// <summary>
		/// Works out from the click kind and state the focus and selection change: whether the item
		/// was selected or focused, which button, press or release, and whether Ctrl or Shift was
		/// held. It runs on both press and release, and some changes happen only on release so that
		/// a press can still start a drag.
		/// </summary>
		private void UpdateSelectionForClick(MouseButtons mouseButton, bool isMouseDown)
		{
			bool clickedItemIsSelected = false;
			bool clickedItemIsFocused = false;
			bool clickedEmptySpace = true;
			if (mClickedSelection != null)
			{
				clickedItemIsSelected = mClickedSelection.IsSelected(mClickedItemIndex);
				clickedItemIsFocused = ((mClickedItemIndex >= 0) && (mClickedItemIndex == mClickedSelection.FocusIndex));
				clickedEmptySpace = false;
			}

			bool focus = false;
			SelectionAction selectionAction = SelectionAction.None;

			bool ctrlShift = (ModifierKeys & (Keys.Shift | Keys.Control)) != 0;

			if (clickedItemIsSelected && clickedItemIsFocused)
			{
				if ((mouseButton == MouseButtons.Left) && !isMouseDown)
				{
					// Clicking an already-selected item.
					if (ctrlShift)
					{
						selectionAction = SelectionAction.ToggleSingleItem;
					}
					else
					{
						selectionAction = SelectionAction.SelectSingleItem;
					}
				}
			}
			else if (clickedEmptySpace)
			{
				if (!isMouseDown && !ctrlShift)
				{
					selectionAction = SelectionAction.Clear;
				}
			}
			else if (clickedItemIsSelected)
			{
				if (mouseButton == MouseButtons.Left)
				{
					if (isMouseDown)
					{
						// Give focus to the selected item separately from selecting.
						focus = true;
					}
					else
					{
						if (ctrlShift)
						{
							selectionAction = SelectionAction.ToggleSingleItem;
						}
						else
						{
							selectionAction = SelectionAction.SelectSingleItem;
						}
					}
				}
				else if (mouseButton == MouseButtons.Right)
				{
					if (isMouseDown && !ctrlShift)
					{
						// Give focus to the selected item separately from selecting.
						// Don't change anything else if the shift or control keys are down.
						focus = true;
					}
				}
			}
			else if (clickedItemIsFocused)
			{
				// Focus on an unselected item but no selection
				if (mouseButton == MouseButtons.Left)
				{
					if (isMouseDown)
					{
						// Special case for selecting while an item has focus to make it easy to select a range of items.
						if (!ctrlShift)
						{
							selectionAction = SelectionAction.SelectSingleItem;
						}
					}
					else
					{
						if (ctrlShift)
						{
							selectionAction = SelectionAction.ToggleSingleItem;
						}
					}
				}
				else if (mouseButton == MouseButtons.Right)
				{
					if (isMouseDown)
					{
						if (!ctrlShift)
						{
							selectionAction = SelectionAction.SelectSingleItem;
						}
					}
				}
			}
			else
			{
				if (mouseButton == MouseButtons.Left)
				{
					if (isMouseDown)
					{
						// Select the item and give it focus
						focus = true;
						if (!ctrlShift)
						{
							selectionAction = SelectionAction.SelectSingleItem;
						}
					}
					else
					{
						if (ctrlShift)
						{
							// click to focus a nonselected but focused item, and then shift or control click nonselected to union the selection
							// and focus on the nonselected but focused item.
							selectionAction = SelectionAction.SelectSingleItem;
						}
					}
				}
				else if (mouseButton == MouseButtons.Right)
				{
					if (isMouseDown && !ctrlShift)
					{
						// Select the item over which the right-click was made
						selectionAction = SelectionAction.SelectSingleItem;

						// Focus on the item over which the right-click was made
						focus = true;
					}
				}
			}

			if (focus || selectionAction != SelectionAction.None)
			{
				// Make necessary selection changes to the graph corresponding to the row or activity the click was made in.
				bool selectionOrFocusChanged = false;
				if (mClickedSelection != null)
				{
					mClickedSelection.BeginChange();
				}

				// If focus is set, mClickedSelection is non-null, because every branch that sets
				// focus requires a clicked item.
				if (focus)
				{
					mClickedSelection.FocusIndex = mClickedItemIndex;
				}

				if (selectionAction == SelectionAction.Clear)
				{
					if (mClickedSelection != null)
					{
						selectionOrFocusChanged = (mClickedSelection.Count > 0);
						mClickedSelection.ClearSelection();
					}
					else
					{
						// Clicking empty space without Ctrl or Shift clears both the item and the
						// row group selections.
						selectionOrFocusChanged = (TimelineItemSelection.Count > 0) || (RowGroupSelection.Count > 0);
						TimelineItemSelection.ClearSelection();
						RowGroupSelection.ClearSelection();
					}
				}
				else if (selectionAction == SelectionAction.SelectSingleItem)
				{
					selectionOrFocusChanged = (mClickedSelection.Count != 1) || !mClickedSelection.IsSelected(mClickedItemIndex);
					if (selectionOrFocusChanged)
					{
						mClickedSelection.ClearSelection();
						mClickedSelection.SelectItem(mClickedItemIndex);
					}
				}
				else if (selectionAction == SelectionAction.ToggleSingleItem)
				{
					selectionOrFocusChanged = true;
					mClickedSelection.ToggleItemSelection(mClickedItemIndex);
				}

				// Without Ctrl or Shift, only one kind of selection may be active, so the other
				// kind is cleared and its deferred scroll is cancelled.
				if (selectionOrFocusChanged && !ctrlShift)
				{
					// ensure only a timeline item or a row group is selected at any given time
					if (mClickedSelection == TimelineItemSelection)
					{
						RowGroupSelection.ClearSelection();
						mDeferredScrollToRowGroupSelectionWhileMouseDown = false;

					}
					else
					{
						TimelineItemSelection.ClearSelection();
						mDeferredScrollToSelectionWhileMouseDown = false;
					}
				}

				if (mClickedSelection != null)
				{
					mClickedSelection.EndChange();
				}
			}
		}

		private void HandleMouseDown(object sender, MouseEventArgs e)
		{
			mIsMouseDown = true;
			IdentifyClick(e.Button);

			UpdateSelectionForClick(e.Button, true);

			// Only a left press outside a timeline item can start a drag selection. The drag
			// begins on the first mouse move away from the start point.
			if (e.Button == MouseButtons.Left
				&& mClickedSelection != TimelineItemSelection)
			{
				// Prepare for a drag-selection event. We can't initiate until the mouse actually moves.
				mDragSelectStartLocation = ScreenToGraph(new DoublePoint(Cursor.Position));
			}
		}

		private void UpdateDragSelection()
		{
			// Update the timeline item selection to match our drag rectangle.
			DoublePoint currentMouseLocation = ScreenToGraph(new DoublePoint(Cursor.Position));
			bool controlOrShiftIsDown = (ModifierKeys & (Keys.Shift | Keys.Control)) != 0;

			mDragRectangle = new DoubleRectangle(mDragSelectStartLocation.Value, currentMouseLocation);
			List<int> intersection = TimelineItemsThatIntersect(mDragRectangle.Value);

			List<int> selection;
			// With Ctrl or Shift, items inside the rectangle toggle against the selection held at
			// the start of the drag (a symmetric difference); without them, the rectangle replaces
			// the selection.
			if (controlOrShiftIsDown)
			{
				// Adjust the selection we began the drag with instead to select the new rectangle.
				IEnumerable<int> didnotChange = intersection.Intersect(mSelectionAtStartOfDrag);
				selection = mSelectionAtStartOfDrag
					.Union(intersection)
					.Except(didnotChange)
					.ToList();
			}
			else
			{
				// We are just reselecting the new drag rectangle.
				selection = intersection;
			}

			if (!System.Object.ReferenceEquals(selection, TimelineItemSelection.SelectionIndices))
			{
				TimelineItemSelection.BeginChange();
				TimelineItemSelection.SelectionIndices = selection;
				TimelineItemSelection.SetFocusToSelection();
				TimelineItemSelection.EndChange(false, false);
			}

			// Scroll the control around if the user is dragging out of the view area with the mouse.
			// Don't scroll on every mouse move event, just scroll to keep up with the mouse.
			DoubleRectangle viewRectWithRoomToMove = BestContainmentRect(ViewRectangle, new DoubleRectangle(currentMouseLocation, new DoubleSize(2, 2)));
			ScrollPosition = viewRectWithRoomToMove.Location;

			InvalidateControl();
		}

		private void HandleMouseUp(object sender, MouseEventArgs mouseEventArgs)
		{
			if (DragSelectionInProgress)
			{
				UpdateDragSelection();
			}
			else
			{
				UpdateSelectionForClick(mouseEventArgs.Button, false);
			}

			// All drag state is reset before the deferred scrolls run, because mIsMouseDown must
			// be false for them to scroll rather than defer again.
			drawingSurface.Capture = false;
			autoScrollTimer.Enabled = false;
			mDragRectangle = null;
			mDragSelectStartLocation = null;
			mSelectionAtStartOfDrag = null;
			mIsMouseDown = false;

			// Scroll to selection if needed.
			if (mDeferredScrollToSelectionWhileMouseDown)
			{
				ScrollToSelection(false);
			}
			mDeferredScrollToSelectionWhileMouseDown = false;

			if (mDeferredScrollToRowGroupSelectionWhileMouseDown)
			{
				ScrollToRowGroupSelection();
			}
			mDeferredScrollToRowGroupSelectionWhileMouseDown = false;

			if (NotifyPostMouseUp != null)
			{
				NotifyPostMouseUp(sender, mouseEventArgs);
			}
		}

		/// <summary>
		/// The timer keeps the drag selection updating while the mouse is held still outside the
		/// view, where no mouse-move events arrive.
		/// </summary>
		private void autoScrollTimer_Tick(object sender, EventArgs e)
		{
			if (DragSelectionInProgress)
			{
				DoublePoint currentMouseLocation = ScreenToGraph(new DoublePoint(Cursor.Position));
				DoubleRectangle previousMouseRectangle = mDragRectangle.Value;
				DoubleRectangle currentMouseRectangle = new DoubleRectangle(mDragSelectStartLocation.Value, currentMouseLocation);

				if (!previousMouseRectangle.Same(currentMouseRectangle))
				{
					UpdateDragSelection();
				}
			}
		}

		private bool DragSelectionInProgress
		{
			get
			{
				return mDragRectangle.HasValue;
			}
		}

		private void HandleMouseMove(object sender, MouseEventArgs e)
		{
			if (UpdateHoverIndices())
			{
				InvalidateControl();
			}

			if (mDragSelectStartLocation.HasValue)
			{
				DoublePoint currentMouseLocation = ScreenToGraph(new DoublePoint(Cursor.Position));
				if (currentMouseLocation != mDragSelectStartLocation || mDragRectangle != null)
				{
					if (!mDragRectangle.HasValue)
					{
						// Begin a drag selection.
						drawingSurface.Capture = true;
						autoScrollTimer.Enabled = true;
						// Snapshot of the selection at the start of the drag, used as the base for
						// Ctrl or Shift toggling; deferred scrolls are cancelled because the drag
						// now controls the view.
						mSelectionAtStartOfDrag = TimelineItemSelection.SelectionIndices;
						mDeferredScrollToSelectionWhileMouseDown = false;
						mDeferredScrollToRowGroupSelectionWhileMouseDown = false;
					}
					UpdateDragSelection();
				}
			}
		}

		private DoublePoint ScreenToGraph(DoublePoint screenPoint)
		{
			DoublePoint clientPoint = drawingSurface.PointToClient(screenPoint);
			clientPoint.Offset(ViewRectangle.Location);
			return clientPoint;
		}

		/// <summary>
		/// Returns a rectangle that encompasses a timeline item's activity, but makes sure the rectangle is
		/// wide enough so that it is always visible for FindActivityAtPoint()
		/// </summary>
		/// <param name="timelineItemRectangle">The rectangle corresponding to the timeline time and duration.</param>
		/// <returns>A rectangle derived from the input rectangle, but wider if needed.</returns>
		private DoubleRectangle InflateSkinnyTimelineItem(DoubleRectangle timelineItemRectangle)
		{
			if (timelineItemRectangle.Width < 2.0)
			{
				timelineItemRectangle.Inflate(1, 0);
			}
			return timelineItemRectangle;
		}

		/// <summary>
		/// Returns the index of the first timeline item found at the given point.
		/// </summary>
		/// <param name="screenPoint">A point in screen coordinates.</param>
		/// <returns>The timeline item index. Or -1 if not over a timeline item area.</returns>
		private int FindTimelineItemAtPoint(DoublePoint screenPoint)
		{
			DoublePoint graphPoint = ScreenToGraph(screenPoint);
			var rect = ViewRectangle;
			if (rect.Contains(graphPoint))
			{
				int numberOfTimelineItems = this.EventAnalyzer.Operations.Count;
				for (int timelineItemIndex = 0; timelineItemIndex < numberOfTimelineItems; ++timelineItemIndex)
				{
					if (InflateSkinnyTimelineItem(TimelineItemRectangles[timelineItemIndex]).Contains(graphPoint))
					{
						return timelineItemIndex;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Finds all timeline item indices that intersect the given rectangle in graph coordinates.
		/// </summary>
		/// <param name="rectangle">The rectangle in graph coordinates.</param>
		/// <returns></returns>
		private List<int> TimelineItemsThatIntersect(DoubleRectangle rectangle)
		{
			List<int> indices = new List<int>();

			int numberOfTimelineItems = this.EventAnalyzer.Operations.Count;
			for (int timelineItemIndex = 0; timelineItemIndex < numberOfTimelineItems; ++timelineItemIndex)
			{
				if (rectangle.IntersectsWith(TimelineItemRectangles[timelineItemIndex]))
				{
					indices.Add(timelineItemIndex);
				}
			}

			return indices;
		}

		private int FindRowGroupAtPoint(DoublePoint screenPoint)
		{
			DoublePoint graphPoint = ScreenToGraph(screenPoint);
			var rect = ViewRectangle;
			if (rect.Contains(graphPoint))
			{
				int numberOfRowGroups = this.NumberOfRowGroups;
				for (int rowGroupDisplayIndex = 0; rowGroupDisplayIndex < numberOfRowGroups; ++rowGroupDisplayIndex)
				{
					if (mRowGroupRectangles[rowGroupDisplayIndex].Contains(graphPoint))
					{
						// calling this function accepts that this value is returned to the
						// EventAnalyzer, which is not a GUI component but still expects to
						// see an unchanged conceptual, not display, index.
						var conceptualRowGroupIndex = GetRowGroupDataIndex(rowGroupDisplayIndex);
						return conceptualRowGroupIndex;
					}
				}
			}
			return -1;
		}

		#region Hover Highlighting

		private static bool ParentIsActive(Control control)
		{
			if (control == null)
			{
				return false;
			}
			else if ((control is Form) && (((control as Form) == Form.ActiveForm)))
			{
				return true;
			}
			else
			{
				return ParentIsActive(control.Parent);
			}
		}

		public bool HoverEnabled
		{
			get
			{
				return mHoverEnabled;
			}
			set
			{
				mHoverEnabled = value;
			}
		}

		private bool UpdateTimelineItemHoverIndex()
		{
			int newTimelineItemHoverIndex;
			if (ParentIsActive(this) && HoverEnabled)
			{
				newTimelineItemHoverIndex = FindTimelineItemAtPoint(new DoublePoint(Cursor.Position));
			}
			else
			{
				newTimelineItemHoverIndex = -1;
			}

			if (newTimelineItemHoverIndex != TimelineItemHoverIndex)
			{
				TimelineItemHoverIndex = newTimelineItemHoverIndex;
				mTimelineItemHoverStartTime = ((IEngine)EngineSingleton.Engine).SecondsSinceStart;
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool UpdateRowGroupHoverIndex()
		{
			int newRowGroupHoverIndex;
			if (ParentIsActive(this) && HoverEnabled)
			{
				newRowGroupHoverIndex = FindRowGroupAtPoint(new DoublePoint(Cursor.Position));
			}
			else
			{
				newRowGroupHoverIndex = -1;
			}

			if (newRowGroupHoverIndex != RowGroupHoverIndex)
			{
				RowGroupHoverIndex = newRowGroupHoverIndex;
				mRowGroupHoverStartTime = ((IEngine)EngineSingleton.Engine).SecondsSinceStart;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The || short-circuits: when the row group hover changes, the timeline item hover index
		/// is not updated until a later call.
		/// </summary>
		private bool UpdateHoverIndices()
		{
			return UpdateRowGroupHoverIndex() || UpdateTimelineItemHoverIndex();
		}

		#endregion

		/// <summary>
		/// The tooltip area is the item's hit rectangle clipped to the view and converted to client
		/// coordinates.
		/// </summary>
		private bool QueryHasToolTip(System.Drawing.Point location, out System.Drawing.Rectangle areaToFit, out string tipText, out TSToolTip.TSToolTipFlags toolTipFlags)
		{
			int activityIndex = FindTimelineItemAtPoint(new DoublePoint(drawingSurface.PointToScreen(location)));
			if (activityIndex < 0)
			{
				areaToFit = new Rectangle();
				tipText = string.Empty;
				toolTipFlags = TSToolTip.TSToolTipFlags.TSTTF_NONE;
				return false;
			}
			DoubleRectangle fitRectangle = InflateSkinnyTimelineItem(TimelineItemRectangles[activityIndex]);
			fitRectangle.Intersect(ViewRectangle);
			fitRectangle.Offset(-1 * ViewRectangle.X, -1 * ViewRectangle.Y);
			areaToFit = fitRectangle.ToRectangle();
			tipText = GetTimelineItemText(activityIndex, true);
			toolTipFlags = TSToolTip.TSToolTipFlags.TSTTF_NONE;
			return true;
		}
		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.hScrollBar = new System.Windows.Forms.HScrollBar();
			this.vScrollBar = new System.Windows.Forms.VScrollBar();
			this.drawingSurface = new DrawingSurface();
			this.autoScrollTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// hScrollBar
			// 
			this.hScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.hScrollBar.Location = new System.Drawing.Point(0, 133);
			this.hScrollBar.Name = "hScrollBar";
			this.hScrollBar.Size = new System.Drawing.Size(150, 17);
			this.hScrollBar.TabIndex = 0;
			this.hScrollBar.Visible = false;
			this.hScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar_Scroll);
			// 
			// vScrollBar
			// 
			this.vScrollBar.Dock = System.Windows.Forms.DockStyle.Right;
			this.vScrollBar.Location = new System.Drawing.Point(133, 0);
			this.vScrollBar.Name = "vScrollBar";
			this.vScrollBar.Size = new System.Drawing.Size(17, 133);
			this.vScrollBar.TabIndex = 1;
			this.vScrollBar.Visible = false;
			this.vScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar_Scroll);
			// 
			// drawingSurface
			// 
			this.drawingSurface.BackColor = System.Drawing.SystemColors.Window;
			this.drawingSurface.Dock = System.Windows.Forms.DockStyle.Fill;
			this.drawingSurface.Location = new System.Drawing.Point(0, 0);
			this.drawingSurface.Name = "drawingSurface";
			this.drawingSurface.Size = new System.Drawing.Size(133, 133);
			this.drawingSurface.TabIndex = 2;
			// 
			// autoScrollTimer
			// 
			this.autoScrollTimer.Interval = 200;
			this.autoScrollTimer.Tick += new System.EventHandler(this.autoScrollTimer_Tick);
			// 
			// TimelineGraphControl
			// 
			this.Controls.Add(this.drawingSurface);
			this.Controls.Add(this.vScrollBar);
			this.Controls.Add(this.hScrollBar);
			this.Name = "TimelineGraphControl";
			this.ResumeLayout(false);

		}
        #endregion

        private bool HandleKeyDown(ref Message m)
        {
            if (m.Msg == Win32.WM_KEYDOWN)
            {
                int scroll_value = 0;
                ScrollBar scrollBar = null;
                ScrollEventType scroll_eventtype = ScrollEventType.ThumbPosition;
                switch (m.WParam.ToInt32())
                {
                    case (int)Keys.Escape:
                        {
                            // Escape cancels a pending or active drag without changing the
                            // selection already applied.
                            if(mDragSelectStartLocation.HasValue)
                            {
                                mDragSelectStartLocation = null;
                                mDragRectangle = null;
                                InvalidateControl();
                                drawingSurface.Capture = false;
                            }
                            break;
                        }
                    case (int)Keys.Left:                            // Left arrow
                        scrollBar = hScrollBar;
                        scroll_eventtype = ScrollEventType.SmallDecrement;
                        scroll_value = scrollBar.Value - scrollBar.SmallChange;
                        scroll_eventtype = ScrollEventType.SmallDecrement;
                        break;
                    case (int)Keys.Right:                         // Right arrow
                        scrollBar = hScrollBar;
                        scroll_value = scrollBar.Value + scrollBar.SmallChange;
                        scroll_eventtype = ScrollEventType.SmallIncrement;
                        break;
                    case (int)Keys.PageUp:                      // page up
                        scrollBar = vScrollBar;
                        scroll_value = scrollBar.Value - scrollBar.LargeChange;
                        scroll_eventtype = ScrollEventType.LargeDecrement;
                        break;
                    case (int)Keys.Up:                            //Up arrow
                        scrollBar = vScrollBar;
                        scroll_value = scrollBar.Value - scrollBar.SmallChange;
                        scroll_eventtype = ScrollEventType.SmallDecrement;
                        break;
                    case (int)Keys.PageDown:                // Page down
                        scrollBar = vScrollBar;
                        scroll_value = scrollBar.Value + scrollBar.LargeChange;
                        scroll_eventtype = ScrollEventType.LargeIncrement;
                        break;
                    case (int)Keys.Down:                        //Down arrow
                        scrollBar = vScrollBar;
                        scroll_value = scrollBar.Value + scrollBar.SmallChange;
                        scroll_eventtype = ScrollEventType.SmallIncrement;
                        break;
                    case (int)Keys.Home:
                        if ((ModifierKeys & Keys.Control) == Keys.None)
                        {
                            scrollBar = hScrollBar;
                        }
                        else
                        {
                            scrollBar = vScrollBar;
                        }
                        scroll_value = 0;
                        scroll_eventtype = ScrollEventType.First;
                        break;
                    case (int)Keys.End:
                        if ((ModifierKeys & Keys.Control) == Keys.None)
                        {
                            scrollBar = hScrollBar;
                        }
                        else
                        {
                            scrollBar = vScrollBar;
                        }
                        // End moves to the last usable thumb position, Maximum minus LargeChange.
                        // Home and End act on the horizontal bar unless Ctrl is held.
                        scroll_value = scrollBar.Maximum - scrollBar.LargeChange;
                        scroll_eventtype = ScrollEventType.Last;
                        break;
                }
                if (scrollBar != null)
                {
                    int old_value = scrollBar.Value;
                    // Clamps the computed value into the valid thumb range, then calls the scroll
                    // handler directly, because setting Value does not raise the Scroll event.
                    scroll_value = Math.Max(0, Math.Min(scrollBar.Maximum - scrollBar.LargeChange, scroll_value));  // (bug 451521) WParam can be 65535 when going up and 0 when going down
                    scrollBar.Value = scroll_value;
                    if (scrollBar == hScrollBar)
                    {
                        hScrollBar_Scroll(scrollBar, new ScrollEventArgs(scroll_eventtype, old_value, scroll_value, ScrollOrientation.HorizontalScroll));
                    }
                    else
                    {
                        vScrollBar_Scroll(scrollBar, new ScrollEventArgs(scroll_eventtype, old_value, scroll_value, ScrollOrientation.VerticalScroll));
                    }
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Drops all references to data items. Calling this might free up memory.
		/// </summary>
		protected virtual void ClearLargeDataItems()
		{
			TimelineItemRectangles = new DoubleRectangle[0];
			TimelineRectangleColors = new Color?[0];
			mRowGroupRectangles = new DoubleRectangle[0];
		}
    }
}
