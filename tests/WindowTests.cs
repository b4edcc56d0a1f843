/*
 * Drives the profiler window's commands end to end. Each test runs on its own STA thread through
 * OnUiThread, which builds a Win: a shown ProfilerForm plus an Engine with one Execution holding
 * two threads, Main and Worker. A test logs profiler events through Win.Log or Step and calls
 * Flush so the form takes them in. It then triggers a menu item, a button or a property and checks
 * the analyzer's records, the selections, the table rows or what the Engine recorded. Before a
 * command, Win.Run arms a chain of timers that hands each modal window the command opens to the
 * next queued answer. Win.Dispose closes the form, resets the engine's profiling settings and
 * deletes the temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Interop.UI;
using NationalInstruments.TestStand.Profiler;
using Xunit;
using Color = System.Drawing.Color;
using Thread = NationalInstruments.TestStand.Interop.API.Thread;

namespace Profiler.Tests
{
	/// <summary>
	/// The window's own commands: a ProfilerForm shown under Xvfb, fed through the engine stand-in,
	/// driven through its menu items; a timer answers the modal windows a command opens.
	/// </summary>
	public class WindowTests
	{
		/// <summary>
		/// Lets Field, Text and Open reach private instance fields and the protected OnDropDownShow
		/// method.
		/// </summary>
		const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// Runs body on a new STA thread with a fresh Win, which is disposed even when body throws.
		/// WinForms and the clipboard need a single-threaded apartment. Any exception is rethrown
		/// on the calling thread, wrapped, so xUnit sees it. A body that runs past 60 seconds
		/// becomes a TimeoutException.
		/// </summary>
		static void OnUiThread(Action<Win> body)
		{
			// Written by the worker thread and read only after Join has returned, so the read sees
			// the write.
			Exception error = null;
			var thread = new System.Threading.Thread(() =>
			{
				try
				{
					using (var win = new Win())
						body(win);
				}
				catch (Exception e) { error = e; }
			});
			// A background thread left hanging after the timeout does not keep the test process
			// alive.
			thread.IsBackground = true;
			thread.SetApartmentState(System.Threading.ApartmentState.STA);
			thread.Start();
			if (!thread.Join(TimeSpan.FromSeconds(60)))
				throw new TimeoutException("the window's thread hangs");
			if (error != null)
				throw new Exception("UI thread: " + error.Message, error);
		}

		/// <summary>
		/// Five rounds of DoEvents, about 50 ms in all. That is roughly one tick of the 50 ms
		/// timers that Run arms, so posted messages, layout and timer ticks get a chance to run.
		/// </summary>
		static void Pump()
		{
			for (int i = 0; i < 5; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		static void Sleep(int ms) { System.Threading.Thread.Sleep(ms); }

		/// <summary>
		/// Reads a private instance field by name. A misspelled name throws a
		/// NullReferenceException, and a wrong T throws an InvalidCastException.
		/// </summary>
		static T Field<T>(object owner, string name) { return (T)owner.GetType().GetField(name, Hidden).GetValue(owner); }

		/// <summary>Text of a Mono MessageBox (a Form), else the form's caption.</summary>
		static string Text(Form box)
		{
			// When the message-box form has no such private field, the form's caption is used as
			// its text.
			var field = box.GetType().GetField("msgbox_text", Hidden);
			return field != null ? (string)field.GetValue(box) : box.Text;
		}

		/// <summary>
		/// Depth-first search that returns the control if it has the focus, else the first focused
		/// descendant, or null when nothing under it is focused.
		/// </summary>
		static Control Focused(Control control)
		{
			if (control.Focused)
				return control;
			return control.Controls.Cast<Control>().Select(Focused).FirstOrDefault(c => c != null);
		}

		/// <summary>
		/// Searches the whole control tree of the dialog by name; Single throws unless exactly one
		/// Button matches.
		/// </summary>
		static void Press(Form dialog, string button) { Find<Button>(dialog, button).PerformClick(); }

		/// <summary>
		/// Builds an answer for Run. Setting DialogResult closes the modal window. An
		/// Assert.Contains failure is thrown inside Run's timer handler, which cancels the window
		/// and rethrows the failure once the command returns.
		/// </summary>
		static Action<Form> Answer(DialogResult result, string textPart = null)
		{
			return box =>
			{
				if (textPart != null)
					Assert.Contains(textPart, Text(box));
				box.DialogResult = result;
			};
		}

		/// <summary>
		/// One shown profiler window together with its engine and two logged threads. It owns the
		/// timers and temporary files that Dispose cleans up.
		/// </summary>
		sealed class Win : IDisposable
		{
			public readonly ProfilerForm Form = new ProfilerForm();
			public readonly Engine Engine = new Engine();
			public readonly Execution Execution;
			public readonly Thread Main, Worker;
			readonly List<Timer> mTimers = new List<Timer>();
			readonly List<string> mFiles = new List<string>();
			/// <summary>
			/// Pre-incremented, so the first Win gets execution 301, named "Win301", and each later
			/// window a new id.
			/// </summary>
			static int sExecutionId = 300;

			public Win()
			{
				Engine.MessageBoxAnswer = 1;  // answers, not dialogs
				// Tests that save or open set this to a path first.
				Engine.FileDialogAnswer = "";
				Execution = new Execution(++sExecutionId, "Win" + sExecutionId);
				Main = Execution.AddThread("Main");
				Worker = Execution.AddThread("Worker");
				// Both threads report the same file and sequence names; the goto-location test
				// expects exactly these.
				foreach (var t in new[] { Main, Worker })
				{
					t.SequenceContext.FileDisplayName = "Seq.seq";
					t.SequenceContext.Sequence = "MainSequence";
				}
				// Fixed position and size, so the splitter test measures panel heights in a known
				// layout.
				Form.StartPosition = FormStartPosition.Manual;
				Form.Location = new System.Drawing.Point(0, 0);
				Form.Size = new System.Drawing.Size(1100, 800);
				Form.Show();
				Pump();
			}

			public ProfilerComponent Component { get { return Form.ProfilerComponent; } }
			public EventAnalyzer Analyzer { get { return Component.EventAnalyzer; } }
			/// <summary>
			/// Reads a private field of the form, for example a control by its designer name.
			/// </summary>
			public T Get<T>(string field) { return Field<T>(Form, field); }

			/// <summary>A new temporary file name, deleted with the window.</summary>
			public string Temp(string extension)
			{
				// A GUID in "N" format is 32 hex digits, so names do not collide. The file is not
				// created here, only recorded for deletion.
				mFiles.Add(Path.Combine(Path.GetTempPath(), "window-" + Guid.NewGuid().ToString("N") + extension));
				return mFiles[mFiles.Count - 1];
			}

			public void Log(string mechanism, Thread thread, string name, ProfilerStates state, string operation = "Execute")
			{
				// Posts one event; the thread's id and display name become the thread record the
				// analyzer groups by.
				Engine.LogProfilerAction(mechanism, "", thread.SequenceContext, thread.UniqueThreadId, thread.DisplayName, name, state, operation, 0.0, true, null);
			}

			public void Step(Thread thread, string name, int ms = 0)
			{
				// The step name is set on the context before logging, so both events carry it.
				thread.SequenceContext.StepName = name;
				// Start and complete events make one operation, with a duration of at least ms
				// milliseconds.
				Log("Step", thread, name, ProfilerStates.ProfilerStateStep);
				Sleep(ms);
				Log("Step", thread, name, ProfilerStates.ProfilerComplete);
			}

			/// <summary>Beta on Main, then Alpha on Worker holding lock Gamma, then Beta on Worker.</summary>
			public void LogScenario()
			{
				// Produces four operations from nine events: Beta@Main (2 events), Alpha@Worker
				// (2), Gamma@Worker (3: blocked, using, complete) and Beta@Worker (2). Gamma
				// starts after Alpha starts and ends before Alpha completes. The time-span, delete
				// and discard tests rely on these counts and this nesting.
				Step(Main, "Beta", 40);
				Worker.SequenceContext.StepName = "Alpha";
				Log("Step", Worker, "Alpha", ProfilerStates.ProfilerStateStep); Sleep(20);
				Log("Lock", Worker, "Gamma", ProfilerStates.ProfilerBlocked); Sleep(20);
				Log("Lock", Worker, "Gamma", ProfilerStates.ProfilerUsingResource); Sleep(40);
				Log("Lock", Worker, "Gamma", ProfilerStates.ProfilerComplete); Sleep(20);
				Log("Step", Worker, "Alpha", ProfilerStates.ProfilerComplete);
				Step(Worker, "Beta", 30);
				// The analyzer holds the events before this returns.
				Flush();
			}

			public void Flush()
			{
				// Logged events wait in a queue until this call moves them into the analyzer. Pump
				// then lets the resulting table and graph updates run.
				Form.ProcessPendingProfilerEvents();
				Pump();
			}

			/// <summary>
			/// Focus indexes this by (int)ProfilerTable, so the order must follow the numeric
			/// values of that enum.
			/// </summary>
			static readonly string[] sTables = { "summaryControl", "itemsControl", "executionsControl", "threadsControl", "operationsControl", "eventsControl" };

			/// <summary>Shows the table and gives its list the focus, as a click on it does.</summary>
			public Control Focus(ProfilerTable table)
			{
				// The table is shown first; a hidden list cannot take the focus.
				Form.ActiveTable = table;
				Pump();
				var control = Get<Control>(sTables[(int)table]);
				// Each table control holds exactly one SortableVirtualListView; Single throws
				// otherwise.
				control.Controls.OfType<SortableVirtualListView>().Single().Focus();
				Pump();
				// Copy, delete, select all, invert and help act on the focused table, so a missing
				// focus would make those tests check the wrong table.
				Assert.True(control.ContainsFocus, sTables[(int)table] + " has no focus");
				return control;
			}

			/// <summary>
			/// Item base name and thread display name, as "Beta@Main", in analyzer order.
			/// </summary>
			public string[] Operations() { return Analyzer.Operations.Select(o => o.ItemRecord.BaseName + "@" + o.ThreadRecord.DisplayName).ToArray(); }
			/// <summary>
			/// Returns -1 when no operation matches; the thread defaults to Worker.
			/// </summary>
			public int Index(string item, string thread = "Worker") { return Analyzer.Operations.FindIndex(o => o.ItemRecord.BaseName == item && o.ThreadRecord.DisplayName == thread); }

			/// <summary>
			/// Opens the item's menus (their DropDownOpening handlers run), clicks it, and answers the
			/// modal windows it opens, in order; one more is cancelled and fails the test.
			/// </summary>
			public void Click(string item, params Action<Form>[] answers)
			{
				// The item is found by its designer field name. Its parent menus are opened first
				// so that their opening handlers can enable or update it before the click.
				var menuItem = Get<ToolStripItem>(item);
				Open(menuItem.OwnerItem);
				Run(menuItem.PerformClick, answers);
			}

			/// <summary>Clicks an item that the submenu builds when it opens.</summary>
			public ToolStripItem ClickIn(string submenu, Func<ToolStripItem, bool> which, params Action<Form>[] answers)
			{
				// Single throws unless exactly one of the items the submenu built matches which.
				var menu = Get<ToolStripMenuItem>(submenu);
				Open(menu);
				var item = menu.DropDownItems.Cast<ToolStripItem>().Single(which);
				Run(item.PerformClick, answers);
				return item;
			}

			/// <summary>
			/// Recurses to the outermost menu first, so parents open before children. It stops at a
			/// null owner, which is the top level. Invoking OnDropDownShow raises DropDownOpening
			/// without drawing a drop-down.
			/// </summary>
			static void Open(ToolStripItem menu)
			{
				if (menu == null)
					return;
				Open(menu.OwnerItem);
				typeof(ToolStripDropDownItem).GetMethod("OnDropDownShow", Hidden).Invoke(menu, new object[] { EventArgs.Empty });
			}

			public void Run(Action action, params Action<Form>[] answers)
			{
				// Answers are used in the order the windows appear.
				var queue = new Queue<Action<Form>>(answers);
				// A window that has been answered can stay visible for a moment while it closes;
				// this set stops it from being answered twice.
				var answered = new HashSet<Form>();
				Exception failed = null;
				// Declared before assignment so the lambda can call itself to arm the next timer.
				Action arm = null;
				arm = () =>
				{
					// A modal window runs its own message loop, so this timer still ticks while
					// action() is blocked inside ShowDialog.
					var timer = new Timer { Interval = 50 };
					mTimers.Add(timer);
					timer.Tick += (s, e) =>
					{
						// The first visible modal form other than the profiler window that has not
						// yet been answered.
						var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Form && f.Visible && f.Modal && !answered.Contains(f));
						if (dialog == null)
							return;
						// Stopped before answering; this timer's job ends with this window.
						timer.Stop();
						answered.Add(dialog);
						// The next timer is armed before the answer runs. An answer such as
						// pressing colorButton opens a nested modal window and does not return
						// until that window closes.
						arm();  // a new timer, for the windows this answer opens
						try
						{
							if (queue.Count > 0)
								queue.Dequeue()(dialog);
							else
								throw new InvalidOperationException("unexpected " + dialog.GetType().Name + ": " + Text(dialog));
						}
						catch (Exception failure)
						{
							// Only the first failure is kept. Cancelling closes the window so the
							// command can return and the test can report the failure.
							failed = failed ?? failure;
							dialog.DialogResult = DialogResult.Cancel;
						}
					};
					timer.Start();
				};
				arm();
				// Captured before the command, while the profiler window still holds the focus.
				var focused = Focused(Form);
				try
				{
					action();
					Pump();
					// As on Windows, the control that had the focus gets it back after a modal window.
					if (focused != null && !focused.IsDisposed && !focused.Focused)
					{
						Form.Activate();
						focused.Focus();
						Pump();
					}
				}
				finally
				{
					// Disposes every timer armed during this call, including those armed by
					// answers. A leftover timer could otherwise answer a window opened by a later
					// call.
					foreach (var timer in mTimers)
						timer.Dispose();
					mTimers.Clear();
				}
				// Failures are raised only after the timers are gone.
				if (failed != null)
					throw new Exception("answering a modal window: " + failed.Message, failed);
				// Every queued answer must have been used; an expected window that never opened
				// fails here.
				Assert.Empty(queue);
			}

			/// <summary>
			/// Resets the profiler options to 0 and turns module profiling back on for every
			/// adapter, undoing what the filter and options tests change. File.Delete does not
			/// throw for a name whose file was never created.
			/// </summary>
			public void Dispose()
			{
				Form.Close();
				Form.Dispose();
				Engine.ProfilerOptions = 0;
				for (int i = 0; i < Engine.NumAdapters; i++)
					Engine.SetModuleProfiling(Engine.GetAdapter(i).KeyName, true);
				mFiles.ForEach(File.Delete);
			}
		}

		/// <summary>
		/// Searches the whole control tree; Single throws unless exactly one control of type T has
		/// that name.
		/// </summary>
		static T Find<T>(Form dialog, string name) where T : Control { return dialog.Controls.Find(name, true).OfType<T>().Single(); }

		/// <summary>
		/// Reads every virtual row through Items[i], in display order, each as the texts of its
		/// subitems.
		/// </summary>
		static string[][] Rows(Control view)
		{
			var list = view.Controls.OfType<SortableVirtualListView>().Single();
			return Enumerable.Range(0, list.VirtualListSize)
				.Select(i => list.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text).ToArray()).ToArray();
		}

		/// <summary>
		/// Asserts that the cell shows exactly six decimals with a period separator, then parses
		/// it.
		/// </summary>
		static double Number(string cell)
		{
			Assert.Matches(@"^\d+\.\d{6}$", cell);
			return double.Parse(cell, System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// The default tolerance is two units of the sixth decimal, which covers the table's
		/// rounding.
		/// </summary>
		static void Near(double expected, double actual, double tolerance = 2e-6) { Assert.InRange(actual, expected - tolerance, expected + tolerance); }

		[Fact]
		public void SaveWritesTheProfileAfterTheIncompleteOperationsWarning()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				// This step never completes, so the profile has one incomplete operation.
				w.Log("Step", w.Main, "Open", ProfilerStates.ProfilerStateStep);
				w.Flush();
				string path = w.Engine.FileDialogAnswer = w.Temp(".prof");
				// Cancelling at the warning writes nothing.
				w.Click("saveMenuItem", Answer(DialogResult.Cancel, "The profile has 1 incomplete operations."));
				Assert.False(File.Exists(path));
				w.Click("saveMenuItem", Answer(DialogResult.OK));
				// Once the warning is accepted, the saved file loads back into the same event item
				// names, in the same order.
				Assert.Equal(w.Analyzer.RawActionRecords.Select(a => a.ItemName), w.Analyzer.LoadActionRecords(path).Select(a => a.ItemName));

				// A file inside a directory that does not exist makes the save fail after the
				// warning, with an error box that the second answer accepts.
				w.Engine.FileDialogAnswer = Path.Combine(path + ".missing", "x.prof");
				w.Click("saveMenuItem", Answer(DialogResult.OK), b => { Assert.Equal("Unable to Save Profile", b.Text); b.DialogResult = DialogResult.OK; });
			});
		}

		[Fact]
		public void StoppingCollectionWithOpenOperationsKeepsThemOnNoAndDeletesThemOnYes()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				w.Log("Step", w.Main, "Open", ProfilerStates.ProfilerStateStep);
				var button = w.Get<Button>("collectDataButton");
				// The button is not a menu item, so Run is called directly. No keeps the open
				// operation and still pauses collection.
				w.Run(button.PerformClick, Answer(DialogResult.No, "1 operations have not finished."));
				Assert.False(w.Form.DataCollectionEnabled);
				Assert.Equal("Paused", button.Text);
				Assert.Contains("Open@Main", w.Operations());
				// Resuming asks nothing; any window here would fail the run.
				w.Run(button.PerformClick);
				Assert.True(w.Form.DataCollectionEnabled);
				Assert.Equal("Running", button.Text);
				// Yes deletes the incomplete operation, leaving the four finished ones.
				w.Run(button.PerformClick, Answer(DialogResult.Yes, "1 operations have not finished."));
				w.Flush();
				Assert.Equal(new[] { "Beta@Main", "Alpha@Worker", "Gamma@Worker", "Beta@Worker" }, w.Operations());
				Assert.Equal(0, w.Analyzer.NumberOfIncompleteOperations);
			});
		}

		[Fact]
		public void OpenReplacesTheDataPausesCollectionAndOffersToDeleteIncompleteOperations()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				w.Log("Step", w.Main, "Open", ProfilerStates.ProfilerStateStep);
				w.Flush();
				// The saved path also becomes the file dialog's answer for the Open command below.
				w.Form.SaveProfile(w.Engine.FileDialogAnswer = w.Temp(".prof"));
				w.Step(w.Main, "Later");
				w.Form.DiscardHiddenInformation = true;
				w.Flush();
				// The first window reports that collection was paused and that discarding was
				// turned off. The second offers to delete the loaded incomplete operation, and Yes
				// deletes it.
				w.Click("openMenuItem", Answer(DialogResult.OK, "paused because a profile was opened.\n\nDiscarding of hidden events was turned off"),
					Answer(DialogResult.Yes, "has 1 incomplete operations"));
				w.Flush();
				// "Later" is gone because opening replaced the data with the saved profile.
				Assert.Equal(new[] { "Beta@Main", "Alpha@Worker", "Gamma@Worker", "Beta@Worker" }, w.Operations());
				Assert.False(w.Form.DataCollectionEnabled);
				Assert.False(w.Form.DiscardHiddenInformation);
				w.Step(w.Main, "Live");
				w.Flush();
				// Collection stays paused after opening, so "Live" is not added and the count
				// stays 4.
				Assert.Equal(4, w.Analyzer.Operations.Count);
			});
		}

		[Fact]
		public void MergeAddsTheOtherProfileWhereChosenColouredOnUniqueThreadsOrCancels()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				var saved = w.Analyzer.Operations.Select(o => o.StartTime).ToList();
				// The four operations are saved, then the data is cleared, so the first merge goes
				// into an empty profile.
				w.Form.SaveProfile(w.Engine.FileDialogAnswer = w.Temp(".prof"));
				w.Get<Button>("clearButton").PerformClick();
				w.Flush();

				// Before the data, into none: the records keep their times; no colour.
				w.Click("mergeMenuItem", d =>
				{
					Find<ComboBox>(d, "dataPositionComboBox").SelectedIndex = 1;
					Find<RadioButton>(d, "doNotMarkRadioButton").Checked = true;
					Press(d, "okButton");
				}, Answer(DialogResult.OK, "paused"));
				w.Flush();
				// Merged into no data, the records keep their original start times.
				Assert.Equal(saved, w.Analyzer.Operations.Select(o => o.StartTime));
				Assert.All(w.Analyzer.Operations, o => Assert.Null(o.FirstAction.Color));
				Assert.False(w.Form.DataCollectionEnabled);

				// After the data, in a chosen colour, on new threads.
				w.Click("mergeMenuItem", d =>
				{
					Find<ComboBox>(d, "dataPositionComboBox").SelectedIndex = 2;
					Find<CheckBox>(d, "moveToUniqueThreadsCheckBox").Checked = true;
					Field<ColorDialog>(d, "colorDialog1").Color = Color.Teal;
					Press(d, "colorButton");  // opens the colour dialog: the next answer
					Press(d, "okButton");
				}, colours => colours.DialogResult = DialogResult.OK);
				w.Flush();
				var merged = w.Component.OperationSelection.SelectedItems;
				Assert.Equal(new[] { "Beta", "Alpha", "Gamma", "Beta" }, merged.Select(o => o.ItemRecord.BaseName));
				Assert.All(merged, o => Assert.Equal(Color.Teal.ToArgb(), o.FirstAction.Color.Value.ToArgb()));
				// Merged after the data, the new block starts where the first four operations end.
				Assert.Equal(w.Analyzer.Operations.Take(4).Max(o => o.EndTime), merged.Min(o => o.StartTime));
				Assert.All(merged, o => Assert.DoesNotContain(o.ThreadRecord.UniqueThreadId, new[] { w.Main.UniqueThreadId, w.Worker.UniqueThreadId }));
				// The first merge reused Main and Worker; this one adds two new threads.
				Assert.Equal(4, w.Analyzer.Threads.Count);
				// Again: new threads, not the ones the last merge made.
				w.Click("mergeMenuItem", d => { Find<CheckBox>(d, "moveToUniqueThreadsCheckBox").Checked = true; Press(d, "okButton"); });
				w.Flush();
				// Another two threads, for six in all.
				Assert.Equal(6, w.Analyzer.Threads.Count);

				w.Click("mergeMenuItem", d => Press(d, "cancelButton"));
				w.Flush();
				// Three merges of four operations each; the cancelled merge adds none.
				Assert.Equal(12, w.Analyzer.Operations.Count);
			});
		}

		[Fact]
		public void DiffReducesTheMatchedOperationsOfTheTwoSelectedThreads()
		{
			OnUiThread(w =>
			{
				// S takes 100 ms on Main and 30 ms on Worker. U exists only on Worker, so it has
				// no match.
				w.Step(w.Main, "S", 100);
				w.Step(w.Worker, "S", 30);
				w.Step(w.Worker, "U");
				w.Flush();
				double longer = w.Analyzer.Operations[w.Index("S", "Main")].Duration, shorter = w.Analyzer.Operations[w.Index("S")].Duration;
				w.Component.ThreadSelection.SelectionIndices = new List<int> { 0 };
				// With only one thread selected, the diff dialog is accepted and the command then
				// reports the selection error.
				w.Click("diffSelectedThreadsToolStripMenuItem", d => Press(d, "okButton"), Answer(DialogResult.OK, "Select exactly two threads"));
				w.Component.ThreadSelection.SelectionIndices = new List<int> { 0, 1 };
				w.Click("diffSelectedThreadsToolStripMenuItem", d =>
				{
					Find<CheckBox>(d, "moveToUniqueThreadsCheckBox").Checked = true;
					Press(d, "okButton");
				}, Answer(DialogResult.OK, "1 pairs of operations were compared.\n1 operations had no match."));
				w.Flush();
				var pair = w.Analyzer.Operations.Where(o => o.ItemRecord.BaseName == "S").OrderBy(o => o.Duration).ToList();
				// Each matched pair loses the shorter duration: with 100 ms and 30 ms, one S
				// becomes 0 and the other about 0.07 s.
				Assert.Equal(0, pair[0].Duration);
				Near(longer - shorter, pair[1].Duration, 1e-9);
				Assert.All(pair, o => Assert.Equal(Color.Beige.ToArgb(), o.FirstAction.Color.Value.ToArgb()));
				Assert.All(pair, o => Assert.DoesNotContain(o.ThreadRecord.UniqueThreadId, new[] { w.Main.UniqueThreadId, w.Worker.UniqueThreadId }));
				Assert.NotEqual(pair[0].ThreadRecord, pair[1].ThreadRecord);
				// The unmatched U stays on Worker.
				Assert.Equal(w.Worker.UniqueThreadId, w.Analyzer.Operations[w.Index("U")].ThreadRecord.UniqueThreadId);

				// After a Load, the diff of the two new threads makes two more.
				string path = w.Temp(".prof");
				w.Form.SaveProfile(path);
				w.Form.LoadProfile(path);
				w.Flush();
				var before = w.Analyzer.Threads.Select(t => t.Id).ToList();
				// Selects the two threads the diff created, by their positions in the reloaded
				// thread list.
				w.Component.ThreadSelection.SelectionIndices = pair.Select(o => w.Analyzer.Threads.FindIndex(t => t.UniqueThreadId == o.ThreadRecord.UniqueThreadId)).ToList();
				w.Click("diffSelectedThreadsToolStripMenuItem", d =>
				{
					Find<CheckBox>(d, "moveToUniqueThreadsCheckBox").Checked = true;
					Press(d, "okButton");
				}, Answer(DialogResult.OK, "1 pairs"));
				w.Flush();
				pair = w.Analyzer.Operations.Where(o => o.ItemRecord.BaseName == "S").ToList();
				// The second diff again makes two threads whose ids were not present before it.
				Assert.All(pair, o => Assert.DoesNotContain(o.ThreadRecord.Id, before));
				Assert.NotEqual(pair[0].ThreadRecord, pair[1].ThreadRecord);
			});
		}

		[Fact]
		public void MoveSendsTheSelectedOperationsToAThreadOrANewOneAndCancelKeepsThem()
		{
			OnUiThread(w =>
			{
				w.Step(w.Main, "A");
				w.Step(w.Main, "B");
				w.Step(w.Worker, "C");
				w.Flush();
				Func<string, string> threadOf = item => w.Analyzer.Operations.Single(o => o.ItemRecord.BaseName == item).ThreadRecord.UniqueThreadId;
				Action<string, int, string> move = (item, choice, button) =>
				{
					// Selects only the named operation before opening the move dialog.
					w.Component.OperationSelection.SelectionIndices = new List<int> { w.Analyzer.Operations.FindIndex(o => o.ItemRecord.BaseName == item) };
					// In threadComboBox, index 0 means a new thread and index i + 1 means the
					// analyzer's thread i.
					w.Click("moveSelectedOperationsMenuItem", d => { Find<ComboBox>(d, "threadComboBox").SelectedIndex = choice; Press(d, button); });
					w.Flush();
				};
				move("A", 1 + w.Analyzer.Threads.FindIndex(t => t.UniqueThreadId == w.Worker.UniqueThreadId), "okButton");
				Assert.Equal(w.Worker.UniqueThreadId, threadOf("A"));
				// The selection follows the moved operation.
				Assert.Equal("A", w.Component.OperationSelection.SelectedItems.Single().ItemRecord.BaseName);

				move("B", 0, "okButton");
				Assert.DoesNotContain(threadOf("B"), new[] { w.Main.UniqueThreadId, w.Worker.UniqueThreadId });
				// Main has no operations left, so only Worker and the new thread are listed.
				Assert.Equal(2, w.Analyzer.Threads.Count);

				move("C", 0, "cancelButton");
				Assert.Equal(w.Worker.UniqueThreadId, threadOf("C"));
				Assert.Equal(2, w.Analyzer.Threads.Count);
				// Cancel leaves the operation, the thread count and Worker's name unchanged.
				Assert.Equal("Worker", w.Analyzer.Threads.Single(t => t.UniqueThreadId == w.Worker.UniqueThreadId).DisplayName);

				move("C", 0, "okButton");
				// Worker still holds A, so a new thread for C makes three.
				Assert.Equal(3, w.Analyzer.Threads.Count);
			});
		}

		[Fact]
		public void DeleteRemovesTheEventsBehindTheSelectionOnlyWhenConfirmed()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				w.Focus(ProfilerTable.Operations);
				w.Component.OperationSelection.SelectionIndices = new List<int> { w.Index("Gamma") };
				// With the Operations table focused, the command deletes the selected operation,
				// and its message counts Gamma's three events.
				w.Click("deleteMenuItem", Answer(DialogResult.Cancel, "Delete the 1 selected operation?\nThis deletes 3 events."));
				w.Flush();
				Assert.Equal(9, w.Analyzer.RawActionRecords.Count);
				w.Click("deleteMenuItem", Answer(DialogResult.OK));
				w.Flush();
				Assert.Equal(new[] { "Beta@Main", "Alpha@Worker", "Beta@Worker" }, w.Operations());
				// Nine events minus Gamma's three.
				Assert.Equal(6, w.Analyzer.RawActionRecords.Count);

				// One selected event takes the other events of its operation along.
				w.Focus(ProfilerTable.Events);
				w.Component.ActionSelection.SelectionIndices = new List<int> { w.Analyzer.Actions.FindIndex(a => a.ItemName == "Alpha") };
				// Alpha's start event is selected; its completion event is the "1 more" that goes
				// with it.
				w.Click("deleteMenuItem", Answer(DialogResult.OK, "1 more events"));
				w.Flush();
				Assert.Equal(new[] { "Beta@Main", "Beta@Worker" }, w.Operations());
			});
		}

		[Fact]
		public void ClearDropsEverythingPostedBeforeNowOrAfterTheDelay()
		{
			OnUiThread(w =>
			{
				w.Step(w.Main, "Analyzed");
				w.Flush();
				// Posted but not flushed, so it is still queued when Clear runs.
				w.Step(w.Main, "Queued");
				w.Get<Button>("clearButton").PerformClick();
				w.Step(w.Main, "After");
				w.Flush();
				// Clear dropped both the analyzed event and the queued one; only the later step
				// remains.
				Assert.Equal(new[] { "After@Main" }, w.Operations());

				var start = DateTime.UtcNow;
				w.Form.DelayedClear(0.4);
				w.Flush();
				// Right after the request, the two events of "After" are still there.
				Assert.Equal(2, w.Analyzer.RawActionRecords.Count);
				while (w.Analyzer.RawActionRecords.Count > 0 && DateTime.UtcNow < start.AddSeconds(10))
					Pump();
				Assert.Empty(w.Analyzer.RawActionRecords);
				// The clear did not happen before the 0.4 second delay.
				Assert.InRange((DateTime.UtcNow - start).TotalSeconds, 0.4, 10);
			});
		}

		[Fact]
		public void CopyPutsTheSelectedRowsOfTheFocusedTableOnTheClipboard()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				var operations = w.Focus(ProfilerTable.Operations);
				w.Component.OperationSelection.SelectionIndices = new List<int> { 0, 2 };
				Pump();
				w.Click("copyMenuItem");
				// The first line is the header; the rest are the selected rows, tab-joined.
				var lines = Clipboard.GetText().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
				var rows = Rows(operations);
				Assert.Equal(new[] { string.Join("\t", rows[0]), string.Join("\t", rows[2]) }, lines.Skip(1));
				Assert.StartsWith("Index\tOperation\tState\tItem\t", lines[0]);
				// Row 2 is Gamma, the lock operation, while it held the resource.
				Assert.StartsWith("2\tLock: Execute\tResource\tGamma\t", lines[2]);
			});
		}

		[Fact]
		public void SelectAllAndInvertActOnTheFocusedTable()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				w.Focus(ProfilerTable.Threads);
				w.Click("selectAllMenuItem");
				Assert.Equal(new[] { 0, 1 }, w.Component.ThreadSelection.SelectionIndices);
				// Select all touched only the focused Threads table.
				Assert.Empty(w.Component.OperationSelection.SelectionIndices);

				w.Focus(ProfilerTable.Operations);
				w.Component.OperationSelection.SelectionIndices = new List<int> { 1 };
				w.Click("invertSelectionMenuItem");
				// Inverting {1} among four operations gives {0, 2, 3}; the thread selection stays
				// as it was.
				Assert.Equal(new[] { 0, 2, 3 }, w.Component.OperationSelection.SelectionIndices);
				Assert.Equal(new[] { 0, 1 }, w.Component.ThreadSelection.SelectionIndices);
			});
		}

		[Fact]
		public void TimeSpanCommandsSelectTheIntersectingOrTheContainedOperations()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				int alpha = w.Index("Alpha"), gamma = w.Index("Gamma");
				w.Component.OperationSelection.SelectionIndices = new List<int> { gamma };
				w.Click("selectAllIntersectingTimespanMenuItem");
				// Alpha's span contains Gamma's, so Alpha intersects it. Both Betas lie entirely
				// before or after it.
				Assert.Equal(new[] { alpha, gamma }, w.Component.OperationSelection.SelectionIndices);
				// The command also makes the Operations table the active one.
				Assert.Equal(ProfilerTable.Operations, w.Form.ActiveTable);

				w.Component.OperationSelection.SelectionIndices = new List<int> { gamma };
				w.Click("selectAllWithinTimespanMenuItem");
				// Only Gamma lies wholly within its own span.
				Assert.Equal(new[] { gamma }, w.Component.OperationSelection.SelectionIndices);
			});
		}

		[Fact]
		public void SelectAssociatedReplacesThatKindOfSelectionWithTheRelatedRecords()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				var c = w.Component;
				int main = w.Analyzer.Threads.FindIndex(t => t.DisplayName == "Main");
				c.ThreadSelection.SelectionIndices = new List<int> { main };
				// The table shows the selection made before it was first shown.
				w.Form.ActiveTable = ProfilerTable.Threads;
				Pump();
				Assert.Equal(new[] { main }, w.Get<Control>("threadsControl").Controls.OfType<SortableVirtualListView>().Single().SelectedIndices.Cast<int>());
				w.Focus(ProfilerTable.Threads);
				c.OperationSelection.SelectionIndices = new List<int> { w.Index("Gamma") };
				w.Click("selectOperationsMenuItem");
				// Replaces the operation selection with the operations of the selected Main
				// thread: only Beta@Main.
				Assert.Equal(new[] { w.Index("Beta", "Main") }, c.OperationSelection.SelectionIndices);
				Assert.Equal(w.Index("Beta", "Main"), c.OperationSelection.FocusIndex);
				w.Click("selectItemsMenuItem");
				Assert.Equal(new[] { "Beta" }, c.ItemSelection.SelectedItems.Select(i => i.BaseName));

				w.Focus(ProfilerTable.Operations);
				c.OperationSelection.SelectionIndices = new List<int> { w.Index("Gamma") };
				w.Click("selectThreadsMenuItem");
				Assert.Equal(new[] { "Worker" }, c.ThreadSelection.SelectedItems.Select(t => t.DisplayName));
				w.Click("selectEventsMenuItem");
				// Gamma's operation has three events.
				Assert.Equal(new[] { "Gamma", "Gamma", "Gamma" }, c.ActionSelection.SelectedItems.Select(a => a.ItemName));
			});
		}

		/// <summary>A module call of the adapter, on the thread.</summary>
		static void LogModule(Win w, Thread thread, string name, string adapter)
		{
			// The adapter name is set only for these two events and cleared afterwards, so later
			// events carry none.
			thread.SequenceContext.AdapterKeyName = adapter;
			w.Log("StepModule", thread, name, ProfilerStates.ProfilerStateStep);
			w.Log("StepModule", thread, name, ProfilerStates.ProfilerComplete);
			thread.SequenceContext.AdapterKeyName = null;
		}

		[Fact]
		public void MechanismAdapterAndProcessModelFiltersHideOperationsAndShowingUncollectedDataAsksTheEngine()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				// A .NET module call, shown by default.
				LogModule(w, w.Main, "Mod", "DotNet Adapter");
				w.Main.SequenceContext.FromProcessModel = true;
				w.Step(w.Main, "Model");
				w.Flush();
				Assert.Contains("Mod@Main", w.Operations());
				// Steps from the process model are hidden by default.
				Assert.DoesNotContain("Model@Main", w.Operations());
				w.Click("showProcessModelsMenuItem");
				w.Flush();
				Assert.Contains("Model@Main", w.Operations());
				w.Click("showProcessModelsMenuItem");
				Func<ToolStripItem, bool> dotNet = i => i.Text == ".NET";
				w.Click("showLocksMenuItem");
				w.ClickIn("showCodeModulesSubMenuItem", dotNet);
				w.Flush();
				// The lock and the .NET module call are now hidden as well.
				Assert.Equal(new[] { "Beta@Main", "Alpha@Worker", "Beta@Worker" }, w.Operations());

				// The engine collects neither; showing them asks it to, and a no keeps them hidden.
				w.Engine.ProfilerOptions = 32 | 4;
				w.Engine.SetModuleProfiling("DotNet Adapter", false);
				// The engine's message box now answers 0, which the window takes as no.
				w.Engine.MessageBoxAnswer = 0;
				w.Click("showLocksMenuItem");
				Assert.Contains("Change the settings to collect it?", w.Engine.LastMessageBoxText);
				w.ClickIn("showCodeModulesSubMenuItem", dotNet);
				w.Flush();
				Assert.Equal(3, w.Analyzer.Operations.Count);
				// The refusal left the options at 36 and module profiling off, so both stay hidden
				// and the count stays at 3.
				Assert.Equal(32 | 4, w.Engine.ProfilerOptions);
				Assert.False(w.Engine.GetModuleProfiling("DotNet Adapter"));

				w.Engine.MessageBoxAnswer = 1;
				w.Click("showLocksMenuItem");
				w.ClickIn("showCodeModulesSubMenuItem", dotNet);
				w.Flush();
				// Accepting cleared bit 32, taking the options from 36 to 4, and turned module
				// profiling back on.
				Assert.Equal(4, w.Engine.ProfilerOptions);
				Assert.True(w.Engine.GetModuleProfiling("DotNet Adapter"));
				// The four scenario operations plus Mod. Model is hidden again, because
				// showProcessModelsMenuItem was clicked a second time above.
				Assert.Equal(5, w.Analyzer.Operations.Count);
			});
		}

		[Fact]
		public void ShowWaitsMakesBlockedTimePartOfTheOperations()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				var gamma = w.Analyzer.Operations[w.Index("Gamma")];
				w.Component.OperationSelection.SelectionIndices = new List<int> { w.Index("Gamma") };
				// Reads the summary's "Time span of selected operations" value after a Flush.
				Func<double> span = () => { w.Flush(); return Number(Rows(w.Get<Control>("summaryControl")).Single(r => r[0] == "Time span of selected operations")[1]); };
				Near(gamma.Duration, span());
				w.Click("showWaitsMenuItem");
				// With waits not shown, Gamma's blocked time leaves its span.
				Near(gamma.Duration - gamma.TimeBlocked, span());
				Assert.False(w.Component.ShowWaits);
				w.Click("showWaitsMenuItem");
				Near(gamma.Duration, span());
			});
		}

		[Fact]
		public void TheMinimumLengthBoxHidesShorterOperations()
		{
			OnUiThread(w =>
			{
				w.Step(w.Main, "Short");
				w.Step(w.Main, "Long", 80);
				w.Step(w.Worker, "Brief");
				w.Flush();
				var box = w.Get<NumericUpDown>("minimumOperationLengthNumericUpDown");
				// 0.04 s hides Short and Brief, which had no sleep, and keeps the 80 ms Long.
				box.Value = 0.04m;
				w.Flush();
				Assert.Equal(new[] { "Long@Main" }, w.Operations());
				// Two events each from the two hidden operations.
				Assert.Equal("4", Rows(w.Get<Control>("summaryControl")).Single(r => r[0] == "Events hidden as too short")[1]);
				box.Value = 0;
				w.Flush();
				Assert.Equal(3, w.Analyzer.Operations.Count);
			});
		}

		[Fact]
		public void DiscardHiddenEventsDropsThemForGoodOnlyWhenConfirmed()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				w.Click("showLocksMenuItem");
				w.Flush();
				// Hiding locks leaves Gamma's three events hidden; Cancel keeps all nine.
				w.Click("discardHiddenEventsMenuItem", Answer(DialogResult.Cancel, "The 3 hidden events"));
				w.Flush();
				Assert.Equal(9, w.Analyzer.RawActionRecords.Count);
				w.Click("discardHiddenEventsMenuItem", Answer(DialogResult.OK));
				w.Flush();
				// Nine events minus Gamma's three.
				Assert.Equal(6, w.Analyzer.RawActionRecords.Count);
				w.Click("showLocksMenuItem");
				w.Flush();
				// Discarded events do not come back when locks are shown again.
				Assert.DoesNotContain("Gamma@Worker", w.Operations());
				// This click opens no window, so it needs no answer.
				w.Click("discardHiddenEventsMenuItem");
				Assert.False(w.Form.DiscardHiddenInformation);
			});
		}

		[Fact]
		public void TimeUnitsSetTheLabelTheBoxAndTheTableTimes()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				var gamma = w.Analyzer.Operations[w.Index("Gamma")];
				var box = w.Get<NumericUpDown>("minimumOperationLengthNumericUpDown");
				// The box holds seconds until the unit changes.
				box.Value = 0.002m;
				// Column 8 of Gamma's row in the operations table.
				Func<double> duration = () => { w.Flush(); return Number(Rows(w.Get<Control>("operationsControl"))[w.Index("Gamma")][8]); };
				w.Click("millisecondsMenuItem");
				Assert.Equal("Hide operations shorter than (ms):", w.Get<Label>("hideShortOperationsLabel").Text);
				// Switching to milliseconds turns 0.002 s into 2.
				Assert.Equal(2m, box.Value);
				// The tolerance allows for rounding to six decimals, scaled by 1000.
				Near(gamma.Duration * 1000, duration(), 2e-3);
				w.Click("secondsMenuItem");
				Assert.Equal("Hide operations shorter than (s):", w.Get<Label>("hideShortOperationsLabel").Text);
				Assert.Equal(0.002m, box.Value);
				Near(gamma.Duration, duration());
			});
		}

		[Fact]
		public void TableTimesCountFromTheFirstEventOrFromTheEnginesStart()
		{
			OnUiThread(w =>
			{
				double before = w.Engine.SecondsSinceStart;
				w.LogScenario();
				double after = w.Engine.SecondsSinceStart;
				var gamma = w.Analyzer.Operations[w.Index("Gamma")];
				double first = w.Analyzer.Operations[w.Index("Beta", "Main")].StartTime;
				var operations = w.Get<Control>("operationsControl");
				var events = w.Get<Control>("eventsControl");
				// By default the first event's time, column 4, is 0.
				Assert.Equal(0, Number(Rows(events)[0][4]));
				Near(gamma.StartTime - first, Number(Rows(operations)[w.Index("Gamma")][6]));
				w.Form.TimeOriginInTables = TimeOrigin.ApplicationStartup;
				w.Flush();
				// From application startup, the first event falls between the engine clock
				// readings taken before and after logging.
				Assert.InRange(Number(Rows(events)[0][4]), before, after);
				Near(gamma.StartTime, Number(Rows(operations)[w.Index("Gamma")][6]));
			});
		}

		[Fact]
		public void ActiveGraphShowsItsTabAndTheSplitterPercentageMovesTheSplitter()
		{
			OnUiThread(w =>
			{
				var itemGraph = w.Get<Control>("itemGraph");
				var threadGraph = w.Get<Control>("threadGraph");
				w.Form.ActiveGraph = ProfilerGraph.ThreadUsagePerItem;
				Pump();
				Assert.True(threadGraph.Visible);
				Assert.False(itemGraph.Visible);
				w.Form.ActiveGraph = ProfilerGraph.ItemUsagePerThread;
				Pump();
				Assert.True(itemGraph.Visible);
				Assert.False(threadGraph.Visible);

				var split = w.Get<SplitContainer>("graphsVersusListsSplitContainer");
				w.Form.GraphsAndTablesSplitterPercentage = 0;
				Pump();
				// At 0 percent, the top panel shrinks to its minimum size, within one pixel.
				Near(split.Panel1MinSize, split.Panel1.Height, 1);
				w.Form.GraphsAndTablesSplitterPercentage = 100;
				Pump();
				Near(split.Panel2MinSize, split.Panel2.Height, 1);
				w.Form.GraphsAndTablesSplitterPercentage = 50;
				Pump();
				// At 50 percent, both panels get equal room above their minimums, within two
				// pixels.
				Near(split.Panel1.Height - split.Panel1MinSize, split.Panel2.Height - split.Panel2MinSize, 2);
			});
		}

		[Fact]
		public void TheOptionsDialogWritesTheSettingsOnOkAndTheLogFileGetsTheCompletedOperations()
		{
			OnUiThread(w =>
			{
				string log = w.Temp(".txt");
				w.Click("optimizeProfilingSpeedMenuItem", d =>
				{
					// Clearing this box sets bit 32 of the engine's profiler options, as the next
					// assert checks.
					Find<CheckBox>(d, "includeSynchronizationCheckBox").Checked = false;
					Find<CheckBox>(d, "limitNumberOfEventsCheckBox").Checked = true;
					Find<NumericUpDown>(d, "maximumNumberOfEventsNumericUpDown").Value = 500;
					Find<TextBox>(d, "operationsFileLoggingTextbox").Text = log;
					Press(d, "okButton");
				});
				Assert.Equal(32, w.Engine.ProfilerOptions & 32);
				Assert.True(w.Form.LimitNumberOfEvents);
				Assert.Equal(500, w.Form.NumberOfEventsLimit);
				Assert.Equal(log, w.Form.OperationsLogFile);
				// Changing the collected data reports what is now hidden through the engine's
				// message box.
				Assert.Contains("Data that is no longer collected is now hidden.", w.Engine.LastMessageBoxText);

				w.LogScenario();  // the engine no longer collects the lock
				Assert.Equal(new[] { "Beta@Main", "Alpha@Worker", "Beta@Worker" }, w.Operations());
				var lines = File.ReadAllLines(log);
				Assert.StartsWith("Operation\tState\tItem\t", lines[0]);
				// The log gets one line per completed operation, with the item name in column 2.
				Assert.Equal(new[] { "Beta", "Alpha", "Beta" }, lines.Skip(1).Select(l => l.Split('\t')[2]));

				w.Click("optimizeProfilingSpeedMenuItem", d =>
				{
					Find<CheckBox>(d, "limitNumberOfEventsCheckBox").Checked = false;
					// Clearing the log takes effect at once, even though the dialog is then
					// cancelled.
					Press(d, "clearOperationsLogFileButton");
					Press(d, "viewOperationLogFileButton");
					Press(d, "cancelButton");
				});
				Assert.Equal(new[] { lines[0] }, File.ReadAllLines(log));
				Assert.Equal(log, w.Engine.LastExternalViewerPath);
				// Cancel kept the event limit on.
				Assert.True(w.Form.LimitNumberOfEvents);
			});
		}

		[Fact]
		public void GotoLocationAsksTheEngineToShowTheFocusedOperationsStep()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				w.Focus(ProfilerTable.Operations);
				w.Component.OperationSelection.SelectionIndices = new List<int> { w.Index("Gamma") };
				w.Component.OperationSelection.SetFocusToSelection();
				// The goto commands report the location through the application manager's UI
				// message.
				var appMgr = (ApplicationMgr)w.Engine.GetInternalOption(InternalOptions.InternalOptionAppMgr);
				Locations located = null;
				AfterUIMessageEventHandler handler = m => { if (m.Event == UIMessageCodes.UIMsg_Locate) located = (Locations)m.ActiveXData; };
				appMgr.AfterUIMessageEvent += handler;
				try
				{
					Func<string, Location> go = submenu =>
					{
						located = null;
						// Clicks the only item the submenu builds, then pumps up to 500 times for
						// the message.
						w.ClickIn(submenu, i => true);
						for (int i = 0; i < 500 && located == null; i++)
							Pump();
						Assert.True(located.LocationFound);
						return located[0];
					};
					var file = go("gotoSequenceFileMenuItem");
					// The file location has no execution, so its id is 0.
					Assert.Equal(new object[] { "Seq.seq", "MainSequence", 0 }, new object[] { file.FilePath, file.SequenceName, file.ExecutionId });
					var execution = go("gotoExecutionMenuItem");
					// The focused Gamma operation ran on Worker, in this window's execution.
					Assert.Equal(new object[] { "MainSequence", w.Execution.Id, w.Worker.Id }, new object[] { execution.SequenceName, execution.ExecutionId, execution.ThreadId });
				}
				finally { appMgr.AfterUIMessageEvent -= handler; }
			});
		}

		[Fact]
		public void HelpShowsTheOverviewOrTheTopicOfTheFocusedView()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				w.Click("helpOverviewMenuItem");
				// The overview command records one topic id.
				Assert.Equal(9920, w.Engine.LastHelpTopicId);
				w.Focus(ProfilerTable.Operations);
				w.Click("helpTopicMenuItem");
				// The focused Operations table leads to its own topic.
				Assert.Equal(9927, w.Engine.LastHelpTopicId);
				w.Get<Control>("itemGraph").Focus();
				Pump();
				w.Click("helpTopicMenuItem");
				// The focused item graph leads to another topic.
				Assert.Equal(9921, w.Engine.LastHelpTopicId);
				w.Get<Control>("minimumOperationLengthNumericUpDown").Focus();
				Pump();
				w.Click("helpTopicMenuItem");
				Assert.False(w.Get<ToolStripItem>("helpTopicMenuItem").Enabled);
				// With the numeric box focused, the help item is disabled, and the last topic id
				// is left unchanged.
				Assert.Equal(9921, w.Engine.LastHelpTopicId);
			});
		}

		[Fact]
		public void ResetToDefaultsRestoresTheViewAndHidesWhatTheEngineDoesNotCollect()
		{
			OnUiThread(w =>
			{
				w.LogScenario();
				w.Click("showLocksMenuItem");
				w.Click("showWaitsMenuItem");
				w.Click("millisecondsMenuItem");
				w.Get<NumericUpDown>("minimumOperationLengthNumericUpDown").Value = 5;
				w.Form.ActiveTable = ProfilerTable.Events;
				w.Flush();
				w.Form.ResetToDefaults();
				w.Flush();
				// Reset shows the hidden lock again.
				Assert.Equal(4, w.Analyzer.Operations.Count);
				Assert.True(w.Component.ShowWaits);
				Assert.Equal(TimeUnits.Seconds, w.Form.TimeUnits);
				Assert.Equal(0m, w.Get<NumericUpDown>("minimumOperationLengthNumericUpDown").Value);
				Assert.Equal(ProfilerTable.Summary, w.Form.ActiveTable);

				// With bit 32 set, as after the options dialog in the options test, a reset hides
				// the lock Gamma and reports it.
				w.Engine.ProfilerOptions = 32;
				w.Form.ResetToDefaults();
				w.Flush();
				Assert.Equal(new[] { "Beta@Main", "Alpha@Worker", "Beta@Worker" }, w.Operations());
				Assert.Contains("Data that is no longer collected is now hidden.", w.Engine.LastMessageBoxText);
			});
		}
	}
}
