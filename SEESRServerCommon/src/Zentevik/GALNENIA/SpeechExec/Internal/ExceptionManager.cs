using System;
using Zentevik.GALNENIA.SpeechExec.Internal.Logging;

namespace Zentevik.GALNENIA.SpeechExec.Internal.ExceptionManagement
{
  public static class ExceptionManager
  {
    /// <summary>
    /// The exception's type, message and stack, inner exceptions included.
    /// </summary>
    public static string ExceptionString(Exception exception)
    {
      return exception?.ToString() ?? "<no exception>";
    }

    public static void Publish(Exception exception)
    {
      Logger.LogError(exception);
    }
  }
}
