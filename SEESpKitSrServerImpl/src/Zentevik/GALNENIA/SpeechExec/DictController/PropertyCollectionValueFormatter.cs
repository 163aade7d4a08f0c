using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  /// <summary>
  /// Turns a dictation's properties into the texts a document template shows.
  /// </summary>
  public class PropertyCollectionValueFormatter
  {
    public static readonly PropertyCollectionValueFormatter I = new PropertyCollectionValueFormatter();

    /// <summary>
    /// Property name -> text for every property the control's definitions name. Null and unset
    /// dates give "", DictationLength gives h:mm:ss, anything else its text in the current culture.
    /// </summary>
    public Dictionary<string, string> GetFormattedPropertyValues(DictationPropertyControl dictationPropertyControl, IDictationProperty dictationProperty)
    {
      var result = new Dictionary<string, string>();
      foreach (string name in dictationPropertyControl.PropertyNames)
      {
        PropertyInfo property = typeof(IDictationProperty).GetProperty(name);
        if (property != null)
          result[name] = Format(name, property.GetValue(dictationProperty));
      }
      return result;
    }

    private static string Format(string name, object value)
    {
      switch (value)
      {
        case null:
          return "";
        case DateTime dateTime:
          return dateTime == DateTime.MinValue ? "" : dateTime.ToString(CultureInfo.CurrentCulture);
        case int milliseconds when name == nameof(IDictationProperty.DictationLength):
          return TimeSpan.FromMilliseconds(milliseconds).ToString(@"h\:mm\:ss");
        default:
          return Convert.ToString(value, CultureInfo.CurrentCulture);
      }
    }
  }
}
