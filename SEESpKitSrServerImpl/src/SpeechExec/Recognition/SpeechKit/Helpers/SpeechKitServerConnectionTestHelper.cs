/*
 * Probes a SpeechKit server URL with one HTTP GET and sorts the outcome into a result code plus a
 * message. CheckServerStatus calls SendRequest and logs the result before returning it.
 * SendRequest checks the URL first, then turns a successful response, an HTTP error response or a
 * transport failure into a result; GetResultCode picks the code for a transport failure.
 */
using System;
using System.Net;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using SpeechExec.Recognition.SpeechKit.Models;

namespace SpeechExec.Recognition.SpeechKit.Helpers
{
  /// <summary>
  /// Tests whether the SpeechKit server answers at its URL.
  /// </summary>
  public class SpeechKitServerConnectionTestHelper
  {
    /// <summary>
    /// Ten seconds to wait for the response; after that GetResponse throws with
    /// WebExceptionStatus.Timeout, which gives the result code Timeout.
    /// </summary>
    private const int TimeoutInMilliseconds = 10000;

    /// <summary>
    /// Sends a GET to the URL: a 2xx answer is OK, anything else gives the kind of failure. The
    /// result is logged.
    /// </summary>
    public SpeechKitServerConnectionTestResult CheckServerStatus(string serverUrl)
    {
      var result = SendRequest(serverUrl);
      Trace.Log($"Connection test of SpeechKit server {serverUrl}: {result.ResultCode} ({result.Message})");
      return result;
    }

    private static SpeechKitServerConnectionTestResult SendRequest(string serverUrl)
    {
      // A URL that fails validation returns InvalidUrl, with the URL itself as the message, and no
      // request is sent.
      if (DirectoryHelper.ValidateServiceUrl(serverUrl) != ServiceUrlValidationResult.OK)
        return new SpeechKitServerConnectionTestResult(SpeechKitServerConnectionTestResultCode.InvalidUrl, serverUrl);

      var request = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl));
      request.Method = "GET";
      request.Timeout = TimeoutInMilliseconds;
      try
      {
        // GetResponse throws WebException for an error status, so reaching this return means the
        // server answered successfully; the message is the status, such as "200 OK".
        using (var response = (HttpWebResponse)request.GetResponse())
          return new SpeechKitServerConnectionTestResult(SpeechKitServerConnectionTestResultCode.OK, $"{(int)response.StatusCode} {response.StatusDescription}");
      }
      catch (WebException ex)
      {
        // A WebException that carries a response means the server was reached but answered with an
        // error status; for example, 404 gives HttpError with "404 Not Found". The using disposes
        // that response as well.
        using (var response = ex.Response as HttpWebResponse)
        {
          if (response != null)
            return new SpeechKitServerConnectionTestResult(SpeechKitServerConnectionTestResultCode.HttpError, $"{(int)response.StatusCode} {response.StatusDescription}");
        }
        // With no response there is no status to report, so the code comes from the exception's
        // status and the message is its text.
        return new SpeechKitServerConnectionTestResult(GetResultCode(ex.Status), ex.Message);
      }
      catch (Exception ex)
      {
        return new SpeechKitServerConnectionTestResult(SpeechKitServerConnectionTestResultCode.OtherError, ex.Message);
      }
    }

    /// <summary>
    /// Only name resolution, connection and timeout failures get their own codes; every other
    /// status reads as OtherError.
    /// </summary>
    private static SpeechKitServerConnectionTestResultCode GetResultCode(WebExceptionStatus status)
    {
      switch (status)
      {
        case WebExceptionStatus.NameResolutionFailure:
          return SpeechKitServerConnectionTestResultCode.ServerNotFound;
        case WebExceptionStatus.ConnectFailure:
          return SpeechKitServerConnectionTestResultCode.ConnectionRefused;
        case WebExceptionStatus.Timeout:
          return SpeechKitServerConnectionTestResultCode.Timeout;
        default:
          return SpeechKitServerConnectionTestResultCode.OtherError;
      }
    }
  }
}
