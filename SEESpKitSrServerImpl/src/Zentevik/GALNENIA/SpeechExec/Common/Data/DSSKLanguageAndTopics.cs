using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Zentevik.GALNENIA.SpeechExec.Common.Data
{
    /// <summary>
    /// The SpeechKit language and topic pairs the server offers, read from XML such as
    /// &lt;LanguageAndTopics&gt;&lt;LanguageAndTopic language="en" topic="general" shortKeyword="EN"
    /// isDefaultForSRServer="true" /&gt;&lt;/LanguageAndTopics&gt;. Missing attributes read as
    /// empty text and false.
    /// </summary>
    public class DSSKLanguageAndTopics
    {
        public class LanguageAndTopicRow
        {
            public string Language { get; set; }
            public string Topic { get; set; }
            public string ShortKeyword { get; set; }
            public bool IsDefaultForSRServer { get; set; }
        }

        public List<LanguageAndTopicRow> LanguageAndTopic { get; } = new List<LanguageAndTopicRow>();

        /// <summary>
        /// Adds one row per LanguageAndTopic element; throws XmlException for malformed XML.
        /// </summary>
        public void ReadXml(string xml)
        {
            var doc = new XmlDocument();
            doc.Load(new StringReader(xml));

            foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("LanguageAndTopic"))
            {
                bool.TryParse(element.GetAttribute("isDefaultForSRServer"), out bool isDefault);
                LanguageAndTopic.Add(new LanguageAndTopicRow
                {
                    Language = element.GetAttribute("language").Trim(),
                    Topic = element.GetAttribute("topic").Trim(),
                    ShortKeyword = element.GetAttribute("shortKeyword").Trim(),
                    IsDefaultForSRServer = isDefault
                });
            }
        }
    }
}
