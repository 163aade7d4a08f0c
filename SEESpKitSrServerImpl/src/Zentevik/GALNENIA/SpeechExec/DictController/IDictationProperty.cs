using System;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  /// <summary>
  /// A dictation's properties. They live in an XML file beside the audio file, with the same base
  /// name (rec1.wav, rec1.xml): one element per settable member, named as the member.
  /// </summary>
  public interface IDictationProperty
  {
    /// <summary>
    /// Full path of the audio file.
    /// </summary>
    string DictationFileName { get; }

    /// <summary>
    /// Full path of the properties XML file.
    /// </summary>
    string XMLFileName { get; }

    string DictationId { get; set; }
    string Author { get; set; }
    string Worktype { get; set; }
    string Keyword4 { get; set; }
    enDictationState State { get; set; }
    DictationType DictationType { get; set; }

    /// <summary>
    /// Length of the recording in milliseconds.
    /// </summary>
    int DictationLength { get; set; }

    bool Locked { get; set; }
    bool Encrypted { get; set; }
    bool IsSrDictation { get; set; }
    bool IsQueuedForRecognition { get; set; }
    string QueuedForRecognitionBy { get; set; }
    int SRServerRecognitionResultCode { get; set; }
    string SRServerRecognitionResultText { get; set; }
    int SpeechKit_OfflineSR_RetryCount { get; set; }
    DateTime SpeechKit_OfflineSR_LastRecognitionStartedAtUTCDateTime { get; set; }
    DateTime SpeechKit_OfflineSR_LastRecognitionFinishedAtUTCDateTime { get; set; }
    string SpeechKit_OfflineSR_LastRecognitionServerHostName { get; set; }
    string SpeechKit_CreationProfileName { get; set; }
    string SpeechKit_CreationLanguageAndTopic { get; set; }
    string SpeechKit_DocumentID { get; set; }

    /// <summary>
    /// File name (no folder) of the recognised document beside the audio file.
    /// </summary>
    string MainDocumentFileName { get; set; }

    /// <summary>
    /// Writes every settable member to the XML file; elements other tools added are kept.
    /// </summary>
    void SaveDictationProperties();
  }
}
