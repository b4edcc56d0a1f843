using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// Represents an instance of the window of the profiler.
	/// This is the only class that can be referenced in VB.NET and C# after this project is added to a project as a reference.
	/// Since no one has access to the instances of this class, one cannot call non-static methods in Microsoft's VB (VSA).
	/// We therefore have static methods on the Profiler that access a single instance.
	/// </summary>
	public class Profiler : MarshalByRefObject
	{
		/// <summary>
		/// Owned by this instance for its whole life and disposed in the Closed handler; every
		/// member below that touches it goes through Invoke so the work runs on the thread that
		/// created the form.
		/// </summary>
		readonly ProfilerForm mProfilerForm;
		
		/// <summary>
		/// Returns the form of the profiler window.
		/// May throw exceptions if the profiler is not open.
		/// </summary>
		public static Form Form
		{
			// Passing true opens the window if none exists, so reading this property has the side
			// effect of showing the profiler.
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticProfilerForm;
			}
		}
		
		/// <summary>
		/// Creates the form and hooks the close handler before registering the resolver, so the
		/// resolver subscription always has a matching removal when the window closes.
		/// </summary>
		internal Profiler()
		{
			mProfilerForm = new ProfilerForm();
			// Runs once when the window closes: the instance leaves the singleton slot before the
			// form is disposed, so later static calls that ask for a profiler create a new window
			// instead of reaching a disposed form.
			mProfilerForm.Closed += (sender, args) =>
			{
				// Must come first in the handler; if the form were disposed while still
				// registered, a concurrent GetProfiler(false) could return this instance and its
				// Invoke calls would fail on a disposed control.
				ProfilerRetriever.RemoveProfilerSingleton(this);
				if (mProfilerForm != null)
					mProfilerForm.Dispose();
                // remove subscription
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
				// Runs last, after the resolver is unhooked and the form disposed, so nothing in
				// this handler touches the engine after it has been cleaned up.
				EngineSingleton.Cleanup();
            };

            // Resolve requests for this assembly by its full name, since binding by name
            // alone can fail when the profiler is loaded by itself from a script.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Answers only an exact full-name match for this assembly, including version, culture and
        /// public key token; any other request returns null so other handlers or the default
        /// probing can try.
        /// </summary>
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name == System.Reflection.Assembly.GetExecutingAssembly().FullName)
            {
                return System.Reflection.Assembly.GetExecutingAssembly();
            }
            return null;
        }

        /// <summary>
		/// Closes the profiler window.
		/// Does nothing if it's already closed.
		/// </summary>
		public static void Close()
		{
			// Passes false so that closing never creates a window just to close it again; with no
			// open profiler this call does nothing.
			var profiler = ProfilerRetriever.GetProfiler(false);
			if (profiler != null)
				profiler.NonStaticClose();
		}
		
		/// <summary>
		/// Shows the profiler.
		/// Does nothing if we're already open.
		/// </summary>
		public static void Open()
		{
			// The retriever creates and shows the window only when none exists, so repeated calls
			// leave a single instance.
			ProfilerRetriever.GetProfiler(true);
		}
		
		/// <summary>
		/// Gets or sets whether the profiler is open.
		/// </summary>
		public static bool IsOpen
		{
			get
			{
				// Uses false so that asking whether the profiler is open never opens it.
				return ProfilerRetriever.GetProfiler(false) != null;
			}
			set
			{
				// Setting the current value does nothing, so assigning true to an open profiler
				// does not reset it and false on a closed one does not create it.
				if (value != IsOpen)
				{
					if (value == false)
						Close();
					else
						Open();
				}
			}
		}
		
		/// <summary>
		/// Gets/sets the zoom mode of the thread graph to either automatic or by the Manual Zoom Factor
		/// </summary>
		public static ZoomModes ThreadGraphZoomMode
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticThreadGraphZoomMode;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticThreadGraphZoomMode = value;
			}
		}
		
		/// <summary>
		/// Gets/sets the zoom mode of the item graph to either automatic or by the Manual Zoom Factor
		/// </summary>
		public static ZoomModes ItemGraphZoomMode
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticItemGraphZoomMode;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticItemGraphZoomMode = value;
			}
		}
		
		/// <summary>
		/// Gets/sets the zoom percentage of the thread graph when it is in Manual Zoom Mode
		/// </summary>
		public static double ThreadGraphZoomPercent
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticThreadGraphZoomPercent;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticThreadGraphZoomPercent = value;
			}
		}
		
		/// <summary>
		/// Gets/sets the zoom percentage of the item graph when it is in Manual Zoom Mode
		/// </summary>
		public static double ItemGraphZoomPercent
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticItemGraphZoomPercent;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticItemGraphZoomPercent = value;
			}
		}

        /// <summary>
        /// Gets/sets the view of the currently active table.
        /// </summary>
        public static ProfilerTable ActiveTable
        {
            get
            {
                return ProfilerRetriever.GetProfiler(true).NonStaticActiveTable;
            }
            set
            {
                ProfilerRetriever.GetProfiler(true).NonStaticActiveTable = value;
            }
        }

        /// <summary>
		/// Selects everything in the currently active page.
		/// </summary>
		public static void SelectAll()
		{
			ProfilerRetriever.GetProfiler(true).NonStaticSelectAll();
		}
		
		/// <summary>
		/// Copies the current selection or all information in the currently active page to the clipboard.
		/// </summary>
		/// <returns>Returns a tab-delimited list of fields of the copied information.</returns>
		public static string Copy()
		{
			return ProfilerRetriever.GetProfiler(true).NonStaticCopy();
		}
		
		/// <summary>
		/// Handles any pending events on the GUI thread, so the display is shown up to date.
		/// </summary>
		public static void ProcessPendingEvents()
		{
			ProfilerRetriever.GetProfiler(true).NonStaticProcessPendingEvents();
		}
		
		/// <summary>
		/// Tells the graphs to hide any items that last less than the given amount of time, in seconds.
		/// </summary>
		public static double MinimumVisibleOperationLength
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticMinimumVisibleOperationLength;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticMinimumVisibleOperationLength = value;
			}
		}
		
		/// <summary>
		/// Allows you to reset the profiler to its default properties if you have changed it.
		/// </summary>
		public static void ResetToDefaults()
		{
			ProfilerRetriever.GetProfiler(true).NonStaticResetToDefaults();
		}
		
		/// <summary>
		/// Gets or sets the active graph
		/// </summary>
		public static ProfilerGraph ActiveGraph
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticActiveGraph;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticActiveGraph = value;
			}
		}
		
		/// <summary>
		/// Saves the current profile to the given file.
		/// The profile includes the current zoom and scroll settings.
		/// </summary>
		public static void Save(string path)
		{
			ProfilerRetriever.GetProfiler(true).NonStaticSave(path);
		}
		
		/// <summary>
		/// Loads profile on which graphs and tables to show from the given file.
		/// Note that limits on the duration and number of events are currently not persisted.
		/// </summary>
		public static void Load(string path)
		{
			ProfilerRetriever.GetProfiler(true).NonStaticLoad(path);
		}
		
		/// <summary>
		/// Shows all mechanisms.
		/// Available for compatibility with older versions of the profiler.
		/// </summary>
		public static void ShowEverything()
		{
			ProfilerRetriever.GetProfiler(true).NonStaticShowEverything();
		}
		
		/// <summary>
		/// Hides everything except for time-related mechanisms.
		/// </summary>
		public static void ShowNothing()
		{
			ProfilerRetriever.GetProfiler(true).NonStaticShowNothing();
		}
		
		/// <summary>
		/// Clears the profiler information.
		/// </summary>
		public static void Clear()
		{
			ProfilerRetriever.GetProfiler(true).NonStaticClear();
		}
		
		/// <summary>
		/// Similar to Clear, but performed after the given delay.
		/// </summary>
		public static void DelayedClear(double delay)
		{
			ProfilerRetriever.GetProfiler(true).NonStaticDelayedClear(delay);
		}
		
		/// <summary>
		/// Allows you to specify whether information from a certain adapter is displayed.
		/// Changes via this method are not persisted.
		/// </summary>
		public static void SetAdapterHidden(string adapterKeyName, bool hidden)
		{
			ProfilerRetriever.GetProfiler(true).NonStaticSetAdapterHidden(adapterKeyName, hidden);
		}
		
		/// <summary>
		/// Allows you to query whether information from a certain adapter is displayed.
		/// Changes via the SetAdapterHidden method are not persisted.
		/// </summary>
		public static bool GetAdapterHidden(string adapterKeyName)
		{
			return ProfilerRetriever.GetProfiler(true).NonStaticGetAdapterHidden(adapterKeyName);
		}
		
		/// <summary>
		/// Gets or sets whether the window is visible.
		/// This will not revert any changes you have made to it.
		/// </summary>
		public static bool Visible
		{
			get
			{
				// Reads without creating, so a closed profiler reports false rather than being
				// opened just to be queried.
				var profiler = ProfilerRetriever.GetProfiler(false);
				if (profiler == null)
					return false;
				return profiler.NonStaticVisible;
			}
			set
			{
				// Compared first so that assigning false while closed does not open a window
				// merely to hide it; assigning true while closed opens it.
				if (value != Visible)
					ProfilerRetriever.GetProfiler(true).NonStaticVisible = value;
			}
		}
		
		/// <summary>
		/// Gets the number of operations (also known as "items" in the GUI) that exist.
		/// </summary>
		public static int NumberOfOperations
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticNumberOfOperations;
			}
		}
		
		/// <summary>
		/// Gets the number of incomplete operations, which may occur because of profiler events receieved out of order by the profiler or for defaulted calls.
		/// </summary>
		public static int NumberOfIncompleteOperations
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticNumberOfIncompleteOperations;
			}
		}

		/// <summary>
		/// Returns the Windows form representing the window of the Profiler.
		/// This can be passed into Form.Show dialogs to make this window modal.
		/// </summary>
		public static Form ProfilerForm
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticProfilerForm;
			}
		}
		
		/// <summary>
		/// This can be used to bring the profiler to the foreground.
		/// </summary>
		public static void BringToFront()
		{
			ProfilerRetriever.GetProfiler(true).NonStaticBringToFront();
		}
		
		/// <summary>
		/// This property, when set to False, will suspend the collection of data.
		/// Data that was already received and processed will remain, however.
		/// </summary>
		public static bool DataCollectionEnabled
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticDataCollectionEnabled;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticDataCollectionEnabled = value;
			}
		}
		
		/// <summary>
		/// Determines whether information about hidden mechanisms should be discarded.
		/// </summary>
		public static bool DiscardHiddenInformation
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticDiscardHiddenInformation;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticDiscardHiddenInformation = value;
			}
		}
		
		/// <summary>
		/// Gets or sets which mechanisms are currently being shown.
		/// Because of the order of operations, changing this may not be persisted in the profiles.
		/// </summary>
		public static MechanismFlags VisibleMechanisms
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticVisibleMechanisms;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticVisibleMechanisms = value;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Lock should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowLocks
		{
			get
			{
				// Each Show property reads the whole mask once through the form and tests one bit,
				// so each call costs one cross-thread Invoke.
				return (VisibleMechanisms & MechanismFlags.Lock) != 0;
			}
			set
			{
				// A read-modify-write over two separate Invoke calls: another thread changing
				// VisibleMechanisms between the read and the write will have its change
				// overwritten. For example, with Lock and Wait visible, clearing Lock writes back
				// Wait only.
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Lock;
				else
					VisibleMechanisms &= ~MechanismFlags.Lock;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Suspension should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowSuspensions
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.Suspension) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Suspension;
				else
					VisibleMechanisms &= ~MechanismFlags.Suspension;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type AutoSchedule should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowAutoSchedule
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.AutoSchedule) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.AutoSchedule;
				else
					VisibleMechanisms &= ~MechanismFlags.AutoSchedule;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type BatchSynchronization should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowBatchSynchronization
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.BatchSynchronization) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.BatchSynchronization;
				else
					VisibleMechanisms &= ~MechanismFlags.BatchSynchronization;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Notification should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowNotification
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.Notification) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Notification;
				else
					VisibleMechanisms &= ~MechanismFlags.Notification;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Queue should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowQueue
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.Queue) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Queue;
				else
					VisibleMechanisms &= ~MechanismFlags.Queue;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Rendezvous should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowRendezvous
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.Rendezvous) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Rendezvous;
				else
					VisibleMechanisms &= ~MechanismFlags.Rendezvous;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Semaphore should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowSemaphore
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.Semaphore) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Semaphore;
				else
					VisibleMechanisms &= ~MechanismFlags.Semaphore;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Wait should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowWait
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.Wait) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Wait;
				else
					VisibleMechanisms &= ~MechanismFlags.Wait;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type StepTypeModule should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowStepTypeModule
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.StepTypeModule) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.StepTypeModule;
				else
					VisibleMechanisms &= ~MechanismFlags.StepTypeModule;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type StepModule should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowStepModule
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.StepModule) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.StepModule;
				else
					VisibleMechanisms &= ~MechanismFlags.StepModule;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Step should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowStep
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.Step) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Step;
				else
					VisibleMechanisms &= ~MechanismFlags.Step;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type UUT should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowUUT
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.UUT) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.UUT;
				else
					VisibleMechanisms &= ~MechanismFlags.UUT;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Batch should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowBatch
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.Batch) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Batch;
				else
					VisibleMechanisms &= ~MechanismFlags.Batch;
			}
		}
		
		/// <summary>
		/// Gets or sets whether mechanisms of type Lot should be shown.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowLot
		{
			get
			{
				return (VisibleMechanisms & MechanismFlags.Lot) != 0;
			}
			set
			{
				if (value == true)
					VisibleMechanisms |= MechanismFlags.Lot;
				else
					VisibleMechanisms &= ~MechanismFlags.Lot;
			}
		}
		
		/// <summary>
		/// Gets or sets whether or not information on UUTS, Batches, and Lots should be displayed in the graphs
		/// </summary>
		public static bool ShowUUTsBatchesAndLots
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticShowUUTsBatchesAndLots;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticShowUUTsBatchesAndLots = value;
			}
		}
		
		/// <summary>
		/// Enables or disables whether the profiler should re-draw itself.
		/// This is useful material to put in a VBScript to make it run more quickly by disabling the display,
		/// executing a sequence, then re-enabling the display.
		/// </summary>
		public static bool DisplayUpdatesEnabled
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticDisplayUpdatesEnabled;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticDisplayUpdatesEnabled = value;
			}
		}
		
		/// <summary>
		/// Gets or sets whether the profiler shows the periods of time that a thread was blocked.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowBlockedThreads
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticShowBlockedThreads;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticShowBlockedThreads = value;
			}
		}
		
		/// <summary>
		/// Gets or sets whether the profiler shows the mechanism of Process models.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowProcessModels
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticShowProcessModels;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticShowProcessModels = value;
			}
		}
		
		/// <summary>
		/// Gets or sets whether the profiler shows a mechanism for loading modules.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowModuleLoads
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticShowModuleLoads;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticShowModuleLoads = value;
			}
		}
		
		/// <summary>
		/// Gets or sets whether the profiler shows a mechanism for module unloads.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static bool ShowModuleUnloads
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticShowModuleUnloads;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticShowModuleUnloads = value;
			}
		}
		
		/// <summary>
		/// Gets the number of operations that the profiler had received end events for without having start events for.
		/// You usually want to Clear the profiler when this occurs.
		/// </summary>
		public static int IncompleteOperationsCount
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticIncompleteOperationsCount;
			}
		}
		
		/// <summary>
		/// Gets or sets whether time is expressed in the form of seconds, milliseconds, microseconds, or nanoseconds.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static TimeUnits TimeUnits
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticTimeUnits;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticTimeUnits = value;
			}
		}

		/// <summary>
		/// Gets or sets whether a limit should be applied to the number of events that are shown in the graphs.
		/// </summary>
		public static bool LimitNumberOfEvents
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticLimitNumberOfEvents;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticLimitNumberOfEvents = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the maximum number of events that will be shown in the graphs.
		/// </summary>
		public static int NumberOfEventsLimit
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticNumberOfEventsLimit;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticNumberOfEventsLimit = value;
			}
		}
		
		/// <summary>
		/// Gets or sets whether a limit should be set on the duration for which events are shown in the graphs.
		/// </summary>
		public static bool LimitProfilerDuration
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticLimitProfilerDuration;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticLimitProfilerDuration = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the maximum number of seconds for which events should be shown in the graphs.
		/// </summary>
		public static double ProfilerDurationLimit
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticProfilerDurationLimit;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticProfilerDurationLimit = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the percentage that the graphs split the window.
		/// </summary>
		public static double GraphsAndTablesSplitterPercentage
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticGraphsAndTablesSplitterPercentage;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticGraphsAndTablesSplitterPercentage = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the file that operations are written to.
		/// </summary>
		public static string OperationsLogFile {
			get {
				return ProfilerRetriever.GetProfiler(true).NonStaticOperationsLogFile;
			}
			set {
				// Flushes events queued for the current log file first, so events received before
				// the change go to the old file and not the new one.
				ProcessPendingEvents(); // Before we open a new file, we want to write everything to the previous file.
				ProfilerRetriever.GetProfiler(true).NonStaticOperationsLogFile = value;
			}
		}
		
		/// <summary>
		/// Replaces the file with an otherwise blank log file.
		/// </summary>
		public static void ClearOperationsLogFile()
		{
			ProfilerRetriever.GetProfiler(true).NonStaticClearOperationsLogFile();
		}
		
		/// <summary>
		/// Gets or sets the origin for the time displayed in the Tables.
		/// Because of the order of operations, setting this property may not be persisted in the profile.
		/// </summary>
		public static TimeOrigin TimeOriginInTables
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticTimeOriginInTables;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticTimeOriginInTables = value;
			}
		}
		
		/// <summary>
		/// Gets or sets whether the profiler, when writing to the log file, includes the level of each operation.
		/// </summary>
		public static bool IncludeOperationLevelInLogFile
		{
			get
			{
				return ProfilerRetriever.GetProfiler(true).NonStaticIncludeOperationLevelInLogFile;
			}
			set
			{
				ProfilerRetriever.GetProfiler(true).NonStaticIncludeOperationLevelInLogFile = value;
			}
		}


		
		void NonStaticClose()
		{
			// Invoke blocks the caller until the form thread has run the close; the Closed handler
			// then removes the singleton and disposes the form on that thread.
			mProfilerForm.Invoke(new Action(() =>
			{
				mProfilerForm.Close();
			}));
		}
		
		MechanismFlags NonStaticVisibleMechanisms
		{
			get
			{
				// The initial value is returned only if the delegate does not assign it; Invoke
				// either runs the delegate to completion or throws, so normally the form's value
				// is returned.
				MechanismFlags mechanisms = MechanismFlags.None;
				mProfilerForm.Invoke(new Action(() =>
				{
					mechanisms = mProfilerForm.VisibleMechanisms;
				}));
				return mechanisms;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					// The second argument is passed as true by every scripted setter that takes
					// one, in the same way as the other SetShow and Show calls below.
					mProfilerForm.SetVisibleMechanisms(value, true);
				}));
			}
		}
		
		ZoomModes NonStaticThreadGraphZoomMode
		{
			get
			{
				// Same pattern as the other getters: the local is captured by the delegate,
				// written on the form thread, and read here after Invoke returns.
				ZoomModes returnValue = ZoomModes.Manual;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ThreadGraphZoomMode;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.ThreadGraphZoomMode = value;
				}));
			}
		}
		
		ZoomModes NonStaticItemGraphZoomMode
		{
			get
			{
				ZoomModes returnValue = ZoomModes.Manual;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ItemGraphZoomMode;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.ItemGraphZoomMode = value;
				}));
			}
		}
		
		double NonStaticItemGraphZoomPercent
		{
			get
			{
				double returnValue = 0;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ItemGraphZoomPercent;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.ItemGraphZoomPercent = value;
				}));
			}
		}
		
		double NonStaticThreadGraphZoomPercent
		{
			get
			{
				double returnValue = 0;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ThreadGraphZoomPercent;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.ThreadGraphZoomPercent = value;
				}));
			}
		}
		
		ProfilerGraph NonStaticActiveGraph
		{
			get
			{
				ProfilerGraph returnValue = ProfilerGraph.ItemUsagePerThread;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ActiveGraph;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.ActiveGraph = value;
				}));
			}
		}

        ProfilerTable NonStaticActiveTable
        {
            get
            {
                ProfilerTable returnValue = ProfilerTable.Events;
                mProfilerForm.Invoke(new Action(() =>
                {
                    returnValue = mProfilerForm.ActiveTable;
                }));
                return returnValue;
            }
            set
            {
                mProfilerForm.Invoke(new Action(() =>
                {
                    mProfilerForm.ActiveTable = value;
                }));
            }
        }

		void NonStaticSelectAll()
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				// Passes true, as Copy does, which marks the request as coming from this scripting
				// interface rather than from the window's own controls.
				mProfilerForm.SelectAll(true);
			}));
		}
		
		string NonStaticCopy()
		{
			string returnValue = null;
			mProfilerForm.Invoke(new Action(() =>
			{
				// Stays null only if the form returns null; the result is handed back to the
				// script as well as placed on the clipboard.
				returnValue = mProfilerForm.Copy(true);
			}));
			return returnValue;
		}
		
		void NonStaticProcessPendingEvents()
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				// Runs synchronously on the form thread, so when this returns, events queued
				// before the call have been handled and the display and log file reflect them.
				mProfilerForm.ProcessPendingProfilerEvents();
			}));
		}
		
		double NonStaticMinimumVisibleOperationLength
		{
			get
			{
				double returnValue = 0;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.MinimumVisibleOperationLength;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.MinimumVisibleOperationLength = value;
				}));
			}
		}
		
		void NonStaticResetToDefaults()
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				mProfilerForm.ResetToDefaults();
			}));
		}
		
		/// <summary>
		/// Returns the field directly without Invoke; the form object may be passed anywhere, but
		/// its members must still be used on its own thread.
		/// </summary>
		internal ProfilerForm NonStaticProfilerForm
		{
			get
			{
				return mProfilerForm;
			}
		}
		
		bool NonStaticDisplayUpdatesEnabled
		{
			get
			{
				bool returnValue = false;
				// Invoke marshals to the thread that created the form and waits, so scripts on
				// worker threads can call these accessors; on the form thread it runs inline.
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.DisplayUpdatesEnabled;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.DisplayUpdatesEnabled = value;
				}));
			}
		}
		
		bool NonStaticShowBlockedThreads
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ShowBlockedThreads;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.ShowBlockedThreads = value;
				}));
			}
		}
		
		bool NonStaticShowProcessModels
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ShowProcessModels;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					// Goes through a setter method rather than a property, like the other
					// mechanism switches, so the form can also be told, through the second
					// argument, that the change is scripted.
					mProfilerForm.SetShowProcessModels(value, true);
				}));
			}
		}
		
		bool NonStaticShowModuleLoads
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ShowModuleLoads;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.SetShowModuleLoads(value, true);
				}));
			}
		}
		
		bool NonStaticShowModuleUnloads
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ShowModuleUnloads;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.SetShowModuleUnloads(value, true);
				}));
			}
		}
		
		int NonStaticIncompleteOperationsCount
		{
			get
			{
				int returnValue = 0;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.IncompleteOperationsCount;
				}));
				return returnValue;
			}
		}
		
		public bool NonStaticShowUUTsBatchesAndLots
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ShowUUTsBatchesAndLots;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.SetShowUUTsBatchesAndLots(value, true);
				}));
			}
		}
		
		/// <summary>
		/// The path goes unchanged to the form; whether a missing file or directory throws is up to
		/// SaveProfile, and any exception raised there reaches the caller through Invoke.
		/// </summary>
		void NonStaticSave(string path)
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				mProfilerForm.SaveProfile(path);
			}));
		}
		
		void NonStaticShowEverything()
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				mProfilerForm.ShowEverything(true);
			}));
		}
		
		void NonStaticShowNothing()
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				mProfilerForm.ShowNothing(true);
			}));
		}
		
		void NonStaticLoad(string path)
		{
			// Loading replaces the settings the profile stores; values set earlier through
			// properties marked as possibly not persisted may be overwritten or not kept.
			mProfilerForm.Invoke(new Action(() =>
			{
				mProfilerForm.LoadProfile(path);
			}));
		}
		
		void NonStaticClear()
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				mProfilerForm.Clear();
			}));
		}
		
		void NonStaticDelayedClear(double delay)
		{
			// Only schedules the clear on the form; the call returns before the delay has passed.
			mProfilerForm.Invoke(new Action(() =>
			{
				mProfilerForm.DelayedClear(delay);
			}));
		}
		
		/// <summary>
		/// Changes here affect the display only and are not written into saved profiles.
		/// </summary>
		void NonStaticSetAdapterHidden(string adapterKeyName, bool hidden)
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				mProfilerForm.SetAdapterHidden(adapterKeyName, hidden);
			}));
		}
		
		bool NonStaticGetAdapterHidden(string adapterKeyName)
		{
			bool returnValue = false;
			mProfilerForm.Invoke(new Action(() =>
			{
				// The adapter key is passed unchanged; what an unknown or null key returns is
				// decided by the form.
				returnValue = mProfilerForm.GetAdapterHidden(adapterKeyName);
			}));
			return returnValue;
		}
		
		public bool NonStaticVisible
		{
			get
			{
				bool retVal = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					retVal = mProfilerForm.Visible;
				}));
				return retVal;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.Visible = value;
				}));
			}
		}
		
		public int NonStaticNumberOfOperations
		{
			get
			{
				int returnValue = 0;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.NumberOfOperations;
				}));
				return returnValue;
			}
		}
		
		public int NonStaticNumberOfIncompleteOperations
		{
			get
			{
				int returnValue = 0;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.NumberOfIncompleteOperations;
				}));
				return returnValue;
			}
		}
		
		public void NonStaticBringToFront()
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				// Activate brings the window forward and gives it focus; it does not change
				// Visible, so a hidden window stays hidden.
				mProfilerForm.Activate();
			}));
		}
		
		public bool NonStaticDataCollectionEnabled
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.DataCollectionEnabled;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.DataCollectionEnabled = value;
				}));
			}
		}
		
		public bool NonStaticDiscardHiddenInformation
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.DiscardHiddenInformation;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.DiscardHiddenInformation = value;
				}));
			}
		}
		
		public TimeUnits NonStaticTimeUnits
		{
			get
			{
				TimeUnits returnValue = TimeUnits.Seconds;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.TimeUnits;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.TimeUnits = value;
				}));
			}
		}
		
		public bool NonStaticLimitNumberOfEvents
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.LimitNumberOfEvents;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.LimitNumberOfEvents = value;
				}));
			}
		}
		
		public int NonStaticNumberOfEventsLimit
		{
			get
			{
				int returnValue = 0;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.NumberOfEventsLimit;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.NumberOfEventsLimit = value;
				}));
			}
		}
		
		public bool NonStaticLimitProfilerDuration
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.LimitProfilerDuration;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.LimitProfilerDuration = value;
				}));
			}
		}
		
		public double NonStaticProfilerDurationLimit
		{
			get
			{
				double returnValue = 0;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.ProfilerDurationLimit;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.ProfilerDurationLimit = value;
				}));
			}
		}
		
		public double NonStaticGraphsAndTablesSplitterPercentage
		{
			get
			{
				double returnValue = 0;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.GraphsAndTablesSplitterPercentage;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.GraphsAndTablesSplitterPercentage = value;
				}));
			}
		}
		
		public string NonStaticOperationsLogFile
		{
			get
			{
				// Starts as an empty string, not null, but the form's value replaces it, so a null
				// from the form still reaches the caller.
				string returnValue = string.Empty;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.OperationsLogFile;
				}));
				return returnValue;
			}
			set
			{
				// Callers should go through the static OperationsLogFile setter, which flushes
				// pending events first; setting this directly skips that flush.
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.OperationsLogFile = value;
				}));
			}
		}
		
		public void NonStaticClearOperationsLogFile()
		{
			mProfilerForm.Invoke(new Action(() =>
			{
				// Replaces the current log file with one that is blank apart from what the form
				// writes for an empty log, and keeps the same path.
				mProfilerForm.ClearOperationsLogFile();
			}));
		}

		public TimeOrigin NonStaticTimeOriginInTables
		{
			get
			{
				// Every getter seeds its local with some enum member or zero only so the variable
				// is definitely assigned before the lambda captures it.
				TimeOrigin returnValue = TimeOrigin.FirstEvent;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.TimeOriginInTables;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.TimeOriginInTables = value;
				}));
			}
		}
		
		public bool NonStaticIncludeOperationLevelInLogFile
		{
			get
			{
				bool returnValue = false;
				mProfilerForm.Invoke(new Action(() =>
				{
					returnValue = mProfilerForm.IncludeOperationLevelInLogFile;
				}));
				return returnValue;
			}
			set
			{
				mProfilerForm.Invoke(new Action(() =>
				{
					mProfilerForm.IncludeOperationLevelInLogFile = value;
				}));
			}
		}
	}
}
