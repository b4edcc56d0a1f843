/*
 * Opens the Profiler window through its static API, feeds its engine actions, and checks the
 * operation count as it processes events, saves, and loads a profile. Close and the temp file's
 * deletion sit in finally, so a failed assertion still closes the window.
 */
using System.IO;
using NationalInstruments.TestStand.Interop.API;
using Xunit;
using Thread = NationalInstruments.TestStand.Interop.API.Thread;
using Window = NationalInstruments.TestStand.Profiler.Profiler;

namespace Profiler.Tests
{
	/// <summary>
	/// The window as a host starts it: in its own AppDomain, driven through the static API.
	/// </summary>
	public class StartTests
	{
		[Fact]
		public void OpenedWindowSavesAndLoadsAProfileAndCloses()
		{
			var engine = new Engine();
			Thread thread = new Execution(200, "Start").AddThread("Main");
			// Logs a start and a completion, so each name makes one operation.
			System.Action<string> step = name =>
			{
				thread.SequenceContext.StepName = name;
				engine.LogProfilerAction("Step", "", thread.SequenceContext, thread.UniqueThreadId, thread.DisplayName, name, ProfilerStates.ProfilerStateStep, "Execute", 0.0, true, null);
				engine.LogProfilerAction("Step", "", thread.SequenceContext, thread.UniqueThreadId, thread.DisplayName, name, ProfilerStates.ProfilerComplete, "Execute", 0.0, true, null);
			};
			string path = Path.GetTempFileName();
			Window.Open();
			try
			{
				Assert.True(Window.IsOpen);
				step("A");
				step("B");
				Window.ProcessPendingEvents();
				Assert.Equal(2, Window.NumberOfOperations);
				Window.Save(path);
				step("C");
				Window.ProcessPendingEvents();
				Assert.Equal(3, Window.NumberOfOperations);
				// Loading replaces the three operations with the two that were saved.
				Window.Load(path);
				Assert.Equal(2, Window.NumberOfOperations);
			}
			finally
			{
				Window.Close();
				File.Delete(path);
			}
			Assert.False(Window.IsOpen);
		}
	}
}
