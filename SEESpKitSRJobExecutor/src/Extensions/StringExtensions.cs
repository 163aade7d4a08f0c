namespace SEESpKitSRJobExecutor.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the tail_length rightmost characters of source.
        /// </summary>
        public static string Right(this string source, int tail_length)
        {
            // A tail_length at or above the length returns source unchanged, so Substring never
            // gets a negative start; for "abcdef" and 3 the result is "def".
            if (tail_length >= source.Length)
                return source;
            return source.Substring(source.Length - tail_length);
        }

    }
}
