/*
 * ValidateServiceUrl returns the first failing check, in the order these members are declared.
 */
namespace Zentevik.GALNENIA.SpeechExec.Common.Enums
{
  public enum ServiceUrlValidationResult
  {
    OK,
    Empty,
    NotAbsoluteUrl,
    NotHttpOrHttps,
  }
}
