namespace Zentevik.GALNENIA.SpeechExec.Common.Enums
{
  /// <summary>
  /// How DirectoryHelper.CommonFastFileExists looks for a file.
  /// </summary>
  public enum FileExistsCheckMethod
  {
    /// <summary>File.GetAttributes: a file, not a folder.</summary>
    GetAttributes,
    /// <summary>File.Exists, with any exception taken as missing.</summary>
    TryCatch,
    /// <summary>FileInfo.Exists.</summary>
    diFile,
  }
}
