/*
 * Adds a null-safe emptiness test for lists. IsNonEmpty returns true only when the list exists and
 * holds at least one element, and traces the result.
 */
using System.Collections.Generic;
using Zentevik.GALNENIA.SpeechExec;

namespace SEESpKitSrServerImpl.JobProcessing.Repair
{
    internal static class ListExtensions
    {
        internal static bool IsNonEmpty<T>(this List<T> list)
        {
            Trace.LogEnterC();
            bool result = list != null && list.Count > 0;
            Trace.LogDebugCWithReturnValuePrefix(result);
            return result;
        }
    }
}
