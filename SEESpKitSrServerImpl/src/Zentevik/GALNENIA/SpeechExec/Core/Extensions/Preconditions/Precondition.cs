using System;

namespace Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions
{
    /// <summary>
    /// Argument and state checks that throw an ArgumentException (or ArgumentNullException) when
    /// they fail; the checks that return pass their argument through unchanged.
    /// </summary>
    public static class Precondition
    {
        public static T RequireNotNull<T>(T value, string paramName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName ?? typeof(T).Name);
            }
            return value;
        }

        /// <summary>
        /// Fails when the value is already set, e.g. a start time that may be set only once.
        /// </summary>
        public static void RequireEmpty<T>(T? value, string paramName = null) where T : struct
        {
            if (value.HasValue)
            {
                throw new ArgumentException($"Value must be empty, but it is {value.Value}", paramName);
            }
        }

        /// <summary>
        /// Fails for default(DateTime), i.e. a date that was never set.
        /// </summary>
        public static void RequireNonEmpty(DateTime value, string paramName = null)
        {
            if (value == default(DateTime))
            {
                throw new ArgumentException("Date must not be empty", paramName);
            }
        }

        public static DateTime RequireUtc(DateTime value, string paramName = null)
        {
            if (value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException($"Date must be UTC, but its kind is {value.Kind}", paramName);
            }
            return value;
        }
    }
}
