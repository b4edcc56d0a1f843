/*
 * Represents one profiled item built from its first ActionRecord, keeping its operations and the
 * threads it ran on, and derives display names and timing statistics from them. The constructor
 * sets a base display name plus up to three qualifiers, which AssignDisplayNames later adds only
 * where names clash or are empty. Timing totals, overlap-free in-use time and operation levels are
 * computed lazily and cached against the item's DataChangeCount, and against the analyzer's
 * TimeAndDataChangeCount while any operation is incomplete.
 */
namespace NationalInstruments.TestStand.Profiler
{
	// Corresponds to a test step, thread, file global, lock, or notification
	internal class ItemRecord
	{
		EventAnalyzer mAnalyzer;
		/// <summary>
		/// Starting at -1, below DataChangeCount's initial 0, so the first read of LevelCalculator
		/// builds it.
		/// </summary>
		private long mLevelCalculatorChangeCount = -1;
		private long mCumulativeTimesChangeCount = -1;
		private OverlapCalculator<OperationRecord> mLevelCalculator;
		/// <summary>
		/// Selects which counter the cumulative-time cache is checked against; it starts at
		/// TimeAndData and switches to Data once every operation is complete.
		/// </summary>
		ChangeCountType mCumulativeTimesChangeCountType = ChangeCountType.TimeAndData;
		private long mInUseTimeWithoutOverlapsChangeCount = -1;
		private ChangeCountType mInUseTimeWithoutOverlapsChangeCountType = ChangeCountType.TimeAndData;

		private string mFileDisplayName = string.Empty;   // Only filled in for global items that update their value (for example ExecutionTypeMask).

		/// <summary>
		/// Cached values compare against this; AddOperation does not raise it, so whoever adds or
		/// changes operations must increment it for the level calculator and completed-operation
		/// statistics to refresh.
		/// </summary>
		public long DataChangeCount = 0;

		public string BaseName;
		public string ItemName;                                  // Typically derived from the action, includes mechanism (i.e stepgroup and breakpoint can both have "MainSequence" name, so need mechanism to differentiate).
		public string DisplayName;
		private string BaseDisplayName;
		/// <summary>
		/// Qualifiers that AssignDisplayNames appends in parentheses, in growing combinations, only
		/// when BaseDisplayName alone clashes; any of them may be null.
		/// </summary>
		private string DisplayNameUniquification1;
		private string DisplayNameUniquification2;
		private string DisplayNameUniquification3;
		public ActionRecord InitialAction;
		public System.Collections.Generic.List<ThreadRecord> Threads = new System.Collections.Generic.List<ThreadRecord>( );   // ThreadRecord objects that this occurs on
		public System.Collections.Generic.Dictionary<string, int> ThreadIndicesById = new System.Collections.Generic.Dictionary<string, int>( );   // key: unique thread ID, value: index in Threads
		public System.Collections.Generic.List<OperationRecord> Operations = new System.Collections.Generic.List<OperationRecord>( ); // OperationRecord objects for the item (i.e. test step)

		public int AnalyzerCollectionIndex = -1;

		public void AddOperation( OperationRecord operation )
		{
			Operations.Add( operation );
		}

		public bool HasIncompleteOperations
		{
			get
			{
				foreach ( OperationRecord record in Operations )
				{
					if ( !record.Complete )
						return true;
				}
				return false;
			}
		}

		public string StepName
		{
			get { return InitialAction.StepName; }
		}

		public MechanismFlags MechanismFlag
		{
			get { return InitialAction.Mechanism; }
		}

		public string MechanismDisplayName
		{
			get { return InitialAction.MechanismDisplayName; }
		}

		// The most recent ActionRecord object name corresponding to the first action for this item, usually the only action (except
		// for timed loop iteration names).
		public static string GetItemName( ActionRecord actionRecord )
		{
			string itemName = "(" + actionRecord.MechanismDisplayName + ") (" + actionRecord.ItemName + ")";
			if ( actionRecord.NameUniquification.Length != 0 )
				itemName = itemName + @" " + actionRecord.NameUniquification;
			return itemName;
		}

