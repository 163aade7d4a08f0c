// Stand-in for the speech recognition SDK (a cloud recognizer that cannot be had here): the
// session's channel for error messages meant for the user.
using System.Net;

namespace NuanceSpeechAnywhereDotNetSdkCore
{
    public delegate void ShowErrorMessageHandler(DotNetErrorReason reason, string message, string title, string htmlMessage);

    public class GlobalGuiControl
    {
        public event ShowErrorMessageHandler OnShowErrorMessage;

        internal void ShowErrorMessage(DotNetErrorReason reason, string message, string title)
        {
            OnShowErrorMessage?.Invoke(reason, message, title, "<p>" + WebUtility.HtmlEncode(message) + "</p>");
        }
    }
}
