namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings
{
  /// <summary>
  /// The role of the running application.
  /// </summary>
  public class AppType
  {
    public static readonly AppType I = new AppType();

    /// <summary>
    /// The recognition server queues dictations on behalf of their authors, so it counts as an
    /// author application.
    /// </summary>
    public bool IsAuthor => CommonRegistrySettings.CommonInstance.APPTYPE_NAME == "SRServer";
  }
}
