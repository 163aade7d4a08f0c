namespace Zentevik.GALNENIA.SpeechExec.Recognition.Interface
{
    /// <summary>
    /// One language and topic pair as a single item; ID is "language_topic", e.g. "en_general".
    /// </summary>
    public class SpeechKitLanguageAndTopicCombinedItem
    {
        public string ID { get; set; }
        public string ShortKeyword { get; set; }
        public bool IsDefaultForSRServer { get; set; }
    }
}
