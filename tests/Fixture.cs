/*
 * Builds a ProfilerComponent with data collection on, next to an Engine and an Execution with
 * threads Main and Worker whose sequence contexts share one file, sequence and step group. Tests
 * post actions through Log or Step, then call Flush so the component has analyzed them before they
 * read Analyzer or look up an Operation by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Profiler;
using Thread = NationalInstruments.TestStand.Interop.API.Thread;

namespace Profiler.Tests
{
	/// <summary>
	/// A ProfilerComponent connected to the engine stand-in, with a host execution to log from.
	/// </summary>
	sealed class Fixture : IDisposable
	{
		public readonly Engine Engine = new Engine();
		public readonly ProfilerComponent Component;
		public readonly Execution Execution;
		public readonly Thread Main, Worker;

		/// <summary>
		/// Incremented before use, so each fixture in a run gets a new execution id, the first one
		/// 101.
		/// </summary>
		static int sExecutionId = 100;

		public Fixture()
		{
			Component = new ProfilerComponent();
			Component.DataCollectionEnabled = true;
			Execution = new Execution(++sExecutionId, "Exec" + sExecutionId);
			Main = Execution.AddThread("Main");
			Worker = Execution.AddThread("Worker");
			foreach (var t in new[] { Main, Worker })
			{
				t.SequenceContext.FileDisplayName = "Seq.seq";
				t.SequenceContext.Sequence = "MainSequence";
				t.SequenceContext.StepGroup = 1;
			}
		}

		public void Log(string mechanism, Thread thread, string name, ProfilerStates state, string operation = "Execute")
		{
			Engine.LogProfilerAction(mechanism, "", thread.SequenceContext, thread.UniqueThreadId, thread.DisplayName, name, state, operation, 0.0, true, null);
		}

		public void Step(Thread thread, string name, ProfilerStates state)
		{
			// Set before logging so the context sent with the action names the step it describes.
			thread.SequenceContext.StepName = name;
			Log("Step", thread, name, state);
		}

		/// <summary>Waits until everything posted so far has been analyzed.</summary>
		public void Flush(bool clear = false)
		{
			// The returned count marks this request; each 5 ms tick runs DoUpdate until that mark
			// is reached, and after 20 s the wait gives up.
			long count = Component.RequestSynchronization(clear, false);
			var until = DateTime.Now.AddSeconds(20);
			while (!Component.HasSynchronized(count))
			{
				if (DateTime.Now > until)
					throw new TimeoutException("profiler messages not delivered");
				Component.DoUpdate(true);
				System.Threading.Thread.Sleep(5);
			}
		}

		public EventAnalyzer Analyzer { get { return Component.EventAnalyzer; } }

		public OperationRecord Operation(string itemName)
		{
			// Single throws unless exactly one operation has this base name.
			return Analyzer.Operations.Single(o => o.ItemRecord.BaseName == itemName);
		}

		public void Dispose()
		{
			Component.Dispose();
		}
	}
}
