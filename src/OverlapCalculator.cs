/*
 * Collects items as intervals and, on demand, assigns each one a row so that overlapping items sit
 * on different rows. It also counts the rows needed and measures how long at least one item is
 * active. Add stores each interval as a start edge and an end edge and marks the cached results
 * stale; Sort and Compute run lazily when a result is read. A static method merges two
 * calculators' sorted edges to measure the time covered by the first but not by the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.TestStand.Profiler
{
    struct OverlapEdge<T> where T : class
    {
        public OverlapEdge(T item, double value, bool isStart) : this()
        {
            Item = item;
            Value = value;
            IsStart = isStart;
        }

        public T Item { get; private set; }
        public double Value { get; private set; }
        public bool IsStart { get; private set; }

        public static int Compare(OverlapEdge<T> a, OverlapEdge<T> b)
        {
            // Edges order by time. At equal times, one item's end sorts before another item's
            // start, so intervals that only touch, like [0,1] and [1,2], never share a moment. An
            // item's own start still precedes its own end, which keeps zero-length intervals
            // valid.
            if (a.Value > b.Value)
                return 1;
            if (a.Value < b.Value)
                return -1;
            if (a.Item == b.Item)
            {
                if (!a.IsStart && b.IsStart)
                    return 1;
                if (a.IsStart && !b.IsStart)
                    return -1;
                return 0; // this should never happen
            }   
            if (a.IsStart && !b.IsStart)
                return 1;
            if (!a.IsStart && b.IsStart)
                return -1;
            return 0; // import to ensure that the comparison function is symmetric with regard ot Item:  a != b <=> cmp(a, b) == -cmp(b, a)
        }
    }

    class OverlapCalculator<T> where T : class
    {
        List<OverlapEdge<T>> mEdges = new List<OverlapEdge<T>>();
        Dictionary<T, int> mItemOverlaps = new Dictionary<T, int>();
        int mNumberOfLevels;
        double mTotalTimeWithoutOverlaps;
        /// <summary>
        /// Only the constructor sets this, to AddOnlyBeyondLastRow.
        /// </summary>
        PackingPolicy PackingPolicy { get; set; }

        enum WhichEdge { aEdge, bEdge }

        public OverlapCalculator()
        {
            this.PackingPolicy = PackingPolicy.AddOnlyBeyondLastRow;
        }

        public int NumberOfLevels
        {
            get 
            {
                Compute();
                return mNumberOfLevels;
            }
        }

        public void Add(T item, double start, double end)
        {
            // A reversed or empty interval is clamped to zero length but still gets a row. Each
            // item may be added only once, because Compute maps items to rows with Dictionary.Add,
            // which throws on a duplicate key.
            if (end <= start)
                end = start;
            mEdges.Add(new OverlapEdge<T>(item, start, true));
            mEdges.Add(new OverlapEdge<T>(item, end, false));
            Invalidate();
        }

        /// <summary>
        /// Counts the intervals still open before start, then looks at the first edge at or after
        /// start. For example, edges "0 start" and "2 end" with query [1, 1.5] give one open
        /// interval and a next edge past 1.5, so the result is true.
        /// </summary>
        public bool Overlaps(double start, double end)
        {
            Sort();
            if (end <= start)
                end = start;
            int overlaps = 0;
            foreach (OverlapEdge<T> thisEdge in mEdges)
            {
                if (thisEdge.Value >= start)
                {
                    if (thisEdge.Value <= end)
                        return true;
                    if (overlaps > 0)
                        return true;
                    return false;
                }
                else if (thisEdge.IsStart)
                    ++overlaps;
                else
                    --overlaps;
            }
            return false;
        }

        /// <summary>
        /// Under UseAnyEmptyRow, reuses the lowest free row if there is one; otherwise adds a new
        /// row after the last row in use.
        /// </summary>
        int AddRow(List<T> rowUsageList, T item)
        {
            // Under AddOnlyBeyondLastRow, a row is reused only after RemoveRow has trimmed it off
            // the end. For example, A takes row 0 and B row 1; when A ends, row 0 stays empty
            // while B runs, so a new C goes to row 2, whereas UseAnyEmptyRow would give C row 0.
            int count = rowUsageList.Count;
            if (PackingPolicy == PackingPolicy.UseAnyEmptyRow)
            {
                for (int i = 0; i < count; ++i)
                {
                    if (rowUsageList[i] == null)
                    {
                        rowUsageList[i] = item;
                        return i;
                    }
                }
            }

            rowUsageList.Add(item);
            return rowUsageList.Count - 1;
        }

        void RemoveRow(List<T> rowUsageList, T item)
        {
            // Frees the item's slot, then trims empty slots from the end, so the list length is
            // one past the highest row still in use.
            int count = rowUsageList.Count;
            for (int i = 0; i < count; ++i)
            {
                if (rowUsageList[i] == item)
                    rowUsageList[i] = null;
            }
            for (int i = count - 1; i >= 0; --i)
            {
                if (rowUsageList[i] != null)
                    break;
                rowUsageList.RemoveAt(i);
            }
        }

        public double TotalTimeWithoutOverlaps
        {
            get
            {
                Compute();
                return mTotalTimeWithoutOverlaps;
            }
        }

        private void Sort()
        {
            if (NeedsToSort)
            {
                mEdges.Sort(OverlapEdge<T>.Compare);
                NeedsToSort = false;
            }
        }

        private bool NeedsToCompute
        {
            get
            {
                // A pending sort means the results are stale even if nothing else has changed.
                return mNeedToCompute || NeedsToSort;
            }
        }

        private void Invalidate()
        {
            mNeedToCompute = true;
            NeedsToSort = true;
        }

        /// <summary>
        /// Sweeps the sorted edges, giving each start a row and freeing it at the matching end. The
        /// open-interval count turns the union into time: going from 0 to 1 starts a covered
        /// stretch, and returning to 0 adds its length. For example, [0,2] and [1,3] give 2 levels
        /// and a total of 3.
        /// </summary>
        private void Compute()
        {
            if (NeedsToCompute)
            {
                Sort();
                List<T> rowUsageList = new List<T>();
                mItemOverlaps.Clear();
                mNumberOfLevels = 0;
                mTotalTimeWithoutOverlaps = 0;
                double currentIntervalStart = -1;
                int numCurrentOverlaps = 0;

                foreach (OverlapEdge<T> overlapEdge in mEdges)
                {
                    if (overlapEdge.IsStart)
                    {
                        ++numCurrentOverlaps;
                        if (numCurrentOverlaps == 1)
                            currentIntervalStart = overlapEdge.Value;
                        mItemOverlaps.Add(overlapEdge.Item, AddRow(rowUsageList, overlapEdge.Item));
                    }
                    else
                    {
                        --numCurrentOverlaps;
                        if (numCurrentOverlaps == 0)
                            mTotalTimeWithoutOverlaps += overlapEdge.Value - currentIntervalStart;
                        RemoveRow(rowUsageList, overlapEdge.Item);
                    }
                    mNumberOfLevels = Math.Max(mNumberOfLevels, rowUsageList.Count);
                }
                mNeedToCompute = false;
            }
        }

        bool mNeedToCompute = false;
        bool NeedsToSort = false;

        // The implementation of this method assumes that Compare(a.mEdges[x], b.mEdges[x]) == -Compare(b.mEdges[x], a.mEdges[x]), i.e. the comparison function is
        // symmetric with regard to its arguments.
        public static double TotalTimeWithoutOverlapsOfAIntersectNotB(OverlapCalculator<T> a, OverlapCalculator<T> b)
        {
            // Walks both sorted edge lists as a merge and sums the time where some a-interval is
            // open and no b-interval is; on equal-ranking edges, a's edge is taken first. For
            // example, a [0,4] and b [1,2] give 1 + 2 = 3.
            a.Compute();
            b.Compute();

            double result = 0;
            double currentOverlapStart = 0;
            
            int numAInclusions = 0;
            int numBInclusions = 0;
            bool overlapping = false;
            int aIndex = 0;
            int bIndex = 0;
            int numAEdges = a.mEdges.Count;
            int numBEdges = b.mEdges.Count;
            while (aIndex < numAEdges || bIndex < numBEdges)
            {
                WhichEdge whichEdge;
                if (aIndex >= numAEdges)
                    whichEdge = WhichEdge.bEdge;
                else if (bIndex >= numBEdges)
                    whichEdge = WhichEdge.aEdge;
                else
                {
                    if (OverlapEdge<T>.Compare(a.mEdges[aIndex], b.mEdges[bIndex]) > 0)
                        whichEdge = WhichEdge.bEdge;
                    else
                        whichEdge = WhichEdge.aEdge;
                }
                OverlapEdge<T> edge = whichEdge == WhichEdge.aEdge ? a.mEdges[aIndex] : b.mEdges[bIndex];
                if (whichEdge == WhichEdge.aEdge)
                {
                    numAInclusions += edge.IsStart ? 1 : -1;
                    ++aIndex;
                }
                else
                {
                    numBInclusions += edge.IsStart ? 1 : -1;
                    ++bIndex;
                }
                bool nowOverlapping = numBInclusions == 0 && numAInclusions > 0;
                if (nowOverlapping != overlapping)
                {
                    if (nowOverlapping)
                        currentOverlapStart = edge.Value;
                    else
                        result += edge.Value - currentOverlapStart;
                }
                overlapping = nowOverlapping;
            }
            return result;
        }

        public int GetLevel(T item)
        {
            Compute();
            // Throws KeyNotFoundException for an item that was never added.
            return mItemOverlaps[item];
        }
   }
}
