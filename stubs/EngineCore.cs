// Stand-in for the host engine's API: the one engine per process. EngineCore lives in the
// process's default AppDomain; every Engine facade, in any domain, forwards to it. It keeps the
// shared settings, the clock, the profiling switch and the post queue, whose single dispatcher
// thread delivers UI messages to every registered ApplicationMgr in post order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using NationalInstruments.TestStand.Interop.UI;

namespace NationalInstruments.TestStand.Interop.API
{
	/// <summary>Created in the default domain by other domains to reach its core.</summary>
	public class EngineCoreLocator : MarshalByRefObject
	{
		static readonly object sLock = new object();
		static EngineCore sRootCore;

		public EngineCore GetCore() { return RootCore(); }

		internal static EngineCore RootCore()
		{
			lock (sLock)
			{
				if (sRootCore == null)
					sRootCore = new EngineCore();
				return sRootCore;
			}
		}

		public override object InitializeLifetimeService() { return null; }
	}

	public class EngineCore : MarshalByRefObject
	{
		internal const string ProfilerCategory = "Profiler";
		const int MaxBatch = 1000;

		// ---- per-domain access ----

		static readonly object sDomainLock = new object();
		static EngineCore sDomainCore;

		/// <summary>The process-wide core, seen from the current domain (a proxy outside the default domain).</summary>
		internal static EngineCore Instance
		{
			get
			{
				lock (sDomainLock)
				{
					if (sDomainCore == null)
						sDomainCore = Locate();
					return sDomainCore;
				}
			}
		}

		static EngineCore Locate()
		{
			AppDomain root = RootDomain();
			if (root == null || ReferenceEquals(root, AppDomain.CurrentDomain) || AppDomain.CurrentDomain.IsDefaultAppDomain())
				return EngineCoreLocator.RootCore();
			var locator = (EngineCoreLocator)root.CreateInstanceFromAndUnwrap(typeof(EngineCoreLocator).Assembly.Location, typeof(EngineCoreLocator).FullName);
			return locator.GetCore();
		}

		/// <summary>Mono keeps the root domain behind non-public AppDomain members.</summary>
		static AppDomain RootDomain()
		{
			const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;
			try
			{
				PropertyInfo property = typeof(AppDomain).GetProperty("DefaultDomain", flags);
				if (property != null)
					return property.GetValue(null, null) as AppDomain;
				MethodInfo method = typeof(AppDomain).GetMethod("getRootDomain", flags);
				if (method != null)
					return method.Invoke(null, null) as AppDomain;
			}
			catch (Exception)
			{
			}
			return null;
		}

		public override object InitializeLifetimeService() { return null; }

		// ---- shared state ----

		readonly object mLock = new object();
		readonly Stopwatch mClock = Stopwatch.StartNew();
		readonly Dictionary<string, bool> mModuleProfiling = new Dictionary<string, bool>();
		readonly List<UIMessageSink> mSinks = new List<UIMessageSink>();
		readonly Queue<QueueItem> mQueue = new Queue<QueueItem>();
		readonly System.Threading.Thread mDispatcher;
		int mProfilingCount;
		int mNextThreadId;
		int mProfilerOptions;
		int mGCInterval = 5000;
		int mCaptureLength = -1;
		string mLastMessageBoxText;
		int? mMessageBoxAnswer;
		string mFileDialogAnswer;
		int mLastHelpTopicId = -1;
		string mLastViewerPath;

		class QueueItem
		{
			public OutputMessage Output;
			public UIMessage Message;
			public ManualResetEvent Done;
		}

		public EngineCore()
		{
			mDispatcher = new System.Threading.Thread(DispatchLoop);
			mDispatcher.IsBackground = true;
			mDispatcher.Name = "Engine UI message dispatcher";
			mDispatcher.Start();
		}

		public int ProfilerOptions { get { lock (mLock) return mProfilerOptions; } set { lock (mLock) mProfilerOptions = value; } }
		public double SecondsSinceStart { get { return mClock.Elapsed.TotalSeconds; } }
		public int DotNetGarbageCollectionInterval { get { lock (mLock) return mGCInterval; } set { lock (mLock) mGCInterval = value; } }

		/// <summary>-1 = no limit; any negative value becomes -1.</summary>
		public int CaptureMaximumTextLength { get { lock (mLock) return mCaptureLength; } set { lock (mLock) mCaptureLength = value < 0 ? -1 : value; } }

