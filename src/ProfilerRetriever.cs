using System;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	internal partial class ProfilerRetriever
	{
		/// <summary>
		/// Runs on the STA thread that CreateInNewThread starts: creates the profiler, publishes it
		/// once its window exists and runs the window's message loop until it closes.
		/// </summary>
		static void ThreadProc(object state)
		{
			try
			{
				Profiler profiler = new Profiler();
				// Reading the handle creates it; it must exist before other threads Invoke on the form.
				IntPtr handle = profiler.NonStaticProfilerForm.Handle;
				// The caller holds sProfilerSingletonLock while it polls for this.
				sProfiler = profiler;
				Application.Run(profiler.NonStaticProfilerForm);
				// Mono's X11 driver takes the closed window off the screen only when messages are
				// next pumped, so pump them once before the thread ends.
				Application.DoEvents();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
		}
	}
}
