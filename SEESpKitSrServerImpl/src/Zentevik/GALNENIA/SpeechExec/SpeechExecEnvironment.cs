using System;

namespace Zentevik.GALNENIA.SpeechExec
{
  /// <summary>
  /// Facts about the account the program runs under.
  /// </summary>
  public class SpeechExecEnvironment
  {
    public static readonly SpeechExecEnvironment I = new SpeechExecEnvironment();

    public string UserName => Environment.UserName;
  }
}
