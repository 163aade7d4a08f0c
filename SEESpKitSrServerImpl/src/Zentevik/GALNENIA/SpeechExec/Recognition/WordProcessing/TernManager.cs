using System.IO;
using System.Text;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.WordProcessing
{
    /// <summary>
    /// Holds one document as RTF text and saves it as an .rtf file. The server variant has no
    /// editor control: text is turned into RTF here.
    /// </summary>
    public class TernManager
    {
        /// <summary>
        /// RTF files are 7-bit text; Latin-1 keeps any other byte of a loaded RTF file unchanged.
        /// </summary>
        internal static readonly Encoding RtfFileEncoding = Encoding.GetEncoding(28591);

        private string m_rtf;

        /// <summary>
        /// Starts with an empty document.
        /// </summary>
        public void InitializeForServer()
        {
            LoadText(string.Empty);
        }

        /// <summary>
        /// Replaces the document with the plain text; line breaks become paragraphs.
        /// </summary>
        public void LoadText(string text)
        {
            m_rtf = @"{\rtf1\ansi\ansicpg1252\deff0\uc1{\fonttbl{\f0\fswiss Arial;}}\f0\fs20 " + EscapeRtf(text) + "}";
        }

        /// <summary>
        /// Replaces the document with RTF text as it is.
        /// </summary>
        internal void LoadRtf(string rtf)
        {
            m_rtf = rtf;
        }

        public void SaveFile(string filePath)
        {
            File.WriteAllText(filePath, m_rtf, RtfFileEncoding);
        }

        /// <summary>
        /// Plain text as RTF body text: \ { } escaped, line breaks as \par, tabs as \tab, other
        /// control characters dropped and non-ASCII characters as \uN?.
        /// </summary>
        internal static string EscapeRtf(string text)
        {
            var rtf = new StringBuilder();
            string value = text ?? string.Empty;

            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                switch (c)
                {
                    case '\\':
                    case '{':
                    case '}':
                        rtf.Append('\\').Append(c);
                        break;
                    case '\r':
                        if (i + 1 < value.Length && value[i + 1] == '\n')
                        {
                            i++;
                        }
                        rtf.Append(@"\par ");
                        break;
                    case '\n':
                        rtf.Append(@"\par ");
                        break;
                    case '\t':
                        rtf.Append(@"\tab ");
                        break;
                    default:
                        if (c > 0x7e)
                        {
                            rtf.Append(@"\u").Append((short)c).Append('?');
                        }
                        else if (c >= 0x20)
                        {
                            rtf.Append(c);
                        }
                        break;
                }
            }

            return rtf.ToString();
        }
    }
}