		public ItemRecord( EventAnalyzer analyzer, ActionRecord actionRecord )
		{
			this.mAnalyzer = analyzer;
			this.InitialAction = actionRecord;
			this.BaseName = actionRecord.ItemName;
			// A leading \\\UnnamedSyncObject marker is replaced by the localized
			// UNNAMED_SYNC_OBJECT resource string; Replace also swaps any later occurrences.
			if ( this.BaseName.StartsWith( @"\\\UnnamedSyncObject" ) )
				this.BaseName = this.BaseName.Replace( @"\\\UnnamedSyncObject", EngineSingleton.GetResourceString( "UNNAMED_SYNC_OBJECT" ) );
			string unnamedActionItemName = null;
			// The parts around the first '|' are swapped, so A|ID#5 becomes ID#5|A; a '|' at
			// position 0 leaves unnamedActionItemName null.
			if ( this.BaseName.Contains( @"|ID#" ) )
			{
				int index = this.BaseName.IndexOf( '|' );
				if ( index > 0 )
				{
					string base1 = this.BaseName.Substring( 0, index );
					string base2 = this.BaseName.Substring( index + 1 );
					unnamedActionItemName = base2 + "|" + base1;
				}
			}
			this.BaseDisplayName = this.BaseName;
			this.DisplayNameUniquification1 = this.MechanismDisplayName;
			// The swapped name is used only when the action has a step name, which then becomes
			// the base, with the swapped name as the first qualifier.
			if ( unnamedActionItemName != null )
			{
				if ( actionRecord.StepName != string.Empty )
				{
					this.BaseDisplayName = actionRecord.StepName;
					this.DisplayNameUniquification1 = unnamedActionItemName;
				}
			}
			// AutoSchedule and Wait items always take the step name as base, overriding the choice
			// above, and move the swapped name to the second qualifier.
			if ( actionRecord.Mechanism == MechanismFlags.AutoSchedule )
			{
				this.BaseDisplayName = actionRecord.StepName;
				this.DisplayNameUniquification1 = actionRecord.UseResourceStepDescription;
				this.DisplayNameUniquification2 = unnamedActionItemName;
			}
			else if ( actionRecord.Mechanism == MechanismFlags.Wait )
			{
				this.BaseDisplayName = actionRecord.StepName;
				this.DisplayNameUniquification1 = this.MechanismDisplayName;
				this.DisplayNameUniquification2 = unnamedActionItemName;
			}
			if ( actionRecord.NameUniquification.Length != 0 )
			{
				this.DisplayNameUniquification3 = actionRecord.NameUniquification;
			}

			this.DisplayName = this.BaseDisplayName;
			this.ItemName = GetItemName( actionRecord );
		}

		private delegate void Renamer( ItemRecord itemRecord );

		/// <summary>
		/// Sorts a copy by display name and returns every item whose name is empty or equal to a
		/// neighbour's. Trace: sorted names "", a, a, b give the empty item and both a items,
		/// because b ends the a run and has no equal successor.
		/// </summary>
		private static System.Collections.Generic.List<ItemRecord> ItemsWithDuplicateOrEmptyDisplayNames( System.Collections.Generic.IEnumerable<ItemRecord> itemsToUniquify )
		{
			System.Collections.Generic.List<ItemRecord> sortedList = new System.Collections.Generic.List<ItemRecord>( );
			sortedList.AddRange( itemsToUniquify );
			sortedList.Sort( CompareDisplayNames );
			System.Collections.Generic.List<ItemRecord> nonUniquelyNamedItems = new System.Collections.Generic.List<ItemRecord>( );
			int duplicateStartingIndex = -1;
			for ( int i = 0; i < sortedList.Count; i++ )
			{
				if ( sortedList[i].DisplayName.Length == 0 )
					nonUniquelyNamedItems.Add( sortedList[i] );
				else
				{
					// duplicateStartingIndex marks the first item of the current run of equal
					// names and is cleared once a name differs from it.
					if ( duplicateStartingIndex >= 0 && CompareDisplayNames( sortedList[i], sortedList[duplicateStartingIndex] ) != 0 )
						duplicateStartingIndex = -1;
					// A run starts only if the next item has the same name, so a name that appears
					// once is never collected.
					if ( duplicateStartingIndex < 0 && i < sortedList.Count - 1 && CompareDisplayNames( sortedList[i], sortedList[i + 1] ) == 0 )
						duplicateStartingIndex = i;
					if ( duplicateStartingIndex >= 0 )
						nonUniquelyNamedItems.Add( sortedList[i] );
				}
			}

			return nonUniquelyNamedItems;
		}

