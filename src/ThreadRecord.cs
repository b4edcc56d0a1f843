namespace NationalInstruments.TestStand.Profiler
{
	// Corresponds to a thread in the execution
	internal class ThreadRecord
	{
		EventAnalyzer mAnalyzer;

		public string UniqueThreadId;             // Unique per <exection ID-host-threadID>
		/// <summary>
		/// Starts at -1 so the first read of LevelCalculator always builds the calculator, since
		/// DataChangeCount starts at 0.
		/// </summary>
		private long mLevelCalculatorChangeCount = -1;
		private OverlapCalculator<OperationRecord> mLevelCalculator;

		public long DataChangeCount = 0;

		public string Id;
		public string DisplayName = string.Empty;
		/// <summary>
		/// Stays -1 when Id does not parse as an int; IdHexValue then falls back to the raw Id
		/// text.
		/// </summary>
		public int IdValue = -1;    // Calculated in constructor as a convenience for getting the value in hex or calculating a command line.
		public System.Collections.Generic.List<ItemRecord> Items = new System.Collections.Generic.List<ItemRecord>( ); // ItemRecord objects that occur on this thread
		public System.Collections.Generic.Dictionary<string, int> ItemIndicesByName = new System.Collections.Generic.Dictionary<string, int>( );   // key: ItemName, value: index in Items
		public ExecutionRecord ExecutionRecord;  // ExecutionRecord object that contains this thread
		public System.Collections.Generic.List<ActionRecord> Actions = new System.Collections.Generic.List<ActionRecord>( ); // Actions are initial operations on a thead
		public System.Collections.Generic.List<OperationRecord> Operations = new System.Collections.Generic.List<OperationRecord>( ); // Operations just include the essential (i.e. outermost level) operations, i.e. no YieldTime or wait operations

		// Sockets (if any)
		private string mSocketName = string.Empty;
		public int SocketIndex = -1;
		public int NumberOfSockets = -1;

		private double mBlockedTimeWithoutOverlaps;
		private double mInUseTimeWithoutOverlaps;

		// Dirty bit optimization variables
		private long mBlockedTimeWithoutOverlapsChangeCount = -1;
		private ChangeCountType mBlockedTimeWithoutOverlapsChangeCountType = ChangeCountType.TimeAndData;
		private long mInUseTimeWithoutOverlapsChangeCount = -1;
		private ChangeCountType mInUseTimeWithoutOverlapsChangeCountType = ChangeCountType.TimeAndData;

		public int AnalyzerCollectionIndex = -1;

		private static string sSocketSuffix;
		/// <summary>
		/// Loaded from resources on first use and kept for all threads; "%1" in it is replaced by
		/// the socket index.
		/// </summary>
		public static string SocketSuffix
		{
			get
			{
				if ( sSocketSuffix == null )
				{
					sSocketSuffix = EngineSingleton.GetResourceString( "SOCKET_SUFFIX" );
				}
				return sSocketSuffix;
			}
		}

		public ThreadRecord( EventAnalyzer analyzer, ExecutionRecord executionRecord, string id, string uniqueThreadId )
		{
			mAnalyzer = analyzer;
			this.Id = id;
			this.UniqueThreadId = uniqueThreadId;
			// TryParse sets IdValue to 0 on failure, so -1 is put back to mark "not numeric".
			if ( !int.TryParse( id, out this.IdValue ) )
				this.IdValue = -1;
			this.ExecutionRecord = executionRecord;
		}

		/// <summary>
		/// Rebuilt only when DataChangeCount has moved past the count it was built at; elapsed time
		/// alone never changes operation levels.
		/// </summary>
		private OverlapCalculator<OperationRecord> LevelCalculator
		{
			get
			{
				if ( mLevelCalculatorChangeCount < DataChangeCount )
				{
					mLevelCalculator = OperationRecord.GetOperationTimeCalculator( Operations );
					mLevelCalculatorChangeCount = DataChangeCount;
				}
				return mLevelCalculator;
			}
		}

		public int NumberOfOperationLevels
		{
			get { return LevelCalculator.NumberOfLevels; }
		}


		public int GetOperationLevel( OperationRecord operation )
		{
			return LevelCalculator.GetLevel( operation );
		}

		/// <summary>
		/// Only the first action that carries a socket count is used; later actions never overwrite
		/// the socket fields.
		/// </summary>
		public void UpdateTestSocketInformation( ActionRecord actionRecord )
		{
			if ( NumberOfSockets < 0 && actionRecord.HasSocketCount )
			{
				// First socket info we got for this thread
				NumberOfSockets = actionRecord.SocketCount;
				SocketIndex = actionRecord.SocketIndex;
				// A single-socket run or a negative index leaves the socket name empty, so names
				// carry no socket suffix.
				if ( NumberOfSockets > 1 && SocketIndex >= 0 )
				{
					mSocketName = SocketIndex.ToString( );
				}
				else
				{
					mSocketName = string.Empty;
				}
			}
		}
		public string SocketName
		{
			get { return mSocketName; }
		}

		public string DisplayNamePlusSocket
		{
			get
			{
				string result = this.DisplayName;
				if ( NumberOfSockets > 1 && SocketIndex >= 0 )
					result = result + @" " + SocketSuffix.Replace( @"%1", SocketIndex.ToString( ) );
				return result;
			}
		}

		public string IdPlusSocket
		{
			get
			{
				// For example, IdValue 4660 with 3 sockets at index 1 gives "0x1234" followed by
				// the socket suffix with "%1" replaced by "1".
				string result = this.IdHexValue;
				if ( NumberOfSockets > 1 && SocketIndex >= 0 )
					result = result + @" " + SocketSuffix.Replace( @"%1", SocketIndex.ToString( ) );
				return result;
			}
		}

		public string IdHexValue
		{
			get
			{
				if ( IdValue != -1 )
					return @"0x" + IdValue.ToString( "X" );
				return this.Id;
			}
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

		/// <summary>
		/// While any operation is incomplete, its blocked time grows with elapsed time, so the
		/// cache is checked against the analyzer's time-and-data count. Once all operations are
		/// complete, only this thread's data count can invalidate it.
		/// </summary>
		public double BlockedTimeWithoutOverlaps
		{
			get
			{
				// Determine if we have to recalculate for all data change, or just data change if all the operations are complete.
				bool doCompareTimeAndDataCount;
				if ( mBlockedTimeWithoutOverlapsChangeCountType == ChangeCountType.TimeAndData )
					doCompareTimeAndDataCount = mBlockedTimeWithoutOverlapsChangeCount < mAnalyzer.TimeAndDataChangeCount;
				else
					doCompareTimeAndDataCount = mBlockedTimeWithoutOverlapsChangeCount < DataChangeCount;
				if ( doCompareTimeAndDataCount )
				{
					mBlockedTimeWithoutOverlaps = OperationRecord.GetBlockedTimeWithoutOverlaps( Operations );

					// The check runs after the recalculation, so the cache mode always matches the
					// operations that were just measured.
					if ( HasIncompleteOperations )
					{
						mBlockedTimeWithoutOverlapsChangeCountType = ChangeCountType.TimeAndData;
						mBlockedTimeWithoutOverlapsChangeCount = mAnalyzer.TimeAndDataChangeCount;
					}
					else
					{
						mBlockedTimeWithoutOverlapsChangeCountType = ChangeCountType.Data;
						mBlockedTimeWithoutOverlapsChangeCount = DataChangeCount;
					}
				}
				return mBlockedTimeWithoutOverlaps;
			}
		}

		public double InUseTimeWithoutOverlaps
		{
			get
			{
				// Determine if we have to recalculate for all data change, or just data change if all the operations are complete.
				bool doCompareTimeAndDataCount;
				if ( mInUseTimeWithoutOverlapsChangeCountType == ChangeCountType.TimeAndData )
					doCompareTimeAndDataCount = mInUseTimeWithoutOverlapsChangeCount < mAnalyzer.TimeAndDataChangeCount;
				else
					doCompareTimeAndDataCount = mInUseTimeWithoutOverlapsChangeCount < DataChangeCount;
				if ( doCompareTimeAndDataCount )
				{
					// Unlike the item-level version, this passes true to
					// GetInUseTimeWithoutOverlaps.
					mInUseTimeWithoutOverlaps = OperationRecord.GetInUseTimeWithoutOverlaps( Operations, true );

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
	}
}
