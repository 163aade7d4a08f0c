/*
 * Pairs each element of a sequence with its zero-based position, lazily through LINQ Select.
 */
using System.Collections.Generic;
using System.Linq;

namespace SEESpKitSRJobExecutor
{
  static class IEnumerableExtensions
  {
    /// <summary>
    /// Index 0 is the first element yielded; nothing runs until the result is enumerated.
    /// </summary>
    internal static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> self)
      => self.Select((item, index) => (item, index));
  }
}
