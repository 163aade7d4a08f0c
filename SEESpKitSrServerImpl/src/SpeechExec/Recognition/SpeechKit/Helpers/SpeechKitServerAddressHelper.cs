using System;

namespace SpeechExec.Recognition.SpeechKit.Helpers
{
  public static class SpeechKitServerAddressHelper
  {
    /// <summary>
    /// Builds the server URL from a host name (http is assumed) or a URL, and a port (0 or less
    /// keeps the scheme's default): "localhost", 8080 gives "http://localhost:8080/". Returns ""
    /// when no URL can be built.
    /// </summary>
    public static string GetServerAddress(string serverName, int port)
    {
      serverName = serverName?.Trim() ?? "";
      if (serverName.Length == 0)
        return "";
      try
      {
        var builder = serverName.Contains("://") ? new UriBuilder(serverName) : new UriBuilder(Uri.UriSchemeHttp, serverName);
        if (port > 0)
          builder.Port = port;
        return builder.Uri.AbsoluteUri;
      }
      catch (Exception)
      {
        return "";
      }
    }
  }
}
