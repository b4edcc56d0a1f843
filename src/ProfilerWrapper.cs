/*
 * Supplies a wait-cursor scope and finds the profiler singleton in its own application domain.
 * GetProfiler finds or creates that domain under a named mutex by listing the process's domains
 * through the COM runtime host. It loads the TestStand API and this assembly into that domain,
 * then asks a ProfilerRetriever instance inside it for the singleton. The static singleton fields
 * therefore belong to the profiler domain. Creation there starts an STA thread and polls until the
 * profiler is assigned or the thread ends.
 */
using System;
using System.Reflection;
using System.Security.Policy;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using NationalInstruments.TestStand.Interop.API;
using NationalInstruments.TestStand.Utility;
using mscoree;
using Thread = System.Threading.Thread;

namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// The constructor turns the application-wide wait cursor on and Dispose turns it off, so a
	/// using block scopes it. The state is global, so disposing a nested instance also ends an
	/// outer one.
	/// </summary>
	internal class HourGlass : IDisposable
	{
		private const uint WM_SETCURSOR = 0x0020;

		public HourGlass()
		{
			Enabled = true;
		}
		public void Dispose()
		{
			Enabled = false;
		}
		public static bool Enabled
		{
			get
			{
				return System.Windows.Forms.Application.UseWaitCursor;
			}
			set
			{
				// Returning early when nothing changes avoids resending the cursor message.
				if (value == System.Windows.Forms.Application.UseWaitCursor)
					return;

				System.Windows.Forms.Application.UseWaitCursor = value;

				System.Windows.Forms.Form form =
					System.Windows.Forms.Form.ActiveForm;

				if (form != null)
				{
					IntPtr handle = form.Handle;
					// Sending WM_SETCURSOR to the active form makes the new cursor show at once
					// rather than after the mouse next moves.
					Win32.SendMessage(
						new HandleRef(form, form.Handle),
						WM_SETCURSOR,
						form.Handle, (IntPtr)1);
				}
			}
		}
	}

	internal partial class ProfilerRetriever : MarshalByRefObject
	{
		/// <summary>
		/// Lookup and creation both match on this friendly name, so a domain created under it is
		/// the one later calls find.
		/// </summary>
		private const string cProfilerAppDomainFriendlyName = "NI.TestStand.ProfilerDomain";

		static object sProfilerSingletonLock = new object();
		static Profiler sProfiler = null;
		static Thread sProfilerThread = null;
		static bool sOnShutDownCompletedRegistered = false;

		static AppDomain GetProfilerAppDomain(bool createIfDoesNotExist)
		{
			// Up to 50 attempts, 150 ms apart, swallow any failure, about 7.5 seconds of waiting
			// in all; the final call outside the loop lets its exception reach the caller.
			for (int i = 0; i < 50; ++i)
			{
				try
				{
					return GetProfilerAppDomainImpl(createIfDoesNotExist);
				}
				catch
				{
				}

				Thread.Sleep(150);
			}

			return GetProfilerAppDomainImpl(createIfDoesNotExist);
		}

		static AppDomain GetProfilerAppDomainImpl(bool createIfDoesNotExist)
		{
			string mutexName = "NI.TestStand.GetProfilerAppDomain";
			// The named mutex serializes lookup and creation, so two callers cannot each find no
			// domain and both create one.
			using (var mutex = new Mutex(false, mutexName))
			{
				try
				{
					mutex.WaitOne();

					IntPtr enumHandle = IntPtr.Zero;
					ICorRuntimeHost host = null;
					AppDomain profilerDomain = null;
					bool enumerated = false;
					try
					{
						// The runtime host's enumeration walks the domains of the process, which
						// AppDomain does not list itself; the first domain with the matching
						// friendly name is taken.
						host = new CorRuntimeHostClass();
						host.EnumDomains(out enumHandle);
						object domain = null;
						host.NextDomain(enumHandle, out domain);
						while (domain != null)
						{
							var appDomain = (AppDomain)domain;
							if (appDomain.FriendlyName == cProfilerAppDomainFriendlyName)
							{
								profilerDomain = appDomain;
								break;
							}
							host.NextDomain(enumHandle, out domain);
						}
						enumerated = true;
					}
					finally
					{
						// The enumeration handle is closed and the COM host released even when
						// enumeration throws.
						if (host != null)
						{
							if (enumHandle != IntPtr.Zero)
							{
								host.CloseEnum(enumHandle);
							}
							if (Marshal.IsComObject(host))
								Marshal.ReleaseComObject(host);
						}

						// Creation happens in the finally block after the COM host is released, and
						// only once the enumeration has finished, so a throw creates no domain.
						if ((profilerDomain == null) && createIfDoesNotExist && enumerated)
						{
							AppDomainSetup setup = new AppDomainSetup();
							setup.LoaderOptimization = LoaderOptimization.MultiDomain;
							// The profiler's own directory, where its dependencies lie, even when the host's is elsewhere.
							setup.ApplicationBase = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
							profilerDomain = AppDomain.CreateDomain(cProfilerAppDomainFriendlyName, null, setup);
						}
					}
					// Returns null only when no domain exists and createIfDoesNotExist is false.
					return profilerDomain;
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
		}


		internal static void UnloadAppDomain()
		{
			string mutexName = "NI.TestStand.GetProfilerAppDomain";
			using (var mutex = new Mutex(false, mutexName))
			{
				try
				{
					// Taking the same named mutex again inside GetProfilerAppDomainImpl succeeds,
					// because a mutex can be re-acquired by the thread that already owns it.
					mutex.WaitOne();

					var profilerDomain = GetProfilerAppDomain(false);
					if (profilerDomain != null)
					{
						AppDomain.Unload(profilerDomain);
					}
				}
				finally
				{
					mutex.ReleaseMutex();
				}
			}
		}

		internal static Profiler GetProfiler(bool createIfNeeded)
		{
			var pdomain = GetProfilerAppDomain(true);
			var tsapi = Assembly.GetAssembly(typeof(UIStyleClass)).Location;
			// The returned object is discarded; creating it loads the TestStand API assembly from
			// the same path into the profiler domain.
			pdomain.CreateInstanceFromAndUnwrap(tsapi, typeof(UIStyleClass).FullName);

			string assemblyPath = Assembly.GetExecutingAssembly().Location;
			// ProfilerRetriever derives from MarshalByRefObject, so this is a proxy, and
			// GetProfilerSingleton runs inside the profiler domain against that domain's static
			// fields.
			var obj = pdomain.CreateInstanceFromAndUnwrap(assemblyPath, typeof(ProfilerRetriever).FullName) as ProfilerRetriever;
			Profiler pt;
			obj.GetProfilerSingleton(createIfNeeded, out pt);
			return pt;
		}

		internal static void RemoveProfilerSingleton(Profiler profiler)
		{
			// Clearing both fields lets a later GetProfilerSingleton call with createIfNeeded
			// build a fresh profiler.
			lock (sProfilerSingletonLock)
			{
				sProfiler = null;
				sProfilerThread = null;
			}
		}

		void GetProfilerSingleton(bool createIfNeeded, out Profiler profiler)
		{
			lock (sProfilerSingletonLock)
			{
				// Creation runs while the lock is held, so concurrent callers wait until it
				// finishes. With createIfNeeded false and no profiler, the out value is null.
				if (sProfiler == null && createIfNeeded)
				{
					CreateInNewThread();
				} 
				profiler = sProfiler;
			}
		}

		static void CreateInNewThread()
		{
			// Run in temp thread for exception free exit
			object createThreadlock = new object();
			sProfilerThread = new Thread(ThreadProc);
			sProfilerThread.SetApartmentState(ApartmentState.STA);

			sProfilerThread.Start(null);

			// block the ProfilerThread.ShutDown callback until sProfiler is valid
			// when the profiler is valid we have exited the thread
			while (true)
			{
				// This lock is a new local object, so it excludes no other thread. The loop only
				// polls until ThreadProc assigns sProfiler or its thread ends.
				lock (createThreadlock)
				{
					// If the thread ends without assigning sProfiler, the loop still exits and
					// GetProfilerSingleton hands back null.
					if (sProfiler != null || !sProfilerThread.IsAlive)
					{
						// success
						break;
					}
				}
				// Terrible, but Waithandles gives us more trouble for this very simple use.
				Thread.Sleep(10);
			}
		}
	}
}
