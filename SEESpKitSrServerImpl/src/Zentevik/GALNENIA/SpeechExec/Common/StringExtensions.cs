using System;

namespace Zentevik.GALNENIA.SpeechExec.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Ordinal equality, optionally ignoring case; null equals only null.
        /// </summary>
        public static bool compare(this string value, string other, bool ignoreCase)
        {
            return string.Equals(value, other, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
