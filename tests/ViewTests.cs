/*
 * Checks the profiler views on screen: each test builds a Form holding the views it names,
 * connects them to a Fixture's component, logs actions, pumps the message loop and component
 * ticks, and then reads what the views show. Rows come from each view's virtual list, bars and the
 * visible rectangle from non-public fields of the timeline graph, and clicks call the protected
 * mouse handlers through reflection. The whole body runs on one STA thread that owns every
 * control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Profiler;
using NationalInstruments.TestStand.TSUtils;
using Xunit;

namespace Profiler.Tests
{
	/// <summary>
	/// The views hosted in a shown Form (Xvfb), connected to a ProfilerComponent fed by the engine stand-in.
	/// </summary>
	public class ViewTests
	{
		/// <summary>
		/// Non-public instance members: the views' private fields and the protected handlers
		/// invoked below.
		/// </summary>
		const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>Runs the body on its own STA thread, which owns the form, the views and the component.</summary>
		static void OnUiThread(Action<Host> body, params Func<ProfilerBaseControl>[] views)
		{
			Exception error = null;
			// Views are made by their factories inside this thread, so the thread that runs the
			// test also creates and owns them.
			var thread = new System.Threading.Thread(() =>
			{
				try
				{
					using (var host = new Host(views.Select(v => v()).ToArray()))
						body(host);
				}
				catch (Exception e) { error = e; }
			});
			// Clipboard access, used by the copy test, needs an STA thread, and the state must be
			// set before Start.
			thread.SetApartmentState(System.Threading.ApartmentState.STA);
			thread.Start();
			thread.Join();
			// An exception on this thread would not fail the test by itself, so it is kept and
			// rethrown here after Join.
			if (error != null)
				throw new Exception("UI thread: " + error.Message, error);
		}

		sealed class Host : IDisposable
		{
			/// <summary>
			/// A fixed size and a position at the screen's top left keep layout, fitted zoom and
			/// the screen points of clicks predictable.
			/// </summary>
			public readonly Form Form = new Form { Width = 1000, Height = 700, StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(0, 0) };
			public readonly Fixture F = new Fixture();
			readonly ProfilerBaseControl[] mViews;

			public Host(ProfilerBaseControl[] views)
			{
				mViews = views;
				// One view fills the form; several are laid out two per row.
				var grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = views.Length > 1 ? 2 : 1 };
				foreach (var view in views)
				{
					view.Dock = DockStyle.Fill;
					grid.Controls.Add(view);
					view.Connect(F.Component);
				}
				Form.Controls.Add(grid);
				// Showing, then pumping, creates the handles and lets the views lay out before any
				// test reads them.
				Form.Show();
				Pump();
			}

			public T View<T>() where T : ProfilerBaseControl { return mViews.OfType<T>().Single(); }

			/// <summary>Beta on Main, then Alpha on Worker holding lock Gamma, then Beta on Worker.</summary>
			public void LogScenario()
			{
				// Four operations in this order: Beta on Main (index 0), Alpha (1), Gamma (2),
				// Beta on Worker (3); nine events. Alpha spans about 100 ms of sleeps, with Gamma
				// blocked 20 and in use 40 of them.
				F.Step(F.Main, "Beta", ProfilerStates.ProfilerStateStep); Sleep(40);
				F.Step(F.Main, "Beta", ProfilerStates.ProfilerComplete);
				F.Step(F.Worker, "Alpha", ProfilerStates.ProfilerStateStep); Sleep(20);
				F.Log("Lock", F.Worker, "Gamma", ProfilerStates.ProfilerBlocked); Sleep(20);
				F.Log("Lock", F.Worker, "Gamma", ProfilerStates.ProfilerUsingResource); Sleep(40);
				F.Log("Lock", F.Worker, "Gamma", ProfilerStates.ProfilerComplete); Sleep(20);
				F.Step(F.Worker, "Alpha", ProfilerStates.ProfilerComplete);
				F.Step(F.Worker, "Beta", ProfilerStates.ProfilerStateStep); Sleep(30);
				F.Step(F.Worker, "Beta", ProfilerStates.ProfilerComplete);
				F.Flush();
				Pump();
			}

			/// <summary>Runs the message loop with the component's update ticks (the form's timer does these).</summary>
			public void Pump()
			{
				for (int i = 0; i < 5; i++)
				{
					Application.DoEvents();
					F.Component.DoUpdate(false);
					Sleep(10);
				}
			}

			/// <summary>Widens the form and lets the X server's configure notices arrive and lay it out.</summary>
			public void Widen(int pixels)
			{
				int width = Form.Width + pixels;
				Form.Width = width;
				// Pump, wait and pump again, so the new size has arrived and been laid out before
				// the width is checked.
				Pump();
				Sleep(100);
				Pump();
				Assert.Equal(width, Form.Width);
			}

			public int Operation(string item, string thread)
			{
				// Index into Operations, the same index the shared selection and the bar array
				// use; -1 when no such operation exists.
				return F.Analyzer.Operations.FindIndex(o => o.ItemRecord.BaseName == item && o.ThreadRecord.DisplayName == thread);
			}

			/// <summary>A left click (press and release) at a document point of the graph, with the cursor there.</summary>
			public void Click(TimelineGraphControl graph, double x, double y)
			{
				var surface = graph.Controls.OfType<DrawingSurface>().Single();
				// The view rectangle is the visible part of the document, so a document point
				// minus its origin is a client point: x 250 with the view at 100 is client x 150.
				var view = ViewRectangle(graph);
				var client = new System.Drawing.Point((int)(x - view.X), (int)(y - view.Y));
				Cursor.Position = surface.PointToScreen(client);
				Pump();
				Cursor.Position = surface.PointToScreen(client); // again, in case the pointer moved meanwhile
				LeftClick(surface, client.X, client.Y);
				Pump();
			}

			public void Dispose()
			{
				F.Dispose();
				Form.Dispose();
			}
		}

		static void Sleep(int ms) { System.Threading.Thread.Sleep(ms); }

		static SortableVirtualListView List(Control view) { return view.Controls.OfType<SortableVirtualListView>().Single(); }

		/// <summary>The rows as the list shows them (virtual items, in display order).</summary>
		static string[][] Rows(Control view)
		{
			var list = List(view);
			// Reading Items[i] of a virtual list asks the view for row i, so this gives the rows
			// in display order, sorted or not.
			return Enumerable.Range(0, list.VirtualListSize)
				.Select(i => list.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
		}

		/// <summary>A left click on a row, given to the part of Mono's list view that shows the rows.</summary>
		static void ClickRow(ListView list, int row)
		{
			// The point 5 and 3 pixels inside the row's bounds from GetItemRect lies in its first
			// column.
			var items = typeof(ListView).GetField("item_control", Hidden).GetValue(list);
			var bounds = list.GetItemRect(row);
			LeftClick((Control)items, bounds.X + 5, bounds.Y + 3);
		}

		/// <summary>A left press and release at a client point, given to the control's own mouse handling.</summary>
		static void LeftClick(Control control, int x, int y)
		{
			var args = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
			// Invoke on the base method dispatches virtually, so a view's overrides run; calling
			// the handlers directly needs no real pointer event.
			typeof(Control).GetMethod("OnMouseDown", Hidden).Invoke(control, new object[] { args });
			typeof(Control).GetMethod("OnMouseUp", Hidden).Invoke(control, new object[] { args });
		}

		static string[] Column(Control view, int column) { return Rows(view).Select(r => r[column]).ToArray(); }

		static string[] Row(Control view, int column, string key) { return Rows(view).Single(r => r[column] == key); }

		static string[] SelectedRow(Control view) { return Rows(view)[List(view).SelectedIndices.Cast<int>().Single()]; }

		/// <summary>A time cell: seconds with six decimals.</summary>
		static double Seconds(string cell)
		{
			// Digits, one separator and exactly six decimals, such as 0.040123; parsing with the
			// current culture accepts its decimal separator.
			Assert.Matches(new Regex(@"^\d+\D\d{6}$"), cell);
			return double.Parse(cell);
		}

		static DoubleRectangle[] Bars(TimelineGraphControl graph)
		{
			// One rectangle per operation, at the operation's index, in document coordinates.
			return (DoubleRectangle[])typeof(TimelineGraphControl).GetField("TimelineItemRectangles", Hidden).GetValue(graph);
		}

		static DoubleRectangle ViewRectangle(TimelineGraphControl graph)
		{
			// The part of the document now visible, in document coordinates; its X is the
			// horizontal scroll offset.
			return (DoubleRectangle)typeof(TimelineGraphControl).GetField("mViewRectangle", Hidden).GetValue(graph);
		}

		[Fact]
		public void TablesShowTheLoggedRecords()
		{
			OnUiThread(host =>
			{
				host.LogScenario();
				var f = host.F;
				string worker = "0x" + f.Worker.Id.ToString("X");

				var events = host.View<EventsControl>();
				Assert.Equal(new[] { "Beta", "Beta", "Alpha", "Gamma", "Gamma", "Gamma", "Alpha", "Beta", "Beta" }, Column(events, 3));
				Assert.Equal(new[] { "Main", "Main", "Worker", "Worker", "Worker", "Worker", "Worker", "Worker", "Worker" }, Column(events, 6));
				// The fifth event is Gamma in use; its step column shows Alpha, Worker's step when
				// the lock was logged.
				Assert.Equal(new[] { "Lock: Execute", "Alpha", "2" }, Rows(events)[4].Where((c, i) => i == 1 || i == 7 || i == 15));
				var times = Column(events, 4).Select(Seconds).ToArray();
				Assert.Equal(0, times[0]);
				Assert.Equal(times.OrderBy(t => t), times);

				var summary = Rows(host.View<SummaryControl>()).ToDictionary(r => r[0], r => r[1]);
				// Three items because Beta on two threads is one item; nine events, three from the
				// lock and six from steps.
				Assert.Equal(new[] { "3", "1", "2", "4", "0", "9", "3", "6" },
					new[] { "Items", "Executions", "Threads", "Operations", "Incomplete operations", "Visible events", "Lock events", "Step events" }.Select(k => summary[k]));
				// Each six-decimal cell is off by at most half a microsecond, so the span and the
				// last event time differ by less than 2e-6.
				Assert.InRange(Seconds(summary["Time span"]), times.Last() - 2e-6, times.Last() + 2e-6);

				var items = host.View<ItemsControl>();
				Assert.Equal(new[] { "Beta", "Alpha", "Gamma" }, Column(items, 1));
				var gammaItem = Row(items, 1, "Gamma");
				Assert.Equal(new[] { "Lock", "1", "1", "Seq.seq" }, new[] { gammaItem[2], gammaItem[11], gammaItem[12], gammaItem[13] });
				// Gamma's entry in column 3 covers about 60 ms of blocked and in-use sleeps; 0.035
				// is a loose floor.
				Assert.InRange(Seconds(gammaItem[3]), 0.035, 5);
				var betaItem = Row(items, 1, "Beta");
				Assert.Equal(new[] { "Step", "2", "2" }, new[] { betaItem[2], betaItem[11], betaItem[12] });

				Assert.Equal(new[] { "0x" + f.Execution.Id.ToString("X"), f.Execution.DisplayName, "2", "3", "4" }, Rows(host.View<ExecutionsControl>()).Single());

				var threads = host.View<ThreadsControl>();
				Assert.Equal(2, Rows(threads).Length);
				var mainRow = Row(threads, 1, "Main");
				var workerRow = Row(threads, 1, "Worker");
				// Columns 8 and 9 read 1 for Main and 3 for Worker, which runs Alpha, Gamma and
				// Beta.
				Assert.Equal(new[] { "0x" + f.Main.Id.ToString("X"), f.Execution.DisplayName, "1", "1" }, new[] { mainRow[0], mainRow[2], mainRow[8], mainRow[9] });
				Assert.Equal(new[] { worker, "3", "3" }, new[] { workerRow[0], workerRow[8], workerRow[9] });
				// Worker's time spans Alpha and its Beta, about 130 ms of sleeps.
				Assert.InRange(Seconds(workerRow[6]), 0.1, 5);

				var operations = host.View<OperationsControl>();
				// Column 0 is the index into Operations, here in data order.
				Assert.Equal(new[] { "0", "1", "2", "3" }, Column(operations, 0));
				Assert.Equal(new[] { "Beta", "Alpha", "Gamma", "Beta" }, Column(operations, 3));
				var gamma = Row(operations, 3, "Gamma");
				// Gamma has three events and completed; its step is Alpha, its sequence and file
				// those set by the fixture.
				Assert.Equal(new[] { "Lock: Execute", "3", "Yes", worker, "Worker", "Alpha", "MainSequence", "Seq.seq" },
					new[] { gamma[1], gamma[4], gamma[5], gamma[12], gamma[13], gamma[14], gamma[17], gamma[18] });
				double start = Seconds(gamma[6]), end = Seconds(gamma[7]), duration = Seconds(gamma[8]), blocked = Seconds(gamma[9]), inUse = Seconds(gamma[10]);
				// Three rounded cells can drift by up to 1.5e-6 together, hence 2e-6.
				Assert.InRange(duration, end - start - 2e-6, end - start + 2e-6);
				// Gamma was only blocked, then in use, so the two parts add up to its duration.
				Assert.InRange(blocked + inUse, duration - 2e-6, duration + 2e-6);
				// Floors just under the 20 ms and 40 ms sleeps.
				Assert.True(blocked >= 0.019 && inUse >= 0.039, blocked + " blocked, " + inUse + " in use");
			},
			() => new SummaryControl(), () => new ItemsControl(), () => new ExecutionsControl(),
			() => new ThreadsControl(), () => new OperationsControl(), () => new EventsControl());
		}

		[Fact]
		public void ColumnClickSortsAscendingThenDescendingThenUnsortedAndKeepsTheSelection()
		{
			OnUiThread(host =>
			{
				// k times 5 mod 12 for k from 0 to 11 hits every number once, as 5 and 12 share no
				// factor: N00, N05, N10, N03 and so on to N07, so names are unique and out of
				// order; two digits make ordinal order match numeric.
				var names = Enumerable.Range(0, 12).Select(k => "N" + (k * 5 % 12).ToString("D2")).ToArray();
				foreach (var name in names)
				{
					host.F.Step(host.F.Main, name, ProfilerStates.ProfilerStateStep);
					host.F.Step(host.F.Main, name, ProfilerStates.ProfilerComplete);
				}
				host.F.Flush();
				host.Pump();
				var operations = host.View<OperationsControl>();
				var list = List(operations);
				// N07, logged last, is index 11; after every click its row must still be the
				// selected one.
				host.F.Component.OperationSelection.SelectionIndices = new List<int> { host.Operation("N07", "Main") };
				Action<int> click = column =>
				{
					// OnColumnClick is protected, so it is invoked through reflection as a header
					// click would.
					typeof(SortableVirtualListView).GetMethod("OnColumnClick", Hidden).Invoke(list, new object[] { new ColumnClickEventArgs(column) });
					host.Pump();
					Assert.Equal("N07", SelectedRow(operations)[3]);
				};
				var indices = Enumerable.Range(0, 12).Select(i => i.ToString()).ToArray();

				click(0); // Index, sorted as a number
				// As text, 10 and 11 would come before 2; the numeric sort gives 0 to 11.
				Assert.Equal(indices, Column(operations, 0));
				click(0);
				Assert.Equal(Enumerable.Reverse(indices), Column(operations, 0));
				click(3); // Item, sorted as text
				Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), Column(operations, 3));
				click(3);
				Assert.Equal(names.OrderByDescending(n => n, StringComparer.Ordinal), Column(operations, 3));
				click(3);
				Assert.Equal(indices, Column(operations, 0)); // unsorted: data order
			},
			() => new OperationsControl());
		}

		[Fact]
		public void CopyGivesTheHeaderAndTheSelectedRowsTabSeparated()
		{
			OnUiThread(host =>
			{
				host.LogScenario();
				// A graph copies its picture, not text.
				var graph = host.View<ItemUsagePerThreadControl>();
				Assert.Equal(string.Empty, graph.IEditMenu.Copy());
				Assert.True(Clipboard.ContainsImage());
				var operations = host.View<OperationsControl>();
				var list = List(operations);
				// Selecting rows in the list, then pumping, updates the component's shared
				// operation selection.
				list.SelectedIndices.Add(0);
				list.SelectedIndices.Add(2);
				host.Pump();
				Assert.Equal(new[] { 0, 2 }, host.F.Component.OperationSelection.SelectionIndices);
				Assert.True(operations.IEditMenu.CanCopy);
				string text = operations.IEditMenu.Copy();
				// Header plus two rows make three lines, so the text has no trailing newline.
				var lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
				Assert.Equal(3, lines.Length);
				Assert.StartsWith("Index\tOperation\tState\tItem\tEvents\tCompleted\tStart Time\tEnd Time\tDuration\t", lines[0]);
				// The header is the column texts joined by tabs, each row its cells.
				Assert.Equal(string.Join("\t", list.Columns.Cast<ColumnHeader>().Select(c => c.Text)), lines[0]);
				Assert.Equal(string.Join("\t", Rows(operations)[0]), lines[1]);
				Assert.Equal(string.Join("\t", Rows(operations)[2]), lines[2]);
				// Row 2 is Gamma: index, mechanism and operation, then item, three events and
				// completed.
				Assert.StartsWith("2\tLock: Execute\t", lines[2]);
				Assert.Contains("\tGamma\t3\tYes\t", lines[2]);
				Assert.Equal(text, Clipboard.GetText());

				// The summary has no shared selection: its own selected rows are copied.
				var summary = host.View<SummaryControl>();
				List(summary).SelectedIndices.Add(0);
				List(summary).SelectedIndices.Add(3);
				host.Pump();
				// Summary rows 0 and 3 are Items and Operations; its header is Statistic and
				// Value.
				Assert.Equal("Statistic\tValue" + Environment.NewLine + "Items\t3" + Environment.NewLine + "Operations\t4", summary.IEditMenu.Copy());

			},
			() => new OperationsControl(), () => new SummaryControl(), () => new ItemUsagePerThreadControl());
		}

		[Fact]
		public void GraphBarsSpanTheOperationTimesAtTheZoomInRowsByThreadOrByItem()
		{
			OnUiThread(host =>
			{
				host.LogScenario();
				var operations = host.F.Analyzer.Operations;
				int betaMain = host.Operation("Beta", "Main"), alpha = host.Operation("Alpha", "Worker");
				int gamma = host.Operation("Gamma", "Worker"), betaWorker = host.Operation("Beta", "Worker");
				foreach (TimelineGraphControl graph in new TimelineGraphControl[] { host.View<ItemUsagePerThreadControl>(), host.View<ThreadUsagePerItemControl>() })
				{
					// Document scale: 20 pixels per second at 100 %, so 250 % gives 50 px/s and a
					// 40 ms operation 2 pixels.
					double pixelsPerSecond = graph.ZoomPercent / 100 * 20;
					var bars = Bars(graph);
					Assert.Equal(4, bars.Length);
					for (int i = 0; i < 4; i++)
					{
						Assert.InRange(bars[i].ActualWidth, operations[i].Duration * pixelsPerSecond - 1e-6, operations[i].Duration * pixelsPerSecond + 1e-6);
						double offset = (operations[i].StartTime - operations[betaMain].StartTime) * pixelsPerSecond;
						Assert.InRange(bars[i].X - bars[betaMain].X, offset - 1e-6, offset + 1e-6);
					}
					// The first operation starts at the timeline's left edge, right of the row labels.
					Assert.Equal((int)typeof(TimelineGraphControl).GetField("mLegendWidth", Hidden).GetValue(graph) + 1, bars[betaMain].X);
					// Fit to window: the whole timeline is inside the graph.
					Assert.InRange(bars.Max(b => b.Right), 0, graph.ClientSize.Width);
				}
				var byThread = Bars(host.View<ItemUsagePerThreadControl>());
				// By thread: Main's row is above Worker's, and Gamma sits below Alpha because it
				// runs inside it; Beta on Worker reuses Alpha's level after Alpha ends.
				Assert.True(byThread[betaMain].Y < byThread[alpha].Y && byThread[alpha].Y < byThread[gamma].Y);
				Assert.Equal(byThread[alpha].Y, byThread[betaWorker].Y);
				var byItem = Bars(host.View<ThreadUsagePerItemControl>());
				// By item: rows Beta, Alpha, Gamma in first-seen order, both Betas on one row.
				Assert.True(byItem[betaMain].Y < byItem[alpha].Y && byItem[alpha].Y < byItem[gamma].Y);
				Assert.Equal(byItem[betaMain].Y, byItem[betaWorker].Y);
			},
			() => new ItemUsagePerThreadControl(), () => new ThreadUsagePerItemControl());
		}

		[Fact]
		public void ZoomFitsToTheWindowOrKeepsAManualZoomAndZoomsToTheSelection()
		{
			OnUiThread(host =>
			{
				host.LogScenario();
				var graph = host.View<ItemUsagePerThreadControl>();
				int gamma = host.Operation("Gamma", "Worker");
				Assert.Equal(ZoomModes.FitToWindow, graph.ZoomMode);
				double fitted = graph.ZoomPercent;
				// Fitting starts with the whole document inside the client area; a wider form
				// raises the fitted zoom.
				Assert.InRange(graph.DocumentSize.Width, 0, graph.ClientSize.Width);
				host.Widen(200);
				Assert.True(graph.ZoomPercent > fitted);
				fitted = graph.ZoomPercent;

				graph.ZoomMode = ZoomModes.Manual;
				double width = Bars(graph)[gamma].ActualWidth;
				// Under Manual zoom a bar's width is proportional to ZoomPercent: four times the
				// zoom, four times the width.
				graph.ZoomPercent = fitted * 4;
				Assert.InRange(Bars(graph)[gamma].ActualWidth, 4 * width - 1e-6, 4 * width + 1e-6);
				Assert.True(graph.DocumentSize.Width > graph.ClientSize.Width);
				graph.ZoomPercent = fitted / 2;
				Assert.InRange(Bars(graph)[gamma].ActualWidth, width / 2 - 1e-6, width / 2 + 1e-6);
				// Narrowing the form leaves a manual zoom as it was.
				host.Widen(-200);
				Assert.InRange(graph.ZoomPercent, fitted / 2 - 1e-6, fitted / 2 + 1e-6);
				// Back to fitting at the narrower width: below the wider form's fit, above the
				// half set before.
				graph.ZoomMode = ZoomModes.FitToWindow;
				Assert.True(graph.ZoomPercent < fitted && graph.ZoomPercent > fitted / 2);

				host.F.Component.OperationSelection.SelectionIndices = new List<int> { gamma };
				// Zooming to the selection switches to Manual, scales Gamma's bar to about 98 % of
				// the view and scrolls it into view.
				graph.ZoomToSelection();
				host.Pump();
				Assert.Equal(ZoomModes.Manual, graph.ZoomMode);
				var bar = Bars(graph)[gamma];
				var view = ViewRectangle(graph);
				Assert.InRange(bar.ActualWidth, 0.98 * view.Width - 1, 0.98 * view.Width + 1);
				Assert.True(bar.X >= view.X && bar.Right <= view.Right, bar + " outside " + view);
				// The scrolled view draws the bar where it shows.
				var surface = graph.Controls.OfType<DrawingSurface>().Single();
				using (var picture = new System.Drawing.Bitmap(surface.Width, surface.Height))
				{
					surface.DrawToBitmap(picture, new System.Drawing.Rectangle(0, 0, surface.Width, surface.Height));
					// Three pixels inside the bar's top left, in client coordinates, must not be
					// the background colour.
					Assert.NotEqual(surface.BackColor.ToArgb(), picture.GetPixel((int)(bar.X - view.X) + 3, (int)(bar.Y - view.Y) + 3).ToArgb());
				}
			},
			() => new ItemUsagePerThreadControl());
		}

		[Fact]
		public void GraphKeysAndAScrollBarArrowMoveTheViewAcrossTheWiderGraph()
		{
			OnUiThread(host =>
			{
				host.LogScenario();
				var graph = host.View<ItemUsagePerThreadControl>();
				var surface = graph.Controls.OfType<DrawingSurface>().Single();
				graph.ZoomMode = ZoomModes.Manual;
				// Thirty times the zoom makes the document many views wide.
				graph.ZoomPercent *= 30;
				host.Pump();
				// A key as the message loop hands it to the focused graph.
				Func<Keys, DoubleRectangle> press = key =>
				{
					// 0x100 is WM_KEYDOWN with the key code as wParam, passed to PreProcessMessage
					// as the message loop would.
					var message = Message.Create(surface.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero);
					surface.PreProcessMessage(ref message);
					host.Pump();
					return ViewRectangle(graph);
				};
				double right = graph.DocumentSize.Width;
				// End, then Right, stay at the document's end; Left steps back less than 0.9 view;
				// Home goes to 0, Right moves right, Left returns to 0.
				Assert.InRange(press(Keys.End).Right, right - 1, right + 1);
				Assert.InRange(press(Keys.Right).Right, right - 1, right + 1);
				var view = press(Keys.Left);
				Assert.InRange(right - view.Right, 1, 0.9 * view.Width);
				Assert.Equal(0, press(Keys.Home).X);
				Assert.InRange(press(Keys.Right).X, 1, 0.9 * view.Width);
				Assert.Equal(0, press(Keys.Left).X);

				// One click on the bar's right arrow moves one small step.
				var bar = graph.Controls.OfType<HScrollBar>().Single();
				// A point half a bar height from the right end, taken as the right arrow button.
				LeftClick(bar, bar.Width - bar.Height / 2, bar.Height / 2);
				host.Pump();
				Assert.InRange(ViewRectangle(graph).X, 1, 0.9 * view.Width);

				// At the right edge the view follows new data.
				press(Keys.End);
				host.F.Step(host.F.Main, "Delta", ProfilerStates.ProfilerStateStep); Sleep(50);
				host.F.Step(host.F.Main, "Delta", ProfilerStates.ProfilerComplete);
				host.F.Flush();
				host.Pump();
				// Delta's 50 ms at this zoom widens the document by more than a view, and the view
				// is expected to end at the new right edge.
				Assert.True(graph.DocumentSize.Width > right + view.Width);
				Assert.InRange(ViewRectangle(graph).Right, graph.DocumentSize.Width - 1, graph.DocumentSize.Width + 1);
			},
			() => new ItemUsagePerThreadControl());
		}

		[Fact]
		public void ClickOnAGraphSelectsInTheSharedSelectionAndTheTablesShowIt()
		{
			OnUiThread(host =>
			{
				host.LogScenario();
				var graph = host.View<ItemUsagePerThreadControl>();
				var operations = host.View<OperationsControl>();
				var threads = host.View<ThreadsControl>();
				var component = host.F.Component;
				int gamma = host.Operation("Gamma", "Worker");
				var bars = Bars(graph);

				// The centre of Gamma's bar selects Gamma, makes it the focus and selects its
				// table row.
				host.Click(graph, bars[gamma].X + bars[gamma].Width / 2, bars[gamma].Y + bars[gamma].Height / 2);
				Assert.Equal(new[] { gamma }, component.OperationSelection.SelectionIndices);
				Assert.Equal(gamma, component.OperationSelection.FocusIndex);
				Assert.Equal("Gamma", SelectedRow(operations)[3]);

				// Empty space in Worker's row selects the thread instead.
				host.Click(graph, bars.Max(b => b.Right) + 5, bars[gamma].Y + bars[gamma].Height / 2);
				Assert.Empty(component.OperationSelection.SelectionIndices);
				Assert.Empty(List(operations).SelectedIndices);
				Assert.Equal("Worker", SelectedRow(threads)[1]);

				// Below all rows: nothing selected.
				host.Click(graph, bars[gamma].X, bars.Max(b => b.Bottom) + 10);
				Assert.Empty(component.ThreadSelection.SelectionIndices);
				Assert.Empty(List(threads).SelectedIndices);

				// A row selected in the table is selected in the graph, which redraws to show it.
				int paints = 0;
				// Counts paints of the graph's drawing surface from here on.
				graph.Controls.OfType<DrawingSurface>().Single().Paint += (s, e) => paints++;
				ClickRow(List(operations), Array.IndexOf(Column(operations, 3), "Alpha"));
				host.Pump();
				Assert.Equal(new[] { host.Operation("Alpha", "Worker") }, component.OperationSelection.SelectionIndices);
				Assert.Equal(host.Operation("Alpha", "Worker"), component.OperationSelection.FocusIndex);
				Assert.True(paints > 0, "the graph did not redraw the new selection");
			},
			() => new ItemUsagePerThreadControl(), () => new OperationsControl(), () => new ThreadsControl());
		}
	}
}
