using System;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Data;
using Zentevik.GALNENIA.SpeechExec.Recognition.Interface;

namespace SpeechExec.Recognition.SpeechKit.Helpers
{
  /// <summary>
  /// Reads the SpeechKit language and topic list from its setting value.
  /// </summary>
  public static class SpeechKitProfileHelper
  {
    /// <summary>
    /// Returns null when the setting is empty or is not readable XML, so the caller sees no items.
    /// </summary>
    public static DSSKLanguageAndTopics LoadSpeechKitLanguageAndTopics(string settingValue)
    {
      if (string.IsNullOrWhiteSpace(settingValue))
      {
        return null;
      }

      try
      {
        var languageAndTopics = new DSSKLanguageAndTopics();
        languageAndTopics.ReadXml(settingValue);
        return languageAndTopics;
      }
      catch (Exception ex)
      {
        Trace.LogError("SpeechKit language and topic list could not be read", ex);
        return null;
      }
    }

    public static SpeechKitLanguageAndTopicCombinedItem[] GetSpeechKitLanguageAndTopicsAsCombinedList(DSSKLanguageAndTopics languageAndTopics)
    {
      return languageAndTopics.LanguageAndTopic
        .Select(row => new SpeechKitLanguageAndTopicCombinedItem
        {
          ID = row.Language + "_" + row.Topic,
          ShortKeyword = row.ShortKeyword,
          IsDefaultForSRServer = row.IsDefaultForSRServer
        })
        .ToArray();
    }
  }
}
