using System;
using System.Collections.Generic;

namespace Zentevik.GALNENIA.SpeechExec.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Calls the action for each element in order; an exception from the action stops the loop.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
