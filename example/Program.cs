// Example host: plays the host engine's part with the stand-ins in stubs/. It opens the profiler
// window, plays one short execution through the engine (three threads running steps, contending
// for a lock and passing an item through a queue, a code module in the .NET adapter, a step of the
// process model, one UUT, a break and a resume) and ends when the window closes.
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Interop.UI;
using Thread = NationalInstruments.TestStand.Interop.API.Thread;

namespace Example
{
	using Profiler = NationalInstruments.TestStand.Profiler.Profiler;

	static class Program
	{
		static readonly Engine sEngine = new Engine();

		static void Pause() { System.Threading.Thread.Sleep(150); }

		static void Log(Thread thread, string mechanism, string name, ProfilerStates state, string operation = "Execute")
		{
			sEngine.LogProfilerAction(mechanism, "", thread.SequenceContext, thread.UniqueThreadId, thread.DisplayName, name, state, operation, 0.0, true, null);
		}

		static void Step(Thread thread, string name, ProfilerStates state)
		{
			thread.SequenceContext.StepName = name;
			Log(thread, "Step", name, state);
			Pause();
		}

		static void Post(UIMessageCodes code, Execution execution, Thread thread, bool isSynchronous = false, string stringData = "", object activeXData = null)
		{
			sEngine.PostUIMessage(new UIMessage(code, execution, thread, isSynchronous, 0, stringData, activeXData));
		}

		static void Main()
		{
			new ApplicationMgr(); // the host's own user interface
			Profiler.Open();

			var execution = new Execution(1, "Example Execution");
			Thread main = execution.AddThread("Main"), left = execution.AddThread("Left"), right = execution.AddThread("Right");
			foreach (Thread thread in new[] { main, left, right })
			{
				thread.SequenceContext.FileDisplayName = "Example.seq";
				thread.SequenceContext.Sequence = "MainSequence";
				thread.SequenceContext.StepGroup = 1;
			}

			// A step of the process model: View > Show process models shows it.
			main.SequenceContext.FromProcessModel = true;
			Step(main, "Identify UUT", ProfilerStates.ProfilerState_Began);
			Step(main, "Identify UUT", ProfilerStates.ProfilerState_Ended);
			main.SequenceContext.FromProcessModel = false;
			Post(UIMessageCodes.UIMsg_ModelState_Identified, execution, main, stringData: "SN-0001");
			Post(UIMessageCodes.UIMsg_ModelState_BeginTesting, execution, main, activeXData: main.SequenceContext);
			Step(main, "Initialize", ProfilerStates.ProfilerState_Began);
			Step(main, "Initialize", ProfilerStates.ProfilerState_Ended);
			Step(main, "Start Workers", ProfilerStates.ProfilerState_Began);
			Step(left, "Measure Left", ProfilerStates.ProfilerState_Began);
			Step(right, "Measure Right", ProfilerStates.ProfilerState_Began);

			// Left's step loads and executes its code module in the .NET adapter (View > Show code modules > .NET).
			left.SequenceContext.AdapterKeyName = "DotNet Adapter";
			foreach (string operation in new[] { "Load", "Execute" })
			{
				Log(left, "StepModule", "Measurements.dll", ProfilerStates.ProfilerState_Began, operation); Pause();
				Log(left, "StepModule", "Measurements.dll", ProfilerStates.ProfilerState_Ended, operation);
			}
			left.SequenceContext.AdapterKeyName = null;

			// Left takes the lock first; Right waits for it.
			Log(left, "Lock", "Instrument", ProfilerStates.ProfilerBlocked);
			Log(left, "Lock", "Instrument", ProfilerStates.ProfilerUsingResource); Pause();
			Log(right, "Lock", "Instrument", ProfilerStates.ProfilerBlocked); Pause(); Pause();
			Log(left, "Lock", "Instrument", ProfilerStates.ProfilerComplete);
			Log(right, "Lock", "Instrument", ProfilerStates.ProfilerUsingResource); Pause(); Pause();
			Log(right, "Lock", "Instrument", ProfilerStates.ProfilerComplete);

			// Right waits on the queue until Left enqueues.
			Log(right, "Queue", "Results", ProfilerStates.ProfilerBlocked, "Dequeue"); Pause();
			Log(left, "Queue", "Results", ProfilerStates.ProfilerUsingResource, "Enqueue"); Pause();
			Log(left, "Queue", "Results", ProfilerStates.ProfilerComplete, "Enqueue");
			Log(right, "Queue", "Results", ProfilerStates.ProfilerUsingResource, "Dequeue"); Pause();
			Log(right, "Queue", "Results", ProfilerStates.ProfilerComplete, "Dequeue");

			Step(left, "Measure Left", ProfilerStates.ProfilerState_Ended);
			Step(right, "Measure Right", ProfilerStates.ProfilerState_Ended);
			Step(main, "Start Workers", ProfilerStates.ProfilerState_Ended);

			Post(UIMessageCodes.UIMsg_BreakOnBreakpoint, execution, main, isSynchronous: true); Pause(); Pause();
			Post(UIMessageCodes.UIMsg_ResumeFromBreak, execution, main, isSynchronous: true);
			Step(main, "Report", ProfilerStates.ProfilerState_Began);
			Step(main, "Report", ProfilerStates.ProfilerState_Ended);
			Post(UIMessageCodes.UIMsg_ModelState_TestingComplete, execution, main, activeXData: main.SequenceContext);

			while (Profiler.IsOpen)
				System.Threading.Thread.Sleep(500);
		}
	}
}
