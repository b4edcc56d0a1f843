// Stand-in for the host engine's API: the Engine object (a per-domain facade over the one
// process-wide EngineCore), its enums, adapters, the escape utility and the resource strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NationalInstruments.TestStand.Interop.UI;

namespace NationalInstruments.TestStand.Interop.API
{
	public enum ProfilerStates
	{
		ProfilerStateExec = 0,
		ProfilerStateStep = 1,
		ProfilerStateCleanup = 2,
		ProfilerStateResource = 3,
		ProfilerStateSetup = 4,
		ProfilerStateRelease = 5,

		ProfilerBlocked = 1,
		ProfilerUsingResource = 2,
		ProfilerComplete = 3,
		ProfilerAborted = 4,
		ProfilerCanceled = 5,

		ProfilerState_Began = 2,
		ProfilerState_Ended = 3,
		ProfilerState_Instantaneous = 3,
	}

	public enum PropertyOptions
	{
		PropOption_NoOptions = 0,
		PropOption_InsertIfMissing = 1,
	}

	public enum InternalOptions
	{
		InternalOptionAppMgr = 1,
	}

	public enum PropertyObjectFileTypes { PropertyObjectFileTypeXML = 0 }
	public enum FileWritingFormats { FileWritingFormatHierarchical = 0 }
	public enum WriteFileFormat { WriteFileFormat_WriteToDisk = 0 }
	public enum TypeConflictHandlerTypes { ReplaceWithDefault = 0 }
	public enum MsgBoxTypes { MsgBox_Default = 0 }

	public enum OutputMessageSeverityTypes
	{
		OutputMessageSeverity_Information = 0,
		OutputMessageSeverity_Warning = 1,
		OutputMessageSeverity_Error = 2,
	}

	public interface IEngine
	{
		int ProfilerOptions { get; set; }
		string ProfilerOutputMessageCategoryName { get; }
		double SecondsSinceStart { get; }
		int MajorVersion { get; }
		int NumAdapters { get; }
		Adapter GetAdapter(int index);
		int AppMainHwnd { get; }
		int DotNetGarbageCollectionInterval { get; set; }
		int ProfilerInputOutputCaptureMaximumTextLength { get; set; }
		EngineUtility Utility { get; }
		bool GetModuleProfiling(string adapterKeyName);
		void SetModuleProfiling(string adapterKeyName, bool enabled);
		void BeginProfiling();
		void EndProfiling();
		object GetInternalOption(InternalOptions option);
		string GetResourceString(string category, string tag, string defaultString, out object found);
		void LaunchExternalViewer(string path);
		OutputMessage LogProfilerAction(string mechanism, string reserved, SequenceContext context, string uniqueThreadId, string threadDisplayName,
			string name, ProfilerStates state, string operation, double time, bool force, object reserved2);
		OutputMessage NewOutputMessage(string text, string category, OutputMessageSeverityTypes severity, object reserved);
		OutputMessages NewOutputMessages();
		PropertyObjectFile NewPropertyObjectFile(PropertyObjectFileTypes fileType);
		int DisplayMessageBox(string title, string text, MsgBoxTypes type, int options, int defaultButton);
		void DisplayHelpTopic(int topicId, string helpFile, string reserved1, string reserved2, string reserved3, string reserved4);
		bool DisplayFileDialog(string title, string okText, string initialPath, out string[] selectedPaths, out string[] absolutePaths,
			int options, string defaultExtension, int win32Flags, string filter, object reserved, ref object fileExtensions, ref object selectedExtension);
	}

	/// <summary>
	/// Each instance is a thin facade in its own AppDomain; all state lives in the one EngineCore of
	/// the process's default domain.
	/// </summary>
	public class Engine : IEngine
	{
		readonly EngineCore mCore = EngineCore.Instance;
		readonly EngineUtility mUtility = new EngineUtility();

