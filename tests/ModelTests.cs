/*
 * Checks the analysis model without any view: actions logged through a Fixture and UI messages
 * posted to its engine must, after a Flush, come out as the expected operations, items, threads
 * and executions. Other tests cover nesting levels on one thread, clearing, saving and loading a
 * profile, the mapping of mechanism names, the packed property text of an output message and the
 * limits on kept events. Short sleeps between actions give them distinct times, so durations and
 * orderings can be asserted.
 */
using System.Linq;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Profiler;
using Xunit;

namespace Profiler.Tests
{
	public class ModelTests
	{
		/// <summary>
		/// 20 ms apart; Init spans two pauses, about 40 ms, hence its lower bound of 0.03 s below.
		/// </summary>
		static void Pause() { System.Threading.Thread.Sleep(20); }

		[Fact]
		public void LoggedActionsBecomeOperationsItemsThreadsAndExecutions()
		{
			using (var f = new Fixture())
			{
				f.Step(f.Main, "Init", ProfilerStates.ProfilerStateStep); Pause();
				f.Step(f.Worker, "Measure", ProfilerStates.ProfilerStateStep); Pause();
				f.Step(f.Main, "Init", ProfilerStates.ProfilerComplete); Pause();
				// L1 is blocked, then in use, then done, all while Measure runs on Worker, so the
				// lock nests inside that step.
				f.Log("Lock", f.Worker, "L1", ProfilerStates.ProfilerBlocked); Pause();
				f.Log("Lock", f.Worker, "L1", ProfilerStates.ProfilerUsingResource); Pause();
				f.Log("Lock", f.Worker, "L1", ProfilerStates.ProfilerComplete); Pause();
				f.Step(f.Worker, "Measure", ProfilerStates.ProfilerComplete);

				// Marking the execution as a lot controller, then Identified with serial SN-1 and
				// the begin and end of testing, are expected to yield the UUT operation SN-1 and
				// the Lot operation asserted below.
				f.Execution.RunTimeVariables.Attributes.SetValBoolean("NI.SemiconductorModule.IsLotController", 1, true);
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_ModelState_Identified, f.Execution, f.Main, stringData: "SN-1"));
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_ModelState_BeginTesting, f.Execution, f.Main, activeXData: f.Main.SequenceContext)); Pause();
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_ModelState_TestingComplete, f.Execution, f.Main, activeXData: f.Main.SequenceContext)); Pause();
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_EndExecution, f.Execution)); Pause();
				// Break and Resume each give one zero-length suspension mark per thread: two
				// messages on two threads make the four asserted below.
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_BreakOnBreakpoint, f.Execution, f.Main, isSynchronous: true)); Pause();
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_ResumeFromBreak, f.Execution, f.Main, isSynchronous: true));
				f.Flush();

				// Init, Measure, L1, SN-1, the lot and four suspension marks.
				Assert.Equal(9, f.Analyzer.Operations.Count);
				var init = f.Operation("Init");
				var measure = f.Operation("Measure");
				var lockOperation = f.Operation("L1");
				Assert.Equal("Main", init.ThreadRecord.DisplayName);
				Assert.Equal("Worker", measure.ThreadRecord.DisplayName);
				Assert.True(init.Complete && measure.Complete && lockOperation.Complete);
				Assert.InRange(init.Duration, 0.03, 5);
				// L1 starts and ends inside Measure's span.
				Assert.InRange(lockOperation.StartTime, measure.StartTime, lockOperation.EndTime);
				Assert.InRange(lockOperation.EndTime, lockOperation.StartTime, measure.EndTime);
				// Each state lasted one 20 ms pause.
				Assert.True(lockOperation.TimeBlocked > 0.01 && lockOperation.TimeInUse > 0.01);
				var uut = f.Operation("SN-1");
				Assert.Equal(MechanismFlags.UUT, uut.ItemRecord.MechanismFlag);
				Assert.True(uut.Complete && uut.StartTime > measure.EndTime);
				// The lot ends with no context; its empty names keep those it began with.
				var lot = f.Analyzer.Operations.Single(o => o.ItemRecord.MechanismFlag == MechanismFlags.Lot);
				Assert.True(lot.Complete && lot.EndTime >= uut.EndTime);
				// Main's context still names Init, its last step, along with the fixture's
				// sequence and file.
				Assert.Equal(new[] { "Init", "MainSequence", "Seq.seq" }, new[] { lot.StepName, lot.SequenceName, lot.ItemRecord.FileDisplayName });
				var suspensions = f.Analyzer.Operations.Where(o => o.ItemRecord.MechanismFlag == MechanismFlags.Suspension).ToList();
				Assert.Equal(4, suspensions.Count);
				Assert.All(suspensions, o => Assert.Equal(0, o.Duration));
				// Break and Resume marks each carry their own thread's step.
				Assert.All(suspensions, o => Assert.Equal(o.ThreadRecord.DisplayName == "Main" ? "Init" : "Measure", o.FirstAction.StepName));
				// Threads come in no asserted order, so names are sorted first.
				Assert.Equal(new[] { "Main", "Worker" }, f.Analyzer.Threads.Select(t => t.DisplayName).OrderBy(n => n));
				Assert.Equal(f.Execution.Id, f.Analyzer.Executions.Single().Id);
			}
		}
	
		[Fact]
		public void ANewOperationTakesALevelBeyondTheLastOneStillInUseOnItsThread()
		{
			using (var f = new Fixture())
			{
				// Outer takes L1 and L2; L1 is released before Inner starts, yet Inner gets level
				// 3, not 1, because L2 at level 2 is still in use.
				f.Step(f.Main, "Outer", ProfilerStates.ProfilerStateStep); Pause();
				f.Log("Lock", f.Main, "L1", ProfilerStates.ProfilerUsingResource); Pause();
				f.Log("Lock", f.Main, "L2", ProfilerStates.ProfilerUsingResource); Pause();
				f.Log("Lock", f.Main, "L1", ProfilerStates.ProfilerComplete); Pause();
				f.Step(f.Main, "Inner", ProfilerStates.ProfilerStateStep); Pause();
				f.Step(f.Main, "Inner", ProfilerStates.ProfilerComplete);
				f.Log("Lock", f.Main, "L2", ProfilerStates.ProfilerComplete);
				f.Step(f.Main, "Outer", ProfilerStates.ProfilerComplete);
				f.Flush();

				var thread = f.Operation("Outer").ThreadRecord;
				// Levels 0 to 3 make four levels on the thread.
				Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { "Outer", "L1", "L2", "Inner" }.Select(n => thread.GetOperationLevel(f.Operation(n))));
				Assert.Equal(4, thread.NumberOfOperationLevels);
			}
		}

		[Fact]
		public void ClearMarkerEmptiesTheDataAndLaterActionsStillArrive()
		{
			using (var f = new Fixture())
			{
				f.Step(f.Main, "Before", ProfilerStates.ProfilerStateStep);
				f.Step(f.Main, "Before", ProfilerStates.ProfilerComplete);
				// Passing clear with the synchronization request empties both records and
				// operations once its marker is reached.
				f.Flush(clear: true);
				Assert.Empty(f.Analyzer.RawActionRecords);
				Assert.Empty(f.Analyzer.Operations);

				f.Step(f.Main, "After", ProfilerStates.ProfilerStateStep);
				f.Flush();
				Assert.Equal("After", f.Analyzer.Operations.Single().ItemRecord.BaseName);

				// With display updates paused, the window's clear drops what came before it, not what follows.
				f.Component.Enabled = false;
				f.Step(f.Main, "Paused", ProfilerStates.ProfilerStateStep);
				f.Flush();
				// Requested while updates are off; Paused and After were logged before it, Kept
				// after.
				f.Component.RequestSynchronization(true, true);
				f.Step(f.Main, "Kept", ProfilerStates.ProfilerStateStep); Pause();
				f.Flush();
				f.Component.Enabled = true;
				// Re-enabling and one tick apply the pending data: only Kept is left.
				f.Component.DoUpdate(false);
				Assert.Equal("Kept", f.Analyzer.Operations.Single().ItemRecord.BaseName);
			}
		}

		[Fact]
		public void SavedProfileReadsBackAsTheSameRecords()
		{
			string path = System.IO.Path.GetTempFileName();
			// A quote, a newline and a tab check that the saved text escapes the name and reads it
			// back.
			const string quotedName = "Say \"hi\"\n\tnow";
			using (var f = new Fixture())
			{
				f.Step(f.Main, quotedName, ProfilerStates.ProfilerStateStep); Pause();
				f.Log("Lock", f.Worker, "L1", ProfilerStates.ProfilerBlocked); Pause();
				f.Log("Lock", f.Worker, "L1", ProfilerStates.ProfilerUsingResource); Pause();
				f.Log("Lock", f.Worker, "L1", ProfilerStates.ProfilerComplete);
				f.Step(f.Main, quotedName, ProfilerStates.ProfilerComplete);
				f.Step(f.Worker, "Open", ProfilerStates.ProfilerStateStep);
				// With collection off, an unfinished operation ends at the last event, saved or loaded.
				f.Component.DataCollectionEnabled = false;
				f.Flush();
				f.Analyzer.Save(path);
				var saved = Describe(f.Analyzer);

				using (var g = new Fixture())
				{
					g.Component.DataCollectionEnabled = false;
					g.Analyzer.Load(path);
					g.Flush(); Pause();
					g.Component.DoUpdate(false);
					// The second fixture's execution has a different id, yet the strings must
					// match, so loaded records keep the saved execution ids.
					Assert.Equal(saved, Describe(g.Analyzer));
					Assert.Equal(quotedName, g.Operation(quotedName).ItemRecord.BaseName);
				}
			}
			System.IO.File.Delete(path);
		}

		static string[] Describe(EventAnalyzer analyzer)
		{
			// Joins item name, thread and execution ids, the times in round-trip "R" format and
			// completion, so equal strings mean bit-equal values.
			return analyzer.Operations.Select(o => string.Join("|", o.ItemRecord.ItemName, o.ThreadRecord.UniqueThreadId, o.ThreadRecord.ExecutionRecord.Id,
				o.StartTime.ToString("R"), o.EndTime.ToString("R"), o.TimeBlocked.ToString("R"), o.TimeInUse.ToString("R"), o.Complete)).ToArray();
		}

		[Fact]
		public void MechanismNamesAreExactAndOthersAreCustom()
		{
			Assert.Equal(MechanismFlags.Lock, EventCracker.GetMechanismFlag("Lock"));
			Assert.Equal(MechanismFlags.BatchSynchronization, EventCracker.GetMechanismFlag("BatchSynchronization"));
			Assert.Equal(MechanismFlags.StepTypeModule, EventCracker.GetMechanismFlag("StepTypeModule"));
			Assert.Equal(MechanismFlags.Suspension, EventCracker.GetMechanismFlag("Suspension"));
			// Names match case-sensitively: lock is not Lock.
			Assert.Equal(MechanismFlags.Custom, EventCracker.GetMechanismFlag("lock"));
			Assert.Equal(MechanismFlags.Custom, EventCracker.GetMechanismFlag("MyTool"));
		}

		[Fact]
		public void PackedPropertiesRejectMalformedTextAndKeepEscapedValues()
		{
			var engine = new Engine();
			var message = engine.NewOutputMessage("", engine.ProfilerOutputMessageCategoryName, OutputMessageSeverityTypes.OutputMessageSeverity_Information, null);
			var po = message.AsPropertyObject();
			// With two separators in a line, the value starts after the first: a = b.
			po.SetValString("Profiler.PackedProperties", 1, "Name = a = b\nState = 3");
			var packed = new PackedProperties(po);
			Assert.Equal("a = b", packed.GetString("Name"));
			packed.SetString("Name", "x\"y\nz");
			packed.Serialize(po);
			// The serialized text holds no raw quote or newline in the value, yet parsing it again
			// restores it.
			Assert.DoesNotContain("x\"y\nz", po.GetValString("Profiler.PackedProperties", 0));
			Assert.Equal("x\"y\nz", new PackedProperties(po).GetString("Name"));

			po.SetValString("Profiler.PackedProperties", 0, "Name = a\nName = b");
			// A repeated key throws an ArgumentException or a subtype; a line without spaces
			// around the equals sign throws some exception.
			Assert.ThrowsAny<System.ArgumentException>(() => new PackedProperties(po));
			po.SetValString("Profiler.PackedProperties", 0, "Name=a");
			Assert.ThrowsAny<System.Exception>(() => new PackedProperties(po));
		}

		[Fact]
		public void EventCountAndDurationLimitsDropTheOldestEvents()
		{
			using (var f = new Fixture())
			{
				f.Component.LimitNumberOfEvents = true;
				f.Component.NumberOfEventsLimit = 3;
				// Five steps S0 to S4 against a limit of three, so S0 and S1 are the ones to go.
				for (int i = 0; i < 5; i++)
					f.Step(f.Main, "S" + i, ProfilerStates.ProfilerStateStep);
				f.Flush();
				// Records are trimmed on the tick after the one that analyzed them.
				f.Component.DoUpdate(true);
				Assert.Equal(new[] { "S2", "S3", "S4" }, f.Analyzer.RawActionRecords.Select(a => a.ItemName));

				f.Component.LimitNumberOfEvents = false;
				f.Component.LimitProfilerDuration = true;
				f.Component.ProfilerDurationLimit = 0.3;
				// After 400 ms the kept steps are all older than the 0.3 s limit, so only Late
				// stays.
				System.Threading.Thread.Sleep(400);
				f.Step(f.Main, "Late", ProfilerStates.ProfilerStateStep);
				f.Flush();
				f.Component.DoUpdate(true);
				Assert.Equal("Late", f.Analyzer.RawActionRecords.Single().ItemName);
			}
		}
	}
}
