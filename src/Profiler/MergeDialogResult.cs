/*
 * Merge dialog results, Ok being zero and Cancel one, in namespace Profiler.
 */
namespace Profiler
{
    internal enum MergeDialogResult
    {
        Ok = 0,
        Cancel
    }
}