		public int ProfilerOptions { get { return mCore.ProfilerOptions; } set { mCore.ProfilerOptions = value; } }
		public string ProfilerOutputMessageCategoryName { get { return EngineCore.ProfilerCategory; } }
		public double SecondsSinceStart { get { return mCore.SecondsSinceStart; } }
		/// <summary>
		/// Fixed at 20 in this stub whatever is installed, unlike the engine, which reports its own
		/// major version.
		/// </summary>
		public int MajorVersion { get { return 20; } }
		/// <summary>
		/// Always 0 and read-only here, unlike the engine, where the application sets the handle of
		/// its main window through this property and reads it back.
		/// </summary>
		public int AppMainHwnd { get { return 0; } }
		public int DotNetGarbageCollectionInterval { get { return mCore.DotNetGarbageCollectionInterval; } set { mCore.DotNetGarbageCollectionInterval = value; } }
		public int ProfilerInputOutputCaptureMaximumTextLength { get { return mCore.CaptureMaximumTextLength; } set { mCore.CaptureMaximumTextLength = value; } }
		public EngineUtility Utility { get { return mUtility; } }

		public int NumAdapters { get { return Adapter.All.Length; } }
		public Adapter GetAdapter(int index) { return Adapter.All[index]; }
		public bool GetModuleProfiling(string adapterKeyName) { return mCore.GetModuleProfiling(adapterKeyName); }
		public void SetModuleProfiling(string adapterKeyName, bool enabled) { mCore.SetModuleProfiling(adapterKeyName, enabled); }

		public void BeginProfiling() { mCore.BeginProfiling(); }
		public void EndProfiling() { mCore.EndProfiling(); }

		public object GetInternalOption(InternalOptions option)
		{
			if (option == InternalOptions.InternalOptionAppMgr)
				return ApplicationMgr.ForCurrentDomain();
			return null;
		}

		public string GetResourceString(string category, string tag, string defaultString, out object found)
		{
			string text;
			bool ok = ResourceStrings.TryGet(category, tag, out text);
			found = ok;
			return ok ? text : defaultString;
		}

		public OutputMessage LogProfilerAction(string mechanism, string reserved, SequenceContext context, string uniqueThreadId, string threadDisplayName,
			string name, ProfilerStates state, string operation, double time, bool force, object reserved2)
		{
			return mCore.LogProfilerAction(mechanism, context, uniqueThreadId, threadDisplayName, name, state, operation, force);
		}

		public OutputMessage NewOutputMessage(string text, string category, OutputMessageSeverityTypes severity, object reserved)
		{
			return new OutputMessage(text, category, severity, mCore.SecondsSinceStart);
		}

		public OutputMessages NewOutputMessages() { return new OutputMessages(); }

		public PropertyObjectFile NewPropertyObjectFile(PropertyObjectFileTypes fileType) { return new PropertyObjectFile(); }

		// The host's dialogs: the answer set beforehand through the host-side settings below, else the
		// Windows Forms dialog, modal on the calling thread. A box with a default button (the caller
		// reads the answer) has OK (1) and Cancel (2).
		public int DisplayMessageBox(string title, string text, MsgBoxTypes type, int options, int defaultButton)
		{
			int? answer = mCore.ShowMessageBox(title, text);
			return answer ?? (int)MessageBox.Show(text, title, defaultButton > 0 ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK);
		}

		/// <summary>
		/// Only records the topic id for LastHelpTopicId and opens no help, unlike the engine,
		/// which displays the topic from the given help file.
		/// </summary>
		public void DisplayHelpTopic(int topicId, string helpFile, string reserved1, string reserved2, string reserved3, string reserved4)
		{
			mCore.LastHelpTopicId = topicId;
		}

		/// <summary>
		/// Only records the path for LastExternalViewerPath and launches nothing, unlike the
		/// engine, which opens the file in an external viewer.
		/// </summary>
		public void LaunchExternalViewer(string path)
		{
			mCore.LastExternalViewerPath = path;
		}

