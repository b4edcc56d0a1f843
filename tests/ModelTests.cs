using System.Linq;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Profiler;
using Xunit;

namespace Profiler.Tests
{
	public class ModelTests
	{
		static void Pause() { System.Threading.Thread.Sleep(20); }

		[Fact]
		public void LoggedActionsBecomeOperationsItemsThreadsAndExecutions()
		{
			using (var f = new Fixture())
			{
				f.Step(f.Main, "Init", ProfilerStates.ProfilerStateStep); Pause();
				f.Step(f.Worker, "Measure", ProfilerStates.ProfilerStateStep); Pause();
				f.Step(f.Main, "Init", ProfilerStates.ProfilerComplete); Pause();
				f.Log("Lock", f.Worker, "L1", ProfilerStates.ProfilerBlocked); Pause();
				f.Log("Lock", f.Worker, "L1", ProfilerStates.ProfilerUsingResource); Pause();
				f.Log("Lock", f.Worker, "L1", ProfilerStates.ProfilerComplete); Pause();
				f.Step(f.Worker, "Measure", ProfilerStates.ProfilerComplete);

				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_ModelState_Identified, f.Execution, f.Main, stringData: "SN-1"));
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_ModelState_BeginTesting, f.Execution, f.Main, activeXData: f.Main.SequenceContext)); Pause();
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_ModelState_TestingComplete, f.Execution, f.Main, activeXData: f.Main.SequenceContext)); Pause();
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_BreakOnBreakpoint, f.Execution, f.Main, isSynchronous: true)); Pause();
				f.Engine.PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_ResumeFromBreak, f.Execution, f.Main, isSynchronous: true));
				f.Flush();

				Assert.Equal(8, f.Analyzer.Operations.Count);
				var init = f.Operation("Init");
				var measure = f.Operation("Measure");
				var lockOperation = f.Operation("L1");
				Assert.Equal("Main", init.ThreadRecord.DisplayName);
				Assert.Equal("Worker", measure.ThreadRecord.DisplayName);
				Assert.True(init.Complete && measure.Complete && lockOperation.Complete);
				Assert.InRange(init.Duration, 0.03, 5);
				Assert.InRange(lockOperation.StartTime, measure.StartTime, lockOperation.EndTime);
				Assert.InRange(lockOperation.EndTime, lockOperation.StartTime, measure.EndTime);
				Assert.True(lockOperation.TimeBlocked > 0.01 && lockOperation.TimeInUse > 0.01);
				var uut = f.Operation("SN-1");
				Assert.Equal(MechanismFlags.UUT, uut.ItemRecord.MechanismFlag);
				Assert.True(uut.Complete && uut.StartTime > measure.EndTime);
				var suspensions = f.Analyzer.Operations.Where(o => o.ItemRecord.MechanismFlag == MechanismFlags.Suspension).ToList();
				Assert.Equal(4, suspensions.Count);
				Assert.All(suspensions, o => Assert.Equal(0, o.Duration));
				Assert.Equal(new[] { "Main", "Worker" }, f.Analyzer.Threads.Select(t => t.DisplayName).OrderBy(n => n));
				Assert.Equal(f.Execution.Id, f.Analyzer.Executions.Single().Id);
			}
		}
	}
}
