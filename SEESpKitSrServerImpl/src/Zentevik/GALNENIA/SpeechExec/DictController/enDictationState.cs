namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  /// <summary>
  /// A dictation's state as its properties file stores it. A dictation sent for recognition is
  /// ONLINE, which is the server's WaitingForSR.
  /// </summary>
  public enum enDictationState
  {
    DictationInProgress = 1,
    ONLINE = 2,
    WaitingForSR = 2,
    Processing = 3,
    SrProcessed = 4,
    SrFailed = 5,
    Adaptation = 6,
    Correction = 7,
    TranscriptionInProgress = 8,
    Finished = 9,
  }
}