		public bool GetModuleProfiling(string adapterKeyName)
		{
			lock (mLock)
			{
				bool enabled;
				return !mModuleProfiling.TryGetValue(adapterKeyName ?? "", out enabled) || enabled;
			}
		}

		public void SetModuleProfiling(string adapterKeyName, bool enabled) { lock (mLock) mModuleProfiling[adapterKeyName ?? ""] = enabled; }

		public void BeginProfiling() { lock (mLock) mProfilingCount++; }
		public void EndProfiling() { lock (mLock) if (mProfilingCount > 0) mProfilingCount--; }
		public bool IsProfiling { get { lock (mLock) return mProfilingCount > 0; } }

		public int NextThreadId() { return Interlocked.Increment(ref mNextThreadId); }

		/// <summary>Records the box; returns the answer set beforehand, null if none.</summary>
		public int? ShowMessageBox(string title, string text)
		{
			lock (mLock)
			{
				mLastMessageBoxText = title + "\n" + text;
				return mMessageBoxAnswer;
			}
		}

		public string LastMessageBoxText { get { lock (mLock) return mLastMessageBoxText; } }
		public int? MessageBoxAnswer { get { lock (mLock) return mMessageBoxAnswer; } set { lock (mLock) mMessageBoxAnswer = value; } }
		public string FileDialogAnswer { get { lock (mLock) return mFileDialogAnswer; } set { lock (mLock) mFileDialogAnswer = value; } }
		public int LastHelpTopicId { get { lock (mLock) return mLastHelpTopicId; } set { lock (mLock) mLastHelpTopicId = value; } }
		public string LastExternalViewerPath { get { lock (mLock) return mLastViewerPath; } set { lock (mLock) mLastViewerPath = value; } }

		// ---- profiler actions ----

		static readonly string[] sSyncMechanisms = { "Lock", "AutoSchedule", "BatchSynchronization", "Notification", "Queue", "Rendezvous", "Semaphore", "Wait" };

		/// <summary>ProfilerOptions bits 1..32: kinds of events the engine does not collect.</summary>
		static bool IsCollected(int options, string mechanism, string operation)
		{
			bool module = mechanism == "StepTypeModule" || mechanism == "StepModule";
			if (mechanism == "StepTypeModule" && (options & 1) != 0) return false;
			if (mechanism == "StepModule" && (options & 2) != 0) return false;
			if (module && operation == "Load" && (options & 4) != 0) return false;
			if (module && operation == "Unload" && (options & 8) != 0) return false;
			if (mechanism == "Step" && (options & 16) != 0) return false;
			if (Array.IndexOf(sSyncMechanisms, mechanism) >= 0 && (options & 32) != 0) return false;
			return true;
		}

		public OutputMessage LogProfilerAction(string mechanism, SequenceContext context, string uniqueThreadId, string threadDisplayName,
			string name, ProfilerStates state, string operation, bool force)
		{
			int options = ProfilerOptions;
			if (!IsProfiling || !IsCollected(options, mechanism, operation))
				return null;

			EngineUtility utility = new EngineUtility();
			var packed = new StringBuilder();
			Action<string, string> addString = (key, value) =>
			{
				if (value == null)
					return;
				if (value.IndexOf('"') >= 0 || value.IndexOf('\n') >= 0)
					value = utility.Escape(value, 1);
				if (packed.Length > 0)
					packed.Append('\n');
				packed.Append(key).Append(" = ").Append(value);
			};
			Action<string, int> addInt = (key, value) => addString(key, value.ToString(CultureInfo.CurrentCulture));

			addString("Mechanism", mechanism);
			if (!string.IsNullOrEmpty(operation))
				addString("Operation", operation);
			addInt("State", (int)state);
			addString("Name", name ?? "");
			addString("ThreadId", uniqueThreadId ?? "");
			addString("ThreadDisplayName", threadDisplayName);

			var message = new OutputMessage("", ProfilerCategory, OutputMessageSeverityTypes.OutputMessageSeverity_Information, SecondsSinceStart);
			if (context != null)
			{
				Execution execution = context.Execution;
				if (execution != null)
				{
					addInt("ExecutionId", execution.Id);
					addString("ExecutionDisplayName", execution.DisplayName ?? "");
				}
				addString("FileDisplayName", context.FileDisplayName ?? "");
				addString("Sequence", context.Sequence ?? "");
				addInt("StepGroup", context.StepGroup);
				addString("Step", context.StepName ?? "");
				addInt("StepIndex", context.StepIndex);
				if (context.TestSocketCount > 1)
				{
					addInt("TestSockets.Count", context.TestSocketCount);
					addInt("TestSockets.MyIndex", context.TestSocketIndex);
				}
				addString("AdapterKeyName", context.AdapterKeyName);
				if (context.FromProcessModel)
					addString("FromProcessModel", "True");
				if ((options & 128) == 0)
					AddLocations(message, context);
			}
			message.AsPropertyObject().SetValString("Profiler.PackedProperties", 1, packed.ToString());

			if (force)
				Post(message);
			return message;
		}