		/// <summary>
		/// Skips null or empty parts and wraps every part after the first in parentheses: Step,
		/// null, Wait, 2 gives Step (Wait) (2).
		/// </summary>
		private static string CombineDisplayNames( params string[] list )
		{
			string result = string.Empty;
			foreach ( string str in list )
			{
				if ( !string.IsNullOrEmpty( str ) )
				{
					if ( result.Length == 0 )
					{
						result += str;
					}
					else
					{
						result += " (" + str + ")";
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Renames each given item in place, then returns those of them still clashing or empty,
		/// which feeds the next pass.
		/// </summary>
		private static System.Collections.Generic.List<ItemRecord> RenameDisplayNames( System.Collections.Generic.List<ItemRecord> nonUniquelyNamedItems, Renamer renamer )
		{
			foreach ( ItemRecord itemRecord in nonUniquelyNamedItems )
				renamer( itemRecord );
			return ItemsWithDuplicateOrEmptyDisplayNames( nonUniquelyNamedItems );
		}

		/// <summary>
		/// Resets every name to its base, then runs up to four passes, each over only the items the
		/// previous pass left clashing: base with qualifier 1, with qualifier 2, with both, then
		/// with all three. Only DisplayName fields change; the caller's list is not reordered.
		/// </summary>
		public static void AssignDisplayNames( System.Collections.Generic.List<ItemRecord> itemRecords )
		{
			foreach ( ItemRecord itemRecord in itemRecords )
				itemRecord.DisplayName = itemRecord.BaseDisplayName;
			itemRecords = ItemsWithDuplicateOrEmptyDisplayNames( itemRecords );

			itemRecords = RenameDisplayNames( itemRecords, ( itemRecord ) => itemRecord.DisplayName = CombineDisplayNames( itemRecord.BaseDisplayName, itemRecord.DisplayNameUniquification1 ) );
			// Later passes are skipped once nothing clashes; the first pass needs no check because
			// an empty list makes it do nothing.
			if ( itemRecords.Count > 0 )
				itemRecords = RenameDisplayNames( itemRecords, ( itemRecord ) => itemRecord.DisplayName = CombineDisplayNames( itemRecord.BaseDisplayName, itemRecord.DisplayNameUniquification2 ) );
			if ( itemRecords.Count > 0 )
				itemRecords = RenameDisplayNames( itemRecords, ( itemRecord ) => itemRecord.DisplayName = CombineDisplayNames( itemRecord.BaseDisplayName, itemRecord.DisplayNameUniquification1, itemRecord.DisplayNameUniquification2 ) );
			if ( itemRecords.Count > 0 )
				itemRecords = RenameDisplayNames( itemRecords, ( itemRecord ) => itemRecord.DisplayName = CombineDisplayNames( itemRecord.BaseDisplayName, itemRecord.DisplayNameUniquification1, itemRecord.DisplayNameUniquification2, itemRecord.DisplayNameUniquification3 ) );
		}

		public string FileDisplayName
		{
			get { return mFileDisplayName; }
			set { OperationRecord.SetNameProperty( value, ref mFileDisplayName ); }
		}

		// Calculate maximum OperationLevel on the thread
		public int NumberOfOperationLevels
		{
			// Reads through LevelCalculator, so the count reflects operations as of the last
			// DataChangeCount increase.
			get { return LevelCalculator.NumberOfLevels; }
		}

		public bool SameItemName(ItemRecord itemRecord)
		{
			return ItemName == itemRecord.ItemName;
		}

		double mCumulativeCpuBlockedTime;
		double mCumulativeCpuInUseTime;
		double mAverageCpuTime;
		double mMaxCpuTime;
		double mMinCpuTime;

		void UpdateCumulativeTimes()
		{
			// Determine if we have to recalculate for all data change, or just data change if all the operations are complete.
			bool doCompareTimeAndDataCount;
			// If operations were incomplete at the last computation, any analyzer-wide change
			// forces a recompute; once all were complete, only this item's DataChangeCount does.
			if ( mCumulativeTimesChangeCountType == ChangeCountType.TimeAndData )
				doCompareTimeAndDataCount = mCumulativeTimesChangeCount < mAnalyzer.TimeAndDataChangeCount;
			else
				doCompareTimeAndDataCount = mCumulativeTimesChangeCount < DataChangeCount;
			if ( doCompareTimeAndDataCount )
			{
				mCumulativeCpuBlockedTime = 0;
				mCumulativeCpuInUseTime = 0;
				mAverageCpuTime = 0;
				mMaxCpuTime = 0;
				// -1 marks that no duration has been seen, so the first operation's Duration
				// becomes the minimum.
				mMinCpuTime = -1;

				foreach ( OperationRecord record in Operations )
				{
					mCumulativeCpuBlockedTime += record.TimeBlocked;
					mCumulativeCpuInUseTime += record.TimeInUse;
					mMaxCpuTime = System.Math.Max( mMaxCpuTime, record.Duration );
					if ( mMinCpuTime < 0 )
						mMinCpuTime = record.Duration;
					else
						mMinCpuTime = System.Math.Min( mMinCpuTime, record.Duration );
				}

				// Average is blocked plus in-use time per operation, while max and min use
				// Duration: blocked 1 and 0 with in-use 2 and 3 give (1 + 5) / 2 = 3. With no
				// operations the minimum goes from -1 to 0.
				if ( Operations.Count > 0 )
					mAverageCpuTime = ( mCumulativeCpuBlockedTime + mCumulativeCpuInUseTime ) / Operations.Count;
				else
					mMinCpuTime = 0;

				// Records the counter this result is valid against, checked on the next read.
				if ( HasIncompleteOperations )
				{
					mCumulativeTimesChangeCountType = ChangeCountType.TimeAndData;
					mCumulativeTimesChangeCount = mAnalyzer.TimeAndDataChangeCount;
				}
				else
				{
					mCumulativeTimesChangeCountType = ChangeCountType.Data;
					mCumulativeTimesChangeCount = DataChangeCount;
				}
			}
		}

		public double CumulativeCpuBlockedTime
		{
			get
			{
				UpdateCumulativeTimes();
				return mCumulativeCpuBlockedTime;
			}
		}

		public double CumulativeCpuInUseTime
		{
			get
			{
				UpdateCumulativeTimes();
				return mCumulativeCpuInUseTime;
			}
		}

		public double CumulativeCpuTime
		{
			get
			{
				UpdateCumulativeTimes();
				return mCumulativeCpuInUseTime + mCumulativeCpuBlockedTime;
			}
		}

		public double AverageCpuTime
		{
			get
			{
				UpdateCumulativeTimes();
				return mAverageCpuTime;
			}
		}

		public double MaxCpuTime
		{
			get
			{
				UpdateCumulativeTimes();
				return mMaxCpuTime;
			}
		}

		public double MinCpuTime
		{
			get
			{
				UpdateCumulativeTimes();
				return mMinCpuTime;
			}
		}

		double mInUseTimeWithoutOverlaps;

		public double InUseTimeWithoutOverlaps
		{
			get
			{
				// Determine if we have to recalculate for all data change, or just data change if all the operations are complete.
				bool doCompareTimeAndDataCount;
				// Same staleness rule as UpdateCumulativeTimes, with its own counter and type so
				// the two caches refresh independently.
				if ( mInUseTimeWithoutOverlapsChangeCountType == ChangeCountType.TimeAndData )
					doCompareTimeAndDataCount = mInUseTimeWithoutOverlapsChangeCount < mAnalyzer.TimeAndDataChangeCount;
				else
					doCompareTimeAndDataCount = mInUseTimeWithoutOverlapsChangeCount < DataChangeCount;
				if ( doCompareTimeAndDataCount )
				{
					mInUseTimeWithoutOverlaps = OperationRecord.GetInUseTimeWithoutOverlaps( Operations, false );

					if ( HasIncompleteOperations )
					{
						mInUseTimeWithoutOverlapsChangeCountType = ChangeCountType.TimeAndData;
						mInUseTimeWithoutOverlapsChangeCount = mAnalyzer.TimeAndDataChangeCount;
					}
					else
					{
						mInUseTimeWithoutOverlapsChangeCountType = ChangeCountType.Data;
						mInUseTimeWithoutOverlapsChangeCount = DataChangeCount;
					}
				}
				return mInUseTimeWithoutOverlaps;
			}
		}

		// Calculates maximum OperationLevel for the item
		private OverlapCalculator<OperationRecord> LevelCalculator
		{
			get
			{
				// Rebuilt only when DataChangeCount rises; time-only changes reuse the existing
				// calculator, even while operations are incomplete.
				if ( mLevelCalculatorChangeCount < DataChangeCount )
				{
					mLevelCalculator = OperationRecord.GetOperationTimeCalculator( Operations );
					mLevelCalculatorChangeCount = DataChangeCount;
				}
				return mLevelCalculator;
			}
		}

		public int GetOperationLevel( OperationRecord operationRecord )
		{
			return LevelCalculator.GetLevel( operationRecord );
		}

		/// <summary>
		/// Invariant-culture comparison fixes both the sort order and which names count as equal
		/// when duplicates are detected.
		/// </summary>
		private static int CompareDisplayNames( ItemRecord a, ItemRecord b )
		{
			return string.Compare( a.DisplayName, b.DisplayName, System.StringComparison.InvariantCulture );
		}
	}
}
