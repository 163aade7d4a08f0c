namespace Zentevik.GALNENIA.SpeechExec.Recognition.Resources
{
    /// <summary>
    /// Log texts that are never translated.
    /// </summary>
    public static class NotLocalized
    {
        public const string SRQUEUE_LOG_DICT_ADDED = "Dictation added to the recognition queue:";
        public const string SRQUEUE_LOG_DICT_NOT_ADDED = "Dictation not added to the recognition queue:";
    }
}
