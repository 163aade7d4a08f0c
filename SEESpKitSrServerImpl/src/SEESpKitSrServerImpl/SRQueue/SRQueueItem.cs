using System;
using System.Collections.Generic;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SEESpKitSrServerImpl.SRQueue
{
    /// <summary>
    /// One dictation in the server's recognition queue, with the values taken from its properties
    /// and the state of its recognition.
    /// </summary>
    public class SRQueueItem
    {
        /// <summary>
        /// Identifies the queue entry; set once at creation and kept by CreateCopy.
        /// </summary>
        public Guid ItemID { get; } = Guid.NewGuid();

        public Guid DictationID { get; set; }
        public string OriginalAudioFilePath { get; set; }
        public string Author { get; set; }
        public enDictationState State { get; set; }
        public bool IsSrDictation { get; set; }
        public DictationType DictationType { get; set; }
        public int RetryCount { get; set; }
        public DateTime LastProcessAttemptDateTimeUTC { get; set; }
        public DateTime LastRecognitionStartedAtUTCDateTime { get; set; }
        public DateTime LastRecognitionFinishedAtUTCDateTime { get; set; }
        public string LastRecognitionServerHostName { get; set; }
        public bool IsQueuedForRecogntion { get; set; }
        public string QueuedForRecognitionByCommaPlusWhitespaceSeparatedList { get; set; }
        public string Keyword4Trimmed { get; set; }

        /// <summary>
        /// Length of the recording in milliseconds.
        /// </summary>
        public int DictationLength { get; set; }

        public string SpeechKitRecordingProfileName { get; set; }
        public string SpeechKitRecordingLanguageAndTopicFromDictXml { get; set; }
        public string SpeechKitRecordingLanguageAndTopic { get; set; }
        public string DocumentID { get; set; }
        public string DocumentToken { get; set; }

        /// <summary>
        /// The author's stored (still encrypted) encryption password.
        /// </summary>
        public string EncryptionPassword { get; set; }

        public bool IsEncrypted { get; set; }
        public string TemplateFilePath { get; set; }

        /// <summary>
        /// Property name -> formatted value, for the template's placeholders.
        /// </summary>
        public Dictionary<string, string> DictationPropertiesForTemplate { get; set; }

        /// <summary>
        /// A copy with the same ItemID and its own template values dictionary.
        /// </summary>
        public SRQueueItem CreateCopy()
        {
            var copy = (SRQueueItem)MemberwiseClone();
            if (DictationPropertiesForTemplate != null)
                copy.DictationPropertiesForTemplate = new Dictionary<string, string>(DictationPropertiesForTemplate);
            return copy;
        }

        public override string ToString()
        {
            return $"{OriginalAudioFilePath} (State: {State}, RetryCount: {RetryCount}, ItemID: {ItemID})";
        }
    }
}
