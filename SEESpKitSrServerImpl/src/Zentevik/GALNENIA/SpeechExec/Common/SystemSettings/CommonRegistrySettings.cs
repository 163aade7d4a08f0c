namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings
{
  /// <summary>
  /// Installation-wide values of the running application.
  /// </summary>
  public class CommonRegistrySettings
  {
    public static readonly CommonRegistrySettings CommonInstance = new CommonRegistrySettings();

    /// <summary>
    /// The application type's name; this program is the recognition server.
    /// </summary>
    public string APPTYPE_NAME { get; } = "SRServer";
  }
}
