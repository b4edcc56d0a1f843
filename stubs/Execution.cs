// Stand-in for the host engine's API: executions, their threads and sequence contexts. They are
// MarshalByRefObject, so every domain sees the one object living where the host created it.
using System;
using System.Collections.Generic;

namespace NationalInstruments.TestStand.Interop.API
{
	public class Execution : MarshalByRefObject
	{
		readonly List<Thread> mThreads = new List<Thread>();
		readonly RunTimeVariables mRunTimeVariables = new RunTimeVariables();

		/// <summary>Host-side.</summary>
		public Execution(int id, string displayName)
		{
			Id = id;
			DisplayName = displayName;
		}

		public int Id { get; private set; }
		public string DisplayName { get; private set; }

		/// <summary>The live variables in the host's domain; other domains get a copy.</summary>
		public RunTimeVariables RunTimeVariables { get { return mRunTimeVariables; } }

		public int NumThreads { get { lock (mThreads) return mThreads.Count; } }
		public Thread GetThread(int index) { lock (mThreads) return mThreads[index]; }

		/// <summary>Host-side: adds a thread with a process-unique id and a default sequence context.</summary>
		public Thread AddThread(string displayName)
		{
			var thread = new Thread(this, EngineCore.Instance.NextThreadId(), displayName);
			lock (mThreads)
				mThreads.Add(thread);
			return thread;
		}

		public override object InitializeLifetimeService() { return null; }
	}

	public class Thread : MarshalByRefObject
	{
		internal Thread(Execution execution, int id, string displayName)
		{
			Execution = execution;
			Id = id;
			DisplayName = displayName;
			UniqueThreadId = id + "|" + execution.Id + "|" + Environment.MachineName + "|" + System.Diagnostics.Process.GetCurrentProcess().Id + "|" + id;
			SequenceContext = new SequenceContext { Execution = execution, Thread = this };
		}

		public Execution Execution { get; private set; }
		/// <summary>The short id: the part of UniqueThreadId before the first '|'.</summary>
		public int Id { get; private set; }
		public string UniqueThreadId { get; private set; }
		public string DisplayName { get; set; }

		/// <summary>Host-side: the thread's current (top) context.</summary>
		public SequenceContext SequenceContext { get; set; }

		/// <summary>Only the top of the call stack (index 0) exists.</summary>
		public SequenceContext GetSequenceContext(int callStackIndex, out int frameId)
		{
			frameId = 0;
			return callStackIndex == 0 ? SequenceContext : null;
		}

		public override object InitializeLifetimeService() { return null; }
	}

	/// <summary>Host-settable description of where a thread is.</summary>
	public class SequenceContext : MarshalByRefObject
	{
		public SequenceContext()
		{
			StepGroup = -1;
			StepIndex = -1;
		}

		public Execution Execution { get; set; }
		public Thread Thread { get; set; }
		public string FileDisplayName { get; set; }
		public string Sequence { get; set; }
		/// <summary>Index of the step group (-1 = none).</summary>
		public int StepGroup { get; set; }
		public string StepName { get; set; }
		public int StepIndex { get; set; }
		/// <summary>Packed as TestSockets.Count / MyIndex when above 1.</summary>
		public int TestSocketCount { get; set; }
		public int TestSocketIndex { get; set; }
		/// <summary>Key name of the adapter of the step's module (Adapter.KeyName); packed as AdapterKeyName when set.</summary>
		public string AdapterKeyName { get; set; }
		/// <summary>The sequence belongs to a process model; packed as FromProcessModel when true.</summary>
		public bool FromProcessModel { get; set; }

		public override object InitializeLifetimeService() { return null; }
	}
}
