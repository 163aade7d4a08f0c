using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  /// <summary>
  /// The dictation property definitions file that ships with the server:
  /// &lt;DictationPropertyDefinitions&gt;&lt;Property name="Author" /&gt;...&lt;/DictationPropertyDefinitions&gt;
  /// </summary>
  public static class DictationPropertyDefinitions
  {
    public const string FileName = "DictationPropertyDefinitions.xml";

    /// <summary>
    /// The defined property names in file order; throws when the file is missing or is not a
    /// definitions file.
    /// </summary>
    public static List<string> LoadNames(string filePath)
    {
      XElement root = XDocument.Load(filePath).Root;
      if (root == null || root.Name != "DictationPropertyDefinitions")
        throw new InvalidDataException($"Not a dictation property definitions file: {filePath}");

      return root.Elements("Property")
        .Select(property => ((string)property.Attribute("name"))?.Trim())
        .Where(name => !string.IsNullOrEmpty(name))
        .ToList();
    }
  }
}
