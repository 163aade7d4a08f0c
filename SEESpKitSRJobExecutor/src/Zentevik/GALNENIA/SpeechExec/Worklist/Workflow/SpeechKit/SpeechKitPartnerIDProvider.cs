namespace Zentevik.GALNENIA.SpeechExec.Worklist.Workflow.SpeechKit
{
  /// <summary>
  /// The partner ID that a session is opened with, for one request source.
  /// </summary>
  public class SpeechKitPartnerIDProvider
  {
    private readonly SpeechKitPartnerIDRequestSource m_requestSource;
    private readonly SpeechKitPartnerIDRegistryHelper m_registryHelper;

    public SpeechKitPartnerIDProvider(SpeechKitPartnerIDRequestSource requestSource, SpeechKitPartnerIDRegistryHelper registryHelper)
    {
      m_requestSource = requestSource;
      m_registryHelper = registryHelper;
    }

    /// <summary>
    /// The registry value named after the request source, trimmed; empty when it is not set.
    /// </summary>
    public string GetSpeechKitPartnerID()
    {
      string partnerID = m_registryHelper.ReadPartnerID(m_requestSource.ToString())?.Trim();
      if (string.IsNullOrEmpty(partnerID))
      {
        Trace.LogC($"No SpeechKit partner ID in the registry for {m_requestSource}");
        return string.Empty;
      }
      return partnerID;
    }
  }
}
