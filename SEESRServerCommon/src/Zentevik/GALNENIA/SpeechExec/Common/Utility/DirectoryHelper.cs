using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
  /// <summary>
  /// File and folder helpers that log and retry instead of letting one failure stop a caller.
  /// </summary>
  public static class DirectoryHelper
  {
    private const string DragonDictationExtension = ".dra";
    private const int DirectoryExistsTimeoutInMilliseconds = 5000;
    private const int DeleteRetryDelayInMilliseconds = 500;

    public static bool CommonFastFileExists(string filePath, FileExistsCheckMethod method)
    {
      try
      {
        switch (method)
        {
          case FileExistsCheckMethod.GetAttributes:
            return (File.GetAttributes(filePath) & FileAttributes.Directory) == 0;
          case FileExistsCheckMethod.diFile:
            return new FileInfo(filePath).Exists;
          default:
            return File.Exists(filePath);
        }
      }
      catch
      {
        return false;
      }
    }

    public static void deleteFileSafe(string filePath)
    {
      try
      {
        if (File.Exists(filePath))
          File.Delete(filePath);
      }
      catch (Exception ex)
      {
        Trace.LogErrorC(ex);
      }
    }

    /// <summary>
    /// Copies over an existing file; the target folder must exist.
    /// </summary>
    public static void copyFile(string sourceFilePath, string destinationFilePath)
    {
      File.Copy(sourceFilePath, destinationFilePath, true);
    }

    /// <summary>
    /// Deletes the folder, trying again every half second until retryMax attempts have failed;
    /// the last failure is thrown. A missing folder counts as deleted.
    /// </summary>
    public static void deleteDirectory(string directoryPath, bool recursive, uint retryMax)
    {
      for (uint attempt = 1; ; attempt++)
      {
        try
        {
          if (Directory.Exists(directoryPath))
            Directory.Delete(directoryPath, recursive);
          return;
        }
        catch (Exception) when (attempt < retryMax)
        {
          Thread.Sleep(DeleteRetryDelayInMilliseconds);
        }
      }
    }

    public static bool IsDragonDictation(string filePath)
    {
      return string.Equals(Path.GetExtension(filePath ?? ""), DragonDictationExtension, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Expands environment variables and makes the path absolute.
    /// </summary>
    public static string resolvePath(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
        return "";
      return Path.GetFullPath(Environment.ExpandEnvironmentVariables(path.Trim()));
    }

    /// <summary>
    /// False when the folder is missing or does not answer within five seconds (a lost share).
    /// </summary>
    public static bool directoryExistsWithTimeout(string directoryPath)
    {
      var check = Task.Run(() => Directory.Exists(directoryPath));
      return check.Wait(DirectoryExistsTimeoutInMilliseconds) && check.Result;
    }

    public static string removeExistingBackslashFromEnd(string path)
    {
      if (string.IsNullOrEmpty(path))
        return path;
      var trimmed = path.TrimEnd('\\', Path.DirectorySeparatorChar);
      return trimmed.Length == 0 ? path : trimmed;
    }

    public static ServiceUrlValidationResult ValidateServiceUrl(string serviceUrl)
    {
      if (string.IsNullOrWhiteSpace(serviceUrl))
        return ServiceUrlValidationResult.Empty;
      if (!Uri.TryCreate(serviceUrl, UriKind.Absolute, out Uri uri))
        return ServiceUrlValidationResult.NotAbsoluteUrl;
      if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
        return ServiceUrlValidationResult.NotHttpOrHttps;
      return ServiceUrlValidationResult.OK;
    }
  }
}
