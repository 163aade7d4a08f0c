/*
 * Maps a dictation's XML file onto the settable members of IDictationProperty. Load checks the
 * root element, then fills each member that has an element of the same name.
 * SaveDictationProperties writes every member back into the tree that Load read. ParseValue and
 * FormatValue convert values in pairs, using XML text forms for bool, int and DateTime and names
 * for enums.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  /// <summary>
  /// The properties of one dictation as read from its XML file. Missing or empty elements take the
  /// member type's default; enum values are read and written by name.
  /// </summary>
  public class DictationProperty : IDictationProperty
  {
    internal const string RootElementName = "DictationProperties";

    /// <summary>
    /// Read once from the interface, so a new member with a setter is loaded and saved by its name
    /// with no further code, provided ParseValue supports its type.
    /// </summary>
    private static readonly PropertyInfo[] StoredProperties =
      typeof(IDictationProperty).GetProperties().Where(p => p.CanWrite).ToArray();

    /// <summary>
    /// Kept from Load so that saving updates the loaded tree and leaves unmapped elements in the
    /// file.
    /// </summary>
    private XDocument m_document;

    private DictationProperty(string audioFilePath)
    {
      DictationFileName = audioFilePath;
      XMLFileName = DictationFiles.GetPropertiesFilePath(audioFilePath);
    }

    /// <summary>
    /// Reads the XML beside the audio file; throws when it is missing or not a properties file.
    /// </summary>
    public static DictationProperty Load(string audioFilePath)
    {
      var dictationProperty = new DictationProperty(audioFilePath);
      dictationProperty.m_document = XDocument.Load(dictationProperty.XMLFileName);
      XElement root = dictationProperty.m_document.Root;
      // XDocument.Load already throws for a missing or malformed file; this refuses a well-formed
      // file with another root.
      if (root == null || root.Name != RootElementName)
        throw new InvalidDataException($"Not a dictation properties file: {dictationProperty.XMLFileName}");

      foreach (PropertyInfo property in StoredProperties)
      {
        XElement element = root.Element(property.Name);
        // A missing element leaves the member at its default: null, 0, false, the zero enum value
        // or default(DateTime).
        if (element != null)
          property.SetValue(dictationProperty, ParseValue(property.PropertyType, element.Value));
      }
      return dictationProperty;
    }

    public string DictationFileName { get; }
    public string XMLFileName { get; }

    public string DictationId { get; set; }
    public string Author { get; set; }
    public string Worktype { get; set; }
    public string Keyword4 { get; set; }
    public enDictationState State { get; set; }
    public DictationType DictationType { get; set; }
    public int DictationLength { get; set; }
    public bool Locked { get; set; }
    public bool Encrypted { get; set; }
    public bool IsSrDictation { get; set; }
    public bool IsQueuedForRecognition { get; set; }
    public string QueuedForRecognitionBy { get; set; }
    public int SRServerRecognitionResultCode { get; set; }
    public string SRServerRecognitionResultText { get; set; }
    public int SpeechKit_OfflineSR_RetryCount { get; set; }
    public DateTime SpeechKit_OfflineSR_LastRecognitionStartedAtUTCDateTime { get; set; }
    public DateTime SpeechKit_OfflineSR_LastRecognitionFinishedAtUTCDateTime { get; set; }
    public string SpeechKit_OfflineSR_LastRecognitionServerHostName { get; set; }
    public string SpeechKit_CreationProfileName { get; set; }
    public string SpeechKit_CreationLanguageAndTopic { get; set; }
    public string SpeechKit_DocumentID { get; set; }
    public string MainDocumentFileName { get; set; }

    public void SaveDictationProperties()
    {
      XElement root = m_document.Root;
      // A null string removes its element, which reads back as null.
      foreach (PropertyInfo property in StoredProperties)
        root.SetElementValue(property.Name, FormatValue(property.GetValue(this)));
      m_document.Save(XMLFileName);
    }

    private static object ParseValue(Type type, string text)
    {
      // Strings stay untrimmed, and an empty element reads as "" rather than null.
      if (type == typeof(string))
        return text;
      if (string.IsNullOrWhiteSpace(text))
        return Activator.CreateInstance(type);

      text = text.Trim();
      // Ignores case, so "main" gives DictationType.Main.
      if (type.IsEnum)
        return Enum.Parse(type, text, true);
      // XmlConvert accepts only lowercase true/false or 1/0, so "True" is lowered first.
      if (type == typeof(bool))
        return XmlConvert.ToBoolean(text.ToLowerInvariant());
      if (type == typeof(int))
        return XmlConvert.ToInt32(text);
      // RoundtripKind keeps the kind: a trailing Z gives Utc, an offset gives Local and neither
      // gives Unspecified.
      if (type == typeof(DateTime))
        return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
      throw new NotSupportedException($"Dictation properties of type {type} are not stored.");
    }

    private static string FormatValue(object value)
    {
      switch (value)
      {
        case bool b: return XmlConvert.ToString(b);
        case int i: return XmlConvert.ToString(i);
        // A Utc value is written with Z, so it reads back as Utc.
        case DateTime d: return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
        // Enums write their name, which Enum.Parse reads back.
        default: return value?.ToString();
      }
    }
  }
}