		static void AddLocations(OutputMessage message, SequenceContext context)
		{
			Execution execution = context.Execution;
			Thread thread = context.Thread;
			string stepId = context.StepGroup + ":" + context.StepIndex;
			message.ExecutionLocations.Add(new Location
			{
				FilePath = context.FileDisplayName ?? "",
				ExecutionId = execution != null ? execution.Id : 0,
				ThreadId = thread != null ? thread.Id : 0,
				SequenceName = context.Sequence ?? "",
				StepId = stepId,
				PropertyPath = "",
				Kind = 1,
			});
			message.FileLocations.Add(new Location
			{
				FilePath = context.FileDisplayName ?? "",
				SequenceName = context.Sequence ?? "",
				StepId = stepId,
				PropertyPath = "",
				Kind = 0,
			});
		}

		// ---- queue and delivery ----

		public void RegisterSink(UIMessageSink sink) { lock (mLock) mSinks.Add(sink); }
		/// <summary>By reference: a proxy into an unloaded domain cannot answer Equals.</summary>
		public void UnregisterSink(UIMessageSink sink) { lock (mLock) mSinks.RemoveAll(s => ReferenceEquals(s, sink)); }

		public void Post(OutputMessage message)
		{
			lock (mQueue)
			{
				mQueue.Enqueue(new QueueItem { Output = message });
				Monitor.Pulse(mQueue);
			}
		}

		public void PostUIMessage(UIMessage message)
		{
			if (message.IsSynchronous && System.Threading.Thread.CurrentThread.ManagedThreadId == mDispatcher.ManagedThreadId)
			{
				// Raised from a handler on the dispatcher thread: deliver now, waiting would deadlock.
				Deliver(message);
				return;
			}
			var item = new QueueItem { Message = message, Done = message.IsSynchronous ? new ManualResetEvent(false) : null };
			lock (mQueue)
			{
				mQueue.Enqueue(item);
				Monitor.Pulse(mQueue);
			}
			if (item.Done != null)
			{
				item.Done.WaitOne();
				item.Done.Close();
			}
		}

		/// <summary>Locations.GotoLocation: the stand-in "navigates" by raising UIMsg_Locate.</summary>
		public void Locate(Locations locations)
		{
			PostUIMessage(new UIMessage(UIMessageCodes.UIMsg_Locate, null, null, false, 0, "", locations));
		}

		void DispatchLoop()
		{
			while (true)
			{
				UIMessage message;
				ManualResetEvent done = null;
				lock (mQueue)
				{
					while (mQueue.Count == 0)
						Monitor.Wait(mQueue);
					if (mQueue.Peek().Output != null)
					{
						var batch = new OutputMessages();
						while (mQueue.Count > 0 && mQueue.Peek().Output != null && batch.Count < MaxBatch)
							batch.Add(mQueue.Dequeue().Output);
						message = new UIMessage(UIMessageCodes.UIMsg_OutputMessages, null, null, false, 0, "", batch);
					}
					else
					{
						QueueItem item = mQueue.Dequeue();
						message = item.Message;
						done = item.Done;
					}
				}
				try
				{
					Deliver(message);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("UI message delivery failed: " + e);
				}
				finally
				{
					if (done != null)
						done.Set();
				}
			}
		}

		void Deliver(UIMessage message)
		{
			UIMessageSink[] sinks;
			lock (mLock)
				sinks = mSinks.ToArray();
			foreach (UIMessageSink sink in sinks)
			{
				try
				{
					sink.Deliver(message);
				}
				catch (Exception e)
				{
					if (e is AppDomainUnloadedException || e is RemotingException || e is CannotUnloadAppDomainException)
						UnregisterSink(sink); // its domain is gone
					else
						Console.Error.WriteLine("UI message handler failed: " + e);
				}
			}
		}
	}
}