		/// <summary>
		/// okText, initialPath, options and the extension arguments are ignored, and at most one
		/// path comes back. The engine's dialog, by contrast, opens at initialPath.
		/// </summary>
		public bool DisplayFileDialog(string title, string okText, string initialPath, out string[] selectedPaths, out string[] absolutePaths,
			int options, string defaultExtension, int win32Flags, string filter, object reserved, ref object fileExtensions, ref object selectedExtension)
		{
			string answer = mCore.FileDialogAnswer;
			if (answer == null)
			{
				// Win32 OFN_FILEMUSTEXIST asks for an open dialog.
				using (FileDialog dialog = (win32Flags & 0x1000) != 0 ? (FileDialog)new OpenFileDialog() : new SaveFileDialog())
				{
					dialog.Title = title;
					dialog.Filter = filter;
					dialog.DefaultExt = defaultExtension;
					answer = dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
				}
			}
			selectedPaths = answer == "" ? new string[0] : new[] { answer };
			absolutePaths = answer == "" ? new string[0] : new[] { answer };
			return answer != "";
		}

		public bool DisplayFileDialog(string title, string okText, string initialPath, out string[] selectedPaths, out string[] absolutePaths,
			int options, string defaultExtension, int win32Flags, string filter, object reserved, object fileExtensions, object selectedExtension)
		{
			return DisplayFileDialog(title, okText, initialPath, out selectedPaths, out absolutePaths, options, defaultExtension, win32Flags, filter,
				reserved, ref fileExtensions, ref selectedExtension);
		}

		// ---- Host-side members (tests and demo hosts) ----

		/// <summary>Raises a UI message to every ApplicationMgr, in order with posted output messages.
		/// Returns after delivery when msg.IsSynchronous.</summary>
		public void PostUIMessage(UIMessage msg) { mCore.PostUIMessage(msg); }

		/// <summary>Answer DisplayMessageBox returns; null (default) shows the box.</summary>
		public int? MessageBoxAnswer { get { return mCore.MessageBoxAnswer; } set { mCore.MessageBoxAnswer = value; } }
		/// <summary>Title and text of the last DisplayMessageBox call, separated by a newline; null if none.</summary>
		public string LastMessageBoxText { get { return mCore.LastMessageBoxText; } }
		/// <summary>Path DisplayFileDialog accepts; "" cancels; null (default) shows the dialog.</summary>
		public string FileDialogAnswer { get { return mCore.FileDialogAnswer; } set { mCore.FileDialogAnswer = value; } }
		/// <summary>Topic id of the last DisplayHelpTopic call; -1 if none.</summary>
		public int LastHelpTopicId { get { return mCore.LastHelpTopicId; } }
		/// <summary>Path of the last LaunchExternalViewer call; null if none.</summary>
		public string LastExternalViewerPath { get { return mCore.LastExternalViewerPath; } }
	}

	[Serializable]
	public class Adapter
	{
		internal static readonly Adapter[] All =
		{
			new Adapter("None Adapter", "<None>", true),
			new Adapter("Sequence Adapter", "Sequence", true),
			new Adapter("DotNet Adapter", ".NET", true),
			new Adapter("C DLL Adapter", "C/C++ DLL", true),
			new Adapter("Python Adapter", "Python", true),
			new Adapter("HTBasic Adapter", "HTBasic", !Environment.Is64BitProcess),
		};

		internal Adapter(string keyName, string displayName, bool isSupported)
		{
			KeyName = keyName;
			DisplayName = displayName;
			IsSupported = isSupported;
		}

		public string KeyName { get; private set; }
		public string DisplayName { get; private set; }
		public bool IsSupported { get; private set; }
	}

	/// <summary>
	/// Loaded by path into the profiler's domain; creating it only brings this assembly there.
	/// </summary>
	public class UIStyleClass : MarshalByRefObject
	{
		public UIStyleClass() { }
		public override object InitializeLifetimeService() { return null; }
	}

