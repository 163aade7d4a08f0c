namespace Zentevik.GALNENIA.SpeechExec.Internal.SELogging
{
  /// <summary>
  /// Set once the startup banner has been written, so it is written once a process.
  /// </summary>
  public static class StartupTimeLogFlag
  {
    public static bool AssemblyInfoHasBeenLogged { get; set; }
  }
}
