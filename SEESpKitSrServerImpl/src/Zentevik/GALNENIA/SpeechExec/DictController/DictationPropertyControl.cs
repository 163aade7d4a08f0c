using System;
using System.Collections.Generic;
using System.IO;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController.DirectoryController.FileSystemMonitor;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
  public delegate void NewDictationDelegate(int directoryHandle, IDictationProperty dictationProperty);

  public delegate void DeletedDictationDelegate(int directoryHandle, string audioFilePath);

  public delegate void ChangedStateDirectoryDelegate(int directoryHandle, string directoryPath, bool connected);

  /// <summary>
  /// Entry point to the dictations in watched folders: reads their properties, watches folders
  /// through its directory controller and raises the controller's events.
  /// </summary>
  public class DictationPropertyControl
  {
    private List<string> m_propertyNames = new List<string>();
    private FileSystemDirectoryController m_directoryController;
    private readonly DictationFileManager m_dictationFileManager = new DictationFileManager();

    public event NewDictationDelegate NewDictationEvent;
    public event DeletedDictationDelegate DeletedDictationEvent;
    public event ChangedStateDirectoryDelegate ChangedStateDirectoryEvent;

    /// <summary>
    /// Loads the names of the dictation properties from the definitions file the server ships
    /// (see DictationPropertyDefinitions).
    /// </summary>
    public void InitializeWithMasterDataPropertiesInjected(string definitionsFilePath)
    {
      Trace.Log("DictationPropertyControl.InitializeWithMasterDataPropertiesInjected: " + definitionsFilePath);
      m_propertyNames = DictationPropertyDefinitions.LoadNames(definitionsFilePath);
    }

    /// <summary>
    /// The defined property names, in the definitions file's order.
    /// </summary>
    internal IReadOnlyList<string> PropertyNames => m_propertyNames;

    /// <summary>
    /// Reads the properties of the dictation whose audio file is given; throws when its XML file
    /// is missing or unreadable.
    /// </summary>
    public void GetDictationProperty(string audioFilePath, ref IDictationProperty dictationProperty)
    {
      dictationProperty = DictationProperty.Load(audioFilePath);
    }

    /// <summary>
    /// Lists the dictations (audio files with readable properties) in the folder, and in all its
    /// subfolders when recursive. Properties are always read from the files; nothing is cached, so
    /// useCache changes nothing.
    /// </summary>
    public GetDictationPropertiesOfAllFilesResult GetDictationPropertiesOfAllFiles(string folderPath, bool useCache, bool recursive)
    {
      var fileInfos = new List<SimpleFileInfo>();
      var dictationProperties = new List<IDictationProperty>();

      foreach (string audioFilePath in DictationFiles.ListAudioFiles(folderPath, recursive))
      {
        try
        {
          dictationProperties.Add(DictationProperty.Load(audioFilePath));
          fileInfos.Add(new SimpleFileInfo(audioFilePath));
        }
        catch (Exception ex)
        {
          // Left out; the folder's watcher reports it once its XML can be read.
          Trace.LogDebug($"Dictation properties not readable for {audioFilePath}: {ex.Message}");
        }
      }

      return new GetDictationPropertiesOfAllFilesResult
      {
        FileInfos = fileInfos.ToArray(),
        DictationProperties = dictationProperties.ToArray(),
      };
    }

    public void GetDirectoryController(ref IDirectoryController directoryController)
    {
      if (m_directoryController == null)
      {
        m_directoryController = new FileSystemDirectoryController(
          (handle, dictationProperty) => NewDictationEvent?.Invoke(handle, dictationProperty),
          (handle, audioFilePath) => DeletedDictationEvent?.Invoke(handle, audioFilePath),
          (handle, directoryPath, connected) => ChangedStateDirectoryEvent?.Invoke(handle, directoryPath, connected));
      }
      directoryController = m_directoryController;
    }

    public void GetDictationFileManager(ref IDictationFileManager dictationFileManager)
    {
      dictationFileManager = m_dictationFileManager;
    }

    /// <summary>
    /// Tries to decrypt the dictation's audio file with the password into a temporary file, which
    /// is deleted again. A wrong password gives false; a file that is not encrypted audio throws.
    /// </summary>
    public bool IsPasswordValidForDictation(string filePath, string password)
    {
      string decryptedFilePath = Path.GetTempFileName();
      try
      {
        Encryption.I.DecryptFile(filePath, decryptedFilePath, password);
        return true;
      }
      catch (UnauthorizedAccessException)
      {
        return false;
      }
      finally
      {
        DirectoryHelper.deleteFileSafe(decryptedFilePath);
      }
    }

    /// <summary>
    /// Stops watching every folder.
    /// </summary>
    public void DeInitialize()
    {
      Trace.Log("DictationPropertyControl.DeInitialize");
      m_directoryController?.RemoveAllDirectories();
      m_directoryController = null;
    }
  }
}
