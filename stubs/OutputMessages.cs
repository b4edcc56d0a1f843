// Stand-in for the host engine's API: output messages (posted back to the UI as
// UIMsg_OutputMessages), message collections and their PropertyObject form, and locations.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NationalInstruments.TestStand.Interop.API
{
	[Serializable]
	public class OutputMessage
	{
		readonly PropertyObject mValue = new PropertyObject();
		readonly Locations mExecutionLocations = new Locations();
		readonly Locations mFileLocations = new Locations();

		internal OutputMessage(string text, string category, OutputMessageSeverityTypes severity, double timeInSeconds)
		{
			Text = text ?? "";
			Category = category ?? "";
			Severity = severity;
			TimeInSeconds = timeInSeconds;
		}

		public string Text { get; private set; }
		public string Category { get; private set; }
		public OutputMessageSeverityTypes Severity { get; private set; }
		public double TimeInSeconds { get; set; }
		public Locations ExecutionLocations { get { return mExecutionLocations; } }
		public Locations FileLocations { get { return mFileLocations; } }

		/// <summary>The message's own properties: the same live object on every call.</summary>
		public PropertyObject AsPropertyObject() { return mValue; }

		/// <summary>Queues the message for delivery as part of a UIMsg_OutputMessages batch.</summary>
		public void Post() { EngineCore.Instance.Post(this); }

		internal PropertyObject ToPropertyObject()
		{
			var po = new PropertyObject();
			po.SetValString("Text", 1, Text);
			po.SetValString("Category", 1, Category);
			po.SetValInteger64("Severity", 1, (long)Severity);
			po.SetValNumber("TimeInSeconds", 1, TimeInSeconds);
			po.SetPropertyObject("Value", 1, mValue.Clone());
			po.SetPropertyObject("ExecutionLocations", 1, mExecutionLocations.ToPropertyObject());
			po.SetPropertyObject("FileLocations", 1, mFileLocations.ToPropertyObject());
			return po;
		}

		internal static OutputMessage FromPropertyObject(PropertyObject po)
		{
			var message = new OutputMessage(po.GetValString("Text", 0), po.GetValString("Category", 0),
				(OutputMessageSeverityTypes)po.GetValInteger64("Severity", 0), po.GetValNumber("TimeInSeconds", 0));
			PropertyObject value = po.GetPropertyObject("Value", 0).Clone();
			message.mValue.mChildren = value.mChildren;
			message.mValue.mAttributes = value.mAttributes;
			if (po.Exists("ExecutionLocations", 0))
				message.mExecutionLocations.FromPropertyObject(po.GetPropertyObject("ExecutionLocations", 0));
			if (po.Exists("FileLocations", 0))
				message.mFileLocations.FromPropertyObject(po.GetPropertyObject("FileLocations", 0));
			return message;
		}
	}

	[Serializable]
	public class OutputMessages : IEnumerable<OutputMessage>
	{
		readonly List<OutputMessage> mMessages = new List<OutputMessage>();

		public int Count { get { return mMessages.Count; } }
		public OutputMessage this[int index] { get { return mMessages[index]; } }
		public void Add(OutputMessage message) { mMessages.Add(message); }
		public void Clear() { mMessages.Clear(); }

		/// <summary>Appends this collection's messages to dest.</summary>
		public void CopyMessagesToCollection(OutputMessages dest) { dest.mMessages.AddRange(mMessages); }

		/// <summary>One container per message: text, category, severity, time, the property
		/// subtree (with attributes) and both location lists.</summary>
		public PropertyObject ToPropertyObject(bool reserved)
		{
			var po = new PropertyObject();
			for (int i = 0; i < mMessages.Count; i++)
				po.AddChild("Message" + i, mMessages[i].ToPropertyObject());
			return po;
		}

		/// <summary>Replaces the contents with the messages of a ToPropertyObject result.</summary>
		public void FromPropertyObject(PropertyObject po)
		{
			mMessages.Clear();
			for (int i = 0; i < po.NumChildren; i++)
				mMessages.Add(OutputMessage.FromPropertyObject(po.GetChild(i).Value));
		}

		public IEnumerator<OutputMessage> GetEnumerator() { return mMessages.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return mMessages.GetEnumerator(); }
	}

	[Serializable]
	public class Location
	{
		public string FilePath { get; set; }
		public int FileId { get; set; }
		public int ExecutionId { get; set; }
		public string SequenceName { get; set; }
		public string StepId { get; set; }
		public int ThreadId { get; set; }
		public string PropertyPath { get; set; }
		public int Kind { get; set; }
		public int Element { get; set; }

		internal PropertyObject ToPropertyObject()
		{
			var po = new PropertyObject();
			po.SetValString("FilePath", 1, FilePath ?? "");
			po.SetValInteger64("FileId", 1, FileId);
			po.SetValInteger64("ExecutionId", 1, ExecutionId);
			po.SetValString("SequenceName", 1, SequenceName ?? "");
			po.SetValString("StepId", 1, StepId ?? "");
			po.SetValInteger64("ThreadId", 1, ThreadId);
			po.SetValString("PropertyPath", 1, PropertyPath ?? "");
			po.SetValInteger64("Kind", 1, Kind);
			po.SetValInteger64("Element", 1, Element);
			return po;
		}

		internal static Location FromPropertyObject(PropertyObject po)
		{
			return new Location
			{
				FilePath = po.GetValString("FilePath", 0),
				FileId = (int)po.GetValInteger64("FileId", 0),
				ExecutionId = (int)po.GetValInteger64("ExecutionId", 0),
				SequenceName = po.GetValString("SequenceName", 0),
				StepId = po.GetValString("StepId", 0),
				ThreadId = (int)po.GetValInteger64("ThreadId", 0),
				PropertyPath = po.GetValString("PropertyPath", 0),
				Kind = (int)po.GetValInteger64("Kind", 0),
				Element = (int)po.GetValInteger64("Element", 0),
			};
		}
	}

	[Serializable]
	public class Locations
	{
		readonly List<Location> mLocations = new List<Location>();

		public int Count { get { return mLocations.Count; } }
		public Location this[int index] { get { return mLocations[index]; } }
		public bool LocationFound { get; private set; }

		/// <summary>Host-side: adds a location.</summary>
		public void Add(Location location) { mLocations.Add(location); }

		/// <summary>Asks the engine to show the location; it answers with UIMsg_Locate (ActiveXData = these Locations).</summary>
		public void GotoLocation(int index)
		{
			LocationFound = index >= 0 && index < mLocations.Count;
			EngineCore.Instance.Locate(this);
		}

		internal PropertyObject ToPropertyObject()
		{
			var po = new PropertyObject();
			for (int i = 0; i < mLocations.Count; i++)
				po.AddChild("Location" + i, mLocations[i].ToPropertyObject());
			return po;
		}

		internal void FromPropertyObject(PropertyObject po)
		{
			mLocations.Clear();
			for (int i = 0; i < po.NumChildren; i++)
				mLocations.Add(Location.FromPropertyObject(po.GetChild(i).Value));
		}
	}
}
