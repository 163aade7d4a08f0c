namespace Zentevik.GALNENIA.SpeechExec.Worklist.Workflow.SpeechKit
{
  /// <summary>
  /// The part of the product asking for a partner ID; each has its own registry value.
  /// </summary>
  public enum SpeechKitPartnerIDRequestSource
  {
    SRServer,
  }
}
