namespace SEESRServerCommon.Server.Data
{
  /// <summary>
  /// The job JSON that the server writes into the job folder and the executor reads.
  /// </summary>
  public class SpeechKitSRJobParams
  {
    public string JobID { get; set; }
    public string OriginalDictationFullFileSpec { get; set; }
    public string SourceDictationFullFileSpec { get; set; }
    public int AudioLengthInSeconds { get; set; }
    public string SpeechKitServiceUrl { get; set; }
    public string SpeechKitOrganizationToken { get; set; }
    public string SpeechKitProfileName { get; set; }
    public string SpeechKitLanguage { get; set; }
    public string SpeechKitTopic { get; set; }
    public bool IsEncrypted { get; set; }
    public string DocumentToken { get; set; }
  }
}
