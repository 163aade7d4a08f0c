namespace Zentevik.GALNENIA.SpeechExec.Common
{
  /// <summary>
  /// A folder that dictations come from.
  /// </summary>
  public class FolderItem
  {
    public FolderItem(string id, global::Zentevik.GALNENIA.SpeechExec.IDs.FolderType folderType, string path, string name)
    {
      ID = id;
      FolderType = folderType;
      Path = path;
      Name = name;
    }

    public string ID { get; }
    public global::Zentevik.GALNENIA.SpeechExec.IDs.FolderType FolderType { get; }
    public string Path { get; }
    public string Name { get; }

    /// <summary>
    /// True when the subfolders' dictations belong to the folder too.
    /// </summary>
    public bool ShowSubfolderContents { get; set; }
  }
}
