namespace SEESRServerCommon.Server.Data
{
  /// <summary>
  /// A job JSON written into a job folder: where it was written and what it holds.
  /// </summary>
  public class SpeechKitSRJob
  {
    public string JsonFilePath { get; set; }
    public SpeechKitSRJobParams JsonObject { get; set; }
  }
}
