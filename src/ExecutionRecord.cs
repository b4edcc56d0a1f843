/*
 * Holds one execution's Id, name, threads, items and top-level operations, with string-keyed maps
 * giving each thread's or item's position in its list.
 */
namespace NationalInstruments.TestStand.Profiler
{
	// Corresponds to an execution
	internal class ExecutionRecord
	{
		public int Id;
		public string Name = "";
		public System.Collections.Generic.List<ThreadRecord> Threads = new System.Collections.Generic.List<ThreadRecord>( );
		/// <summary>
		/// Values are positions in Threads, so entries must be added alongside the list and stay
		/// valid only while the list is not reordered.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, int> ThreadIndicesById = new System.Collections.Generic.Dictionary<string, int>( );
		public int AnalyzerCollectionIndex = -1;
		public System.Collections.Generic.List<ItemRecord> Items = new System.Collections.Generic.List<ItemRecord>( );
		public System.Collections.Generic.Dictionary<string, int> ItemIndicesByName = new System.Collections.Generic.Dictionary<string, int>( );

		public System.Collections.Generic.List<OperationRecord> Operations = new System.Collections.Generic.List<OperationRecord>( ); // Operations just include the essential (i.e. outermost level) operations, i.e. no YieldTime or wait operations

		public ExecutionRecord( int id )
		{
			this.Id = id;
		}

		/// <summary>
		/// Only Id is compared; names and contents are ignored.
		/// </summary>
		public bool SameId( ExecutionRecord executionRecord )
		{
			return this.Id == executionRecord.Id;
		}
	}
}
