/*
 * Lays out an operation timeline graph with one row group per scheduler thread from the event
 * analyzer. Within each group there is one sub-row per operation nesting level, so overlapping
 * operations on a thread get separate rows. The base graph asks this class for row-group counts
 * and labels, for each operation's group and sub-row offset, and for mappings between thread data
 * indices and display positions. Those mappings are a permutation of thread indices sorted by
 * execution id, socket index and thread id value. It is rebuilt on every nonzero profiler update,
 * and on demand whenever the thread count no longer matches the cached arrays.
 */
using System;
using System.ComponentModel;

namespace NationalInstruments.TestStand.Profiler
{
	/// <summary>
	/// This control is used to show the operation usage per scheduler thread.
	/// </summary>
	[DesignTimeVisible(true)]
	internal class ItemUsagePerThreadControl : OperationGraphControl
	{
		/// <summary>
		/// Maps a thread's index in EventAnalyzer.Threads to its sorted display position, and is
		/// the inverse of the array below.
		/// </summary>
		int[] mDisplayIndicesByDataPosition;
		/// <summary>
		/// Maps a display position to the thread's data index; if threads 0, 1, 2 sort as 2, 0, 1,
		/// this holds [2,0,1] and the array above holds [1,2,0].
		/// </summary>
		int[] mDataIndicesByDisplayPosition;
		System.ComponentModel.IContainer components;

		public ItemUsagePerThreadControl()
		{
			InitializeComponent();
		}

		#region Graph Property Implementation

		protected override ListSelection RowGroupSelection
		{
			get
			{
				return this.ProfilerComponent.ThreadSelection;
			}
		}

		public override ListSelection TimelineItemSelection
		{
			get
			{
				return this.ProfilerComponent.OperationSelection;
			}
		}

		protected override int NumberOfRows
		{
			get
			{
				// The total comes from the analyzer's count of rows needed when every thread has
				// enough sub-rows that its operations never overlap.
				return this.EventAnalyzer.NumRowsToDisplayThreadsWithoutOverlappingOperations;
			}
		}

		protected override int NumberOfRowGroups
		{
			get
			{
				return this.EventAnalyzer.Threads.Count;
			}
		}

		protected override string GetRowGroupText(int rowGroupIndex)
		{
			return this.EventAnalyzer.Threads[rowGroupIndex].DisplayNamePlusSocket;
		}

		protected override int GetNumberOfSubRows(int rowGroupIndex)
		{
			// A thread contributes one sub-row per operation level, so nested operations stack
			// inside that thread's group.
			return this.EventAnalyzer.Threads[rowGroupIndex].NumberOfOperationLevels;
		}

		protected override int GetTimelineItemSubRowOffset(int timelineItemIndex)
		{
			OperationRecord operation = this.EventAnalyzer.Operations[timelineItemIndex];
			// The operation's level within its owning thread picks its sub-row inside that
			// thread's group.
			return operation.ThreadRecord.GetOperationLevel(operation);
		}

		protected override int[] GetTimelineItemRowGroups()
		{
			// Indexed by each operation's AnalyzerCollectionIndex; an entry stays 0 if no thread's
			// Operations list contains that operation.
			var rowGroups = new int[this.NumberOfTimelineItems];
			foreach (ThreadRecord thread in this.EventAnalyzer.Threads)
			{
				foreach (OperationRecord operation in thread.Operations)
				{
					// Stores the thread's data index, not its sorted display position.
					rowGroups[operation.AnalyzerCollectionIndex] = thread.AnalyzerCollectionIndex;
				}
			}
			return rowGroups;
		}

		#endregion

		#region Thread Sorting

		/// <summary>
		/// Orders by execution id, then socket index, then IdValue, and compares Id instead when
		/// either IdValue is -1; for example, two threads of execution 3 on socket 0 with IdValues
		/// 5 and 2 sort 2 before 5.
		/// </summary>
		private int CompareThreads(ThreadRecord a, ThreadRecord b)
		{
			if (a.ExecutionRecord.Id > b.ExecutionRecord.Id)
			{
				return 1;
			}
			else if (a.ExecutionRecord.Id < b.ExecutionRecord.Id)
			{
				return -1;
			}
			else if (a.SocketIndex > b.SocketIndex)
			{
				return 1;
			}
			else if (a.SocketIndex < b.SocketIndex)
			{
				return -1;
			}
			// at this point we know the executions are the same
			else if (a.IdValue == -1 || b.IdValue == -1)
			{
				// use ids for a parent/child order
				return a.Id.CompareTo(b.Id);
			}
			else if (a.IdValue > b.IdValue)
			{
				return 1;
			}
			else if (a.IdValue < b.IdValue)
			{
				return -1;
			}
			return 0;
		}

		private int CompareThreadDataIndices(int aIndex, int bIndex)
		{
			return this.CompareThreads(this.EventAnalyzer.Threads[aIndex], this.EventAnalyzer.Threads[bIndex]);
		}

		/// <summary>
		/// Determines if the threads need to be sorted and sorts if so.
		/// </summary>
		private void UpdateThreadSortingIfNeeded()
		{
			// Only the length is checked, so a change that keeps the thread count the same leaves
			// the old order in place until ProfilerUpdate resorts.
			if (this.EventAnalyzer.Threads.Count != mDisplayIndicesByDataPosition.Length)
			{
				UpdateThreadSorting();
			}
		}

		private void UpdateThreadSorting()
		{
			int numThreads = this.EventAnalyzer.Threads.Count;
			mDisplayIndicesByDataPosition = new int[numThreads];
			mDataIndicesByDisplayPosition = new int[numThreads];
			for (int i = 0; i < numThreads; i++)
			{
				mDataIndicesByDisplayPosition[i] = i;
			}
			// Sorting the identity permutation yields data indices in display order, and the loop
			// below inverts that permutation.
			Array.Sort(mDataIndicesByDisplayPosition, this.CompareThreadDataIndices);
			for (int i = 0; i < numThreads; i++)
			{
				mDisplayIndicesByDataPosition[mDataIndicesByDisplayPosition[i]] = i;
			}
		}

		/// <summary>
		/// Sorts the threads and then calls the base method.
		/// </summary>
		/// <param name="updateFlags"></param>
		protected override void ProfilerUpdate(UpdateFlags updateFlags)
		{
			// When DoNotUpdateInvisibleGraphs is set, a hidden graph skips both the resort and the
			// base update; the count check in the mapping methods can still resort later.
			if (this.Visible || !this.DoNotUpdateInvisibleGraphs)
			{
				if (updateFlags != 0)
				{
					// Any nonzero flag rebuilds the order before the base update reads the
					// mappings.
					UpdateThreadSorting();
				}
				base.ProfilerUpdate(updateFlags);
			}
		}

		#endregion

		#region Mapping Implementation

		protected override int GetRowGroupDataIndex(int rowGroupDisplayIndex)
		{
			UpdateThreadSortingIfNeeded();
			return mDataIndicesByDisplayPosition[rowGroupDisplayIndex];
		}

		protected override int GetRowGroupDisplayIndex(int rowGroupIndex)
		{
			UpdateThreadSortingIfNeeded();
			return mDisplayIndicesByDataPosition[rowGroupIndex];
		}

		#endregion

		public override int HelpTopicId
		{
			get
			{
				return NationalInstruments.TestStand.Profiler.HelpTopicIds.ItemUsagePerThreadGraph;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ItemUsagePerThreadControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Size = new System.Drawing.Size(426, 244);
			this.Name = "ItemUsagePerThreadControl";
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
