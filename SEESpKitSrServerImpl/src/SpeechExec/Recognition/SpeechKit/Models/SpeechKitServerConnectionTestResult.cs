/*
 * Holds the outcome of one SpeechKit server connection test: a result code and a message, both set
 * in the constructor and read-only afterwards.
 */
namespace SpeechExec.Recognition.SpeechKit.Models
{
  public class SpeechKitServerConnectionTestResult
  {
    public SpeechKitServerConnectionTestResult(SpeechKitServerConnectionTestResultCode resultCode, string message)
    {
      ResultCode = resultCode;
      Message = message;
    }

    public SpeechKitServerConnectionTestResultCode ResultCode { get; }

    /// <summary>The HTTP status or the error text.</summary>
    public string Message { get; }
  }
}
