using Zentevik.GALNENIA.SpeechExec;
using SpeechExec.Recognition.Common.Enums;

namespace SEESpKitSrServerImpl.Helpers
{
  /// <summary>
  /// Maps raw recognition exit codes to the codes reported to SpeechExec and decides which failures
  /// are worth retrying.
  /// </summary>
  public static class RejectionCodeExtensions
  {
    /// <summary>
    /// Normalizes the given rejection code to a value defined in the enum and then maps it to the
    /// rejection code that should be reported.
    /// </summary>
    /// <param name="inputValue">The input rejection code that might need to be normalized to meet enum definition of defined values</param>
    /// <returns>The rejection code that should be reported</returns>
    public static RejectionCode MapToCorrectRejectionCode(this RejectionCode inputValue)
    {
      Trace.LogEnterC($"{inputValue}");

      // Overwritten on every branch below, so this initial value is never returned.
      RejectionCode returnValue = RejectionCode.UnknownError;

      // first normalize the input value that might not be defined
      inputValue = NormalizeRejectionCodeToDefinedValue(inputValue);

      // then map special values
      if (RejectionCode.OfflineServerError == inputValue)
      {
        returnValue = RejectionCode.SpeechKitServerConnectError;
      }
      else if (RejectionCode.NoError == inputValue)
      {
        returnValue = RejectionCode.Ok;
      }
      else
      {
        returnValue = inputValue;
      }
      return returnValue;
    }

    /// <summary>
    /// Any integer value not named in RejectionCode, for example a cast exit code with no matching
    /// member, is replaced by the fallback.
    /// </summary>
    public static RejectionCode NormalizeRejectionCodeToDefinedValue(
      RejectionCode inputValue, RejectionCode fallbackValue = RejectionCode.UnknownError)
    {
      Trace.LogEnterC($"{inputValue} {fallbackValue}");

      return !IsRejectionCodeValueDefinedInEnum(inputValue) ? fallbackValue : inputValue;
    }

    public static bool IsRejectionCodeValueDefinedInEnum(RejectionCode inputValue)
    {
      Trace.LogEnterC($"{inputValue}");
      return System.Enum.IsDefined(typeof(RejectionCode), inputValue);
    }

    /// <summary>
    /// This function maps the given speech kit process exit code to the relevant SpeechExec rejection code.
    /// </summary>
    /// <param name="processExitCode">The process exit code returned by the SpeechKit recognition.</param>
    public static RejectionCode MapToCorrectRejectionCode(this int processExitCode)
    {
      // The exit code is cast directly, so exit codes and RejectionCode values must share one
      // numbering; unknown numbers end up as UnknownError.
      return MapToCorrectRejectionCode((RejectionCode)processExitCode);
    }

    /// <summary>
    /// True only for server availability, timeout, interruption, throttling and internal server
    /// errors; every other code, including Ok, is treated as permanent.
    /// </summary>
    public static bool IsSpeechKitErrorTransient(this RejectionCode exitCode)
    {
      Trace.LogEnterC($"exitCode: {exitCode}");
      bool returnValue = false;
      switch (exitCode)
      {
        case RejectionCode.OfflineServerError:
        case RejectionCode.SpeechKitServerConnectError:
        case RejectionCode.SpeechKitServerTimeoutError:
        case RejectionCode.SpeechKitServerInterruptionError:
        case RejectionCode.SpeechKitServerErrorTooManyRequestsError:
        case RejectionCode.SpeechKitServerErrorInternalServerError:
          {
            returnValue = true;
            break;
          }
      }
      return returnValue;
    }
  }
}
