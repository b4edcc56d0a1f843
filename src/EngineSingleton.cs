using System;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// The one engine the profiler talks to, created on first use; every lookup of the profiler's
	/// own strings goes through it.
	/// </summary>
	internal static class EngineSingleton
	{
		/// <summary>
		/// Category of the profiler window's own strings, used when no category is named.
		/// </summary>
		internal const string DefaultCategory = "PROFILER_WINDOW";

		static readonly object sLock = new object();
		static Engine sEngine;

		public static Engine Engine
		{
			get
			{
				lock (sLock)
				{
					if (sEngine == null)
						sEngine = new Engine();
					return sEngine;
				}
			}
		}

		/// <summary>
		/// Returns an empty string when the tag is missing.
		/// </summary>
		public static string GetResourceString(string tag)
		{
			return GetResourceString(DefaultCategory, tag, string.Empty);
		}

		public static string GetResourceString(string category, string tag)
		{
			return GetResourceString(category, tag, string.Empty);
		}

		public static string GetResourceString(string category, string tag, string defaultValue)
		{
			object found;
			return Engine.GetResourceString(category, tag, defaultValue, out found);
		}

		/// <summary>
		/// Releases the engine; a later use creates a new one.
		/// </summary>
		public static void Cleanup()
		{
			lock (sLock)
				sEngine = null;
		}
	}
}
