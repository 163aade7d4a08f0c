using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  /// <summary>
  /// Which files make up a dictation: an audio file and, beside it, an XML file with the same base
  /// name.
  /// </summary>
  internal static class DictationFiles
  {
    internal static readonly string[] AudioExtensions = { ".wav", ".mp3", ".dss", ".ds2", ".wma", ".m4a", ".dra" };
    internal const string PropertiesExtension = ".xml";

    internal static bool IsAudioFile(string filePath)
    {
      return AudioExtensions.Contains(Path.GetExtension(filePath), StringComparer.OrdinalIgnoreCase);
    }

    internal static bool IsPropertiesFile(string filePath)
    {
      return string.Equals(Path.GetExtension(filePath), PropertiesExtension, StringComparison.OrdinalIgnoreCase);
    }

    internal static string GetPropertiesFilePath(string audioFilePath)
    {
      return Path.ChangeExtension(audioFilePath, PropertiesExtension);
    }

    /// <summary>
    /// The audio files that share the properties file's base name.
    /// </summary>
    internal static IEnumerable<string> GetAudioFilesFor(string propertiesFilePath)
    {
      string folder = Path.GetDirectoryName(propertiesFilePath);
      string pattern = Path.GetFileNameWithoutExtension(propertiesFilePath) + ".*";
      return Directory.EnumerateFiles(folder, pattern).Where(IsAudioFile).ToList();
    }

    internal static IEnumerable<string> ListAudioFiles(string folderPath, bool recursive)
    {
      var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
      return Directory.EnumerateFiles(folderPath, "*", searchOption).Where(IsAudioFile);
    }
  }
}
