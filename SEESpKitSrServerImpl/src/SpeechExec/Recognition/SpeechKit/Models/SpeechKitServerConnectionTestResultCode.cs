namespace SpeechExec.Recognition.SpeechKit.Models
{
  /// <summary>
  /// OK or the kind of failure of a connection test.
  /// </summary>
  public enum SpeechKitServerConnectionTestResultCode
  {
    OK,
    InvalidUrl,
    ServerNotFound,
    ConnectionRefused,
    Timeout,
    HttpError,
    OtherError,
  }
}
