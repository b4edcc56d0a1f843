// Stand-in for the host engine's API: UI messages and the ApplicationMgr that raises them. Each
// ApplicationMgr registers a sink with the process-wide EngineCore and raises its events in the
// domain where it was created.
using System;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.Interop.API
{
	public enum UIMessageCodes
	{
		UIMsg_EndExecution = 4,
		UIMsg_BreakOnUserRequest = 5,
		UIMsg_BreakOnRunTimeError = 6,
		UIMsg_BreakOnBreakpoint = 7,
		UIMsg_ResumeFromBreak = 8,
		UIMsg_OutputMessages = 20,
		UIMsg_Locate = 21,
		UIMsg_ModelState_Identified = 30,
		UIMsg_ModelState_BeginTesting = 31,
		UIMsg_ModelState_TestingComplete = 32,
	}

	[Serializable]
	public class UIMessage
	{
		/// <summary>Host-side.</summary>
		public UIMessage(UIMessageCodes code, Execution execution = null, Thread thread = null, bool isSynchronous = false,
			double numericData = 0, string stringData = "", object activeXData = null)
		{
			Event = code;
			Execution = execution;
			Thread = thread;
			IsSynchronous = isSynchronous;
			NumericData = numericData;
			StringData = stringData ?? "";
			ActiveXData = activeXData;
		}

		public UIMessageCodes Event { get; private set; }
		public Execution Execution { get; private set; }
		public Thread Thread { get; private set; }
		public bool IsSynchronous { get; private set; }
		public double NumericData { get; private set; }
		public string StringData { get; private set; }
		/// <summary>Must be serializable or MarshalByRefObject to cross domains.</summary>
		public object ActiveXData { get; private set; }
	}
}

namespace NationalInstruments.TestStand.Interop.UI
{
	public delegate void UIMessageEventHandler(UIMessage uiMsg, ref bool cancel);
	public delegate void AfterUIMessageEventHandler(UIMessage uiMsg);

	public interface IApplicationMgr
	{
		void RaiseError(int errorCode, string message);
	}

	public class ApplicationMgr : IApplicationMgr
	{
		static readonly object sLock = new object();
		static ApplicationMgr sDomainAppMgr;

		readonly UIMessageSink mSink;

		public ApplicationMgr()
		{
			lock (sLock)
			{
				if (sDomainAppMgr == null)
					sDomainAppMgr = this;
			}
			mSink = new UIMessageSink(this);
			EngineCore.Instance.RegisterSink(mSink);
		}

		/// <summary>Handlers run on the engine's dispatcher thread, one message at a time.</summary>
		public event UIMessageEventHandler UIMessageEvent;
		public event AfterUIMessageEventHandler AfterUIMessageEvent;

		/// <summary>Reports an error without UI: stored and written to Console.Error.</summary>
		public void RaiseError(int errorCode, string message)
		{
			LastErrorCode = errorCode;
			LastErrorMessage = message;
			Console.Error.WriteLine("ApplicationMgr error " + errorCode + ": " + message);
		}

		/// <summary>Host-side: the last RaiseError call (0 / null if none).</summary>
		public int LastErrorCode { get; private set; }
		public string LastErrorMessage { get; private set; }

		/// <summary>The first ApplicationMgr created in this domain, created on demand.</summary>
		internal static ApplicationMgr ForCurrentDomain()
		{
			lock (sLock)
			{
				if (sDomainAppMgr == null)
					new ApplicationMgr();
				return sDomainAppMgr;
			}
		}

		internal void Raise(UIMessage message)
		{
			bool cancel = false;
			UIMessageEventHandler handler = UIMessageEvent;
			if (handler != null)
				handler(message, ref cancel);
			AfterUIMessageEventHandler after = AfterUIMessageEvent;
			if (after != null && !cancel)
				after(message);
		}
	}

	/// <summary>Receives the core's deliveries in the ApplicationMgr's domain.</summary>
	public class UIMessageSink : MarshalByRefObject
	{
		readonly ApplicationMgr mOwner;

		internal UIMessageSink(ApplicationMgr owner) { mOwner = owner; }

		public void Deliver(UIMessage message)
		{
			try
			{
				mOwner.Raise(message);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("UI message handler failed: " + e);
			}
		}

		public override object InitializeLifetimeService() { return null; }
	}
}
