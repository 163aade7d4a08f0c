using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Zentevik.GALNENIA.SpeechExec.Recognition.WordProcessing;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline
{
    /// <summary>
    /// Loads a recognition template and fills in the dictation's properties.
    /// </summary>
    public class SpeechKitTemplateHelper
    {
        public static SpeechKitTemplateHelper I { get; } = new SpeechKitTemplateHelper();

        /// <summary>
        /// A placeholder is a property name in square brackets, e.g. [Author].
        /// </summary>
        private static readonly Regex PlaceholderRegex = new Regex(@"\[([^\[\]\r\n]+)\]");

        private SpeechKitTemplateHelper()
        {
        }

        /// <summary>
        /// Loads an .rtf or a .txt template into the manager. In one pass, each placeholder whose
        /// name is a key of properties becomes the key's value (escaped for RTF); any other
        /// bracketed text, such as [RECOGNITION_STARTS_HERE], stays as it is.
        /// </summary>
        public void LoadTemplate(TernManager ternManager, string templatePath, Dictionary<string, string> properties)
        {
            Trace.LogEnterC(templatePath);

            if (Path.GetExtension(templatePath).ToLowerInvariant() == ".txt")
            {
                ternManager.LoadText(FillInProperties(File.ReadAllText(templatePath), properties, false));
            }
            else
            {
                ternManager.LoadRtf(FillInProperties(File.ReadAllText(templatePath, TernManager.RtfFileEncoding), properties, true));
            }
        }

        private static string FillInProperties(string template, Dictionary<string, string> properties, bool escapeForRtf)
        {
            if (properties == null)
            {
                return template;
            }

            return PlaceholderRegex.Replace(template, match =>
            {
                if (!properties.TryGetValue(match.Groups[1].Value, out string value))
                {
                    return match.Value;
                }
                return escapeForRtf ? TernManager.EscapeRtf(value) : value ?? string.Empty;
            });
        }
    }
}