	/// <summary>
	/// The engine's string utility: option 1 = C-style literal with surrounding quotes, 0 = no quotes.
	/// </summary>
	public class EngineUtility
	{
		public string Escape(string value, int options)
		{
			StringBuilder sb = new StringBuilder(value.Length + 8);
			if (options == 1)
				sb.Append('"');
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '"': sb.Append("\\\""); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < 0x20 || char.IsSurrogate(c) || c == '\uFFFE' || c == '\uFFFF')
							sb.Append("\\u").Append(((int)c).ToString("X4"));
						else
							sb.Append(c);
						break;
				}
			}
			if (options == 1)
				sb.Append('"');
			return sb.ToString();
		}

		public string Unescape(string value, int options)
		{
			int i = 0, end = value.Length;
			if (options == 1 && end > 0 && value[0] == '"')
				i = 1;
			StringBuilder sb = new StringBuilder(value.Length);
			while (i < end)
			{
				char c = value[i++];
				if (c == '"' && options == 1)
					break; // closing quote
				if (c != '\\' || i >= end)
				{
					sb.Append(c);
					continue;
				}
				char e = value[i++];
				switch (e)
				{
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case '0': sb.Append('\0'); break;
					case 'a': sb.Append('\a'); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'v': sb.Append('\v'); break;
					case 'u':
					case 'x':
						int digits = e == 'u' ? 4 : 2, code = 0, n = 0;
						while (n < digits && i < end && Uri.IsHexDigit(value[i]))
						{
							code = code * 16 + Convert.ToInt32(value[i].ToString(), 16);
							i++;
							n++;
						}
						sb.Append((char)code);
						break;
					default: sb.Append(e); break; // \\ \" \' and anything else
				}
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// ProfilerStrings.txt: "[CATEGORY]" starts a section, "TAG = text" lines (split at the first
	/// " = ", \n and \t escapes), '#' and blank lines ignored. Loaded once per domain.
	/// </summary>
	static class ResourceStrings
	{
		const string FileName = "ProfilerStrings.txt";
		static readonly object sLock = new object();
		static Dictionary<string, string> sTable;

		public static bool TryGet(string category, string tag, out string text)
		{
			return Table.TryGetValue((category ?? "") + "\u0001" + tag, out text);
		}

		static Dictionary<string, string> Table
		{
			get
			{
				lock (sLock)
				{
					if (sTable == null)
						sTable = Load();
					return sTable;
				}
			}
		}

		static string FindFile()
		{
			string[] dirs = { Path.GetDirectoryName(typeof(Engine).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory };
			foreach (string dir in dirs)
			{
				if (string.IsNullOrEmpty(dir))
					continue;
				string path = Path.Combine(dir, FileName);
				if (File.Exists(path))
					return path;
			}
			return null;
		}

		static Dictionary<string, string> Load()
		{
			var table = new Dictionary<string, string>(StringComparer.Ordinal);
			string path = FindFile();
			if (path == null)
				return table;
			string category = "";
			foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
			{
				string line = rawLine.TrimEnd('\r');
				string trimmed = line.Trim();
				if (trimmed.Length == 0 || trimmed[0] == '#')
					continue;
				if (trimmed[0] == '[' && trimmed[trimmed.Length - 1] == ']')
				{
					category = trimmed.Substring(1, trimmed.Length - 2);
					continue;
				}
				int sep = line.IndexOf(" = ", StringComparison.Ordinal);
				string tag, text;
				if (sep >= 0)
				{
					tag = line.Substring(0, sep).Trim();
					text = line.Substring(sep + 3);
				}
				else if (line.TrimEnd().EndsWith(" ="))
				{
					tag = line.TrimEnd();
					tag = tag.Substring(0, tag.Length - 2).Trim();
					text = "";
				}
				else
					continue;
				table[category + "\u0001" + tag] = text.Replace("\\n", "\n").Replace("\\t", "\t");
			}
			return table;
		}
	}
}

namespace TSSyncLib
{
	public enum BatchSyncType
	{
		NoneValue = 0,
		SerialValue = 1,
		ParallelValue = 2,
		OneThreadOnlyValue = 3,
	}
}
