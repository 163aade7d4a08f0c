using Microsoft.Win32;

namespace Zentevik.GALNENIA.SpeechExec.Worklist.Workflow.SpeechKit
{
  /// <summary>
  /// Reads partner IDs from HKEY_LOCAL_MACHINE\SOFTWARE\Zentevik\SpeechExec\SpeechKit, one string
  /// value per request source.
  /// </summary>
  public class SpeechKitPartnerIDRegistryHelper
  {
    public const string PartnerIDKeyPath = @"SOFTWARE\Zentevik\SpeechExec\SpeechKit";

    /// <summary>
    /// Null when the key or the value is missing.
    /// </summary>
    public string ReadPartnerID(string valueName)
    {
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PartnerIDKeyPath))
      {
        return key?.GetValue(valueName) as string;
      }
    }
  }
}
