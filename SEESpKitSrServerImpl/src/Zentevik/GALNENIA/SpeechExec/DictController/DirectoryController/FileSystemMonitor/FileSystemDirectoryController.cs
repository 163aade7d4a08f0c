using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace Zentevik.GALNENIA.SpeechExec.DictController.DirectoryController.FileSystemMonitor
{
  /// <summary>
  /// Watches each added folder with a FileSystemWatcher. A dictation is reported once both its
  /// audio file and its XML can be read, whichever of the two arrives first; a deleted audio file
  /// is reported as a deleted dictation, and a folder that is gone as disconnected.
  /// </summary>
  internal class FileSystemDirectoryController : IDirectoryController
  {
    /// <summary>
    /// How often each folder's existence and its waiting dictations are checked.
    /// </summary>
    private const int CheckIntervalInMilliseconds = 1000;

    /// <summary>
    /// How long an audio file waits for readable properties before it is dropped; a later change
    /// of its audio or XML file brings it back.
    /// </summary>
    private static readonly TimeSpan PendingTimeout = TimeSpan.FromSeconds(30);

    private readonly NewDictationDelegate m_newDictation;
    private readonly DeletedDictationDelegate m_deletedDictation;
    private readonly ChangedStateDirectoryDelegate m_changedStateDirectory;
    private readonly Dictionary<int, WatchedDirectory> m_directories = new Dictionary<int, WatchedDirectory>();
    private int m_lastHandle;

    internal FileSystemDirectoryController(NewDictationDelegate newDictation, DeletedDictationDelegate deletedDictation, ChangedStateDirectoryDelegate changedStateDirectory)
    {
      m_newDictation = newDictation;
      m_deletedDictation = deletedDictation;
      m_changedStateDirectory = changedStateDirectory;
    }

    public void AddDirectory(ref int handle, string path, bool recursive, SimpleFileInfo[] knownFiles)
    {
      Trace.Log($"FileSystemDirectoryController.AddDirectory: {path}, recursive: {recursive}");
      string existingPath = FindExistingDirectory(path) ?? path;
      var directory = new WatchedDirectory(this, Interlocked.Increment(ref m_lastHandle), existingPath, recursive, knownFiles);
      lock (m_directories)
      {
        m_directories[directory.Handle] = directory;
      }
      try
      {
        directory.Start();
      }
      catch
      {
        RemoveDirectory(directory.Handle);
        throw;
      }
      handle = directory.Handle;
    }

    public void RemoveDirectory(int handle)
    {
      Trace.Log("FileSystemDirectoryController.RemoveDirectory: " + handle);
      WatchedDirectory directory;
      lock (m_directories)
      {
        if (m_directories.TryGetValue(handle, out directory))
          m_directories.Remove(handle);
      }
      directory?.Stop();
    }

    /// <summary>
    /// The folder as it is spelled on disk, or null. Callers pass the path lowercased, which only a
    /// case-insensitive file system finds as it is, so a missing part is looked up ignoring case.
    /// </summary>
    private static string FindExistingDirectory(string path)
    {
      if (Directory.Exists(path))
        return path;
      string parent = Path.GetDirectoryName(path);
      string existingParent = string.IsNullOrEmpty(parent) ? null : FindExistingDirectory(parent);
      if (existingParent == null)
        return null;
      string name = Path.GetFileName(path);
      return Directory.EnumerateDirectories(existingParent)
        .FirstOrDefault(directory => string.Equals(Path.GetFileName(directory), name, StringComparison.OrdinalIgnoreCase));
    }

    internal void RemoveAllDirectories()
    {
      List<int> handles;
      lock (m_directories)
      {
        handles = m_directories.Keys.ToList();
      }
      handles.ForEach(RemoveDirectory);
    }

    private class WatchedDirectory
    {
      private readonly FileSystemDirectoryController m_owner;
      private readonly string m_path;
      private readonly bool m_recursive;
      private readonly object m_lock = new object();
      // Audio files already reported, mapped to the path they were reported with.
      private readonly Dictionary<string, string> m_reported = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      // Audio files waiting for their properties, with the time they started waiting.
      private readonly Dictionary<string, DateTime> m_pending = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
      private FileSystemWatcher m_watcher;
      private Timer m_timer;
      private bool m_stopped;

      internal WatchedDirectory(FileSystemDirectoryController owner, int handle, string path, bool recursive, SimpleFileInfo[] knownFiles)
      {
        m_owner = owner;
        Handle = handle;
        m_path = path;
        m_recursive = recursive;
        foreach (SimpleFileInfo knownFile in knownFiles ?? new SimpleFileInfo[0])
          m_reported[knownFile.FullName] = knownFile.FullName;
      }

      internal int Handle { get; }

      internal void Start()
      {
        m_watcher = new FileSystemWatcher(m_path)
        {
          IncludeSubdirectories = m_recursive,
          NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
        };
        m_watcher.Created += (sender, e) => OnFileArrived(e.FullPath, true);
        m_watcher.Changed += (sender, e) => OnFileArrived(e.FullPath, false);
        m_watcher.Renamed += (sender, e) =>
        {
          OnFileDeleted(e.OldFullPath);
          OnFileArrived(e.FullPath, true);
        };
        m_watcher.Deleted += (sender, e) => OnFileDeleted(e.FullPath);
        m_watcher.Error += OnWatcherError;
        m_watcher.EnableRaisingEvents = true;

        // Dictations that arrived before the watcher started and that the caller does not know.
        EnqueueAudioFiles(m_path, m_recursive);

        lock (m_lock)
        {
          m_timer = new Timer(OnTimer, null, CheckIntervalInMilliseconds, Timeout.Infinite);
        }
      }

      internal void Stop()
      {
        lock (m_lock)
        {
          m_stopped = true;
          m_timer?.Dispose();
        }
        m_watcher?.Dispose();
      }

      private void OnFileArrived(string path, bool created)
      {
        try
        {
          if (Directory.Exists(path))
          {
            // A folder moved in brings its dictations without an event for each.
            if (created && m_recursive)
              EnqueueAudioFiles(path, true);
          }
          else if (DictationFiles.IsAudioFile(path))
          {
            Enqueue(path);
          }
          else if (DictationFiles.IsPropertiesFile(path))
          {
            foreach (string audioFilePath in DictationFiles.GetAudioFilesFor(path))
              Enqueue(audioFilePath);
          }
        }
        catch (Exception ex)
        {
          Trace.LogError(ex);
        }
      }

      private void OnFileDeleted(string path)
      {
        if (!DictationFiles.IsAudioFile(path))
          return;

        string reportedPath;
        lock (m_lock)
        {
          m_pending.Remove(path);
          if (m_stopped || !m_reported.TryGetValue(path, out reportedPath))
            return;
          m_reported.Remove(path);
        }
        Raise(() => m_owner.m_deletedDictation(Handle, reportedPath));
      }

      private void OnWatcherError(object sender, ErrorEventArgs e)
      {
        Trace.LogError("FileSystemWatcher error for " + m_path, e.GetException());
        // Events may have been lost: a folder that is still there is listed again.
        if (CheckDirectoryExists())
          EnqueueAudioFiles(m_path, m_recursive);
      }

      private void OnTimer(object state)
      {
        if (!CheckDirectoryExists())
          return;

        ReportReadableDictations();

        lock (m_lock)
        {
          if (!m_stopped)
            m_timer.Change(CheckIntervalInMilliseconds, Timeout.Infinite);
        }
      }

      /// <summary>
      /// False, after reporting the folder as disconnected once, when it is gone.
      /// </summary>
      private bool CheckDirectoryExists()
      {
        if (DirectoryHelper.directoryExistsWithTimeout(m_path))
          return true;

        lock (m_lock)
        {
          if (m_stopped)
            return false;
          m_stopped = true;
        }
        Trace.Log("Watched folder is not reachable: " + m_path);
        Stop();
        Raise(() => m_owner.m_changedStateDirectory(Handle, m_path, false));
        return false;
      }

      private void EnqueueAudioFiles(string folderPath, bool recursive)
      {
        try
        {
          foreach (string audioFilePath in DictationFiles.ListAudioFiles(folderPath, recursive))
            Enqueue(audioFilePath);
        }
        catch (Exception ex)
        {
          Trace.LogError(ex);
        }
      }

      private void Enqueue(string audioFilePath)
      {
        lock (m_lock)
        {
          if (!m_reported.ContainsKey(audioFilePath) && !m_pending.ContainsKey(audioFilePath))
            m_pending[audioFilePath] = DateTime.UtcNow;
        }
      }

      private void ReportReadableDictations()
      {
        List<string> waiting;
        lock (m_lock)
        {
          waiting = m_pending.Keys.ToList();
        }

        foreach (string audioFilePath in waiting)
        {
          IDictationProperty dictationProperty = null;
          try
          {
            // The audio must be complete: opening fails while a writer still has it open.
            using (new FileStream(audioFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) { }
            dictationProperty = DictationProperty.Load(audioFilePath);
          }
          catch (Exception ex)
          {
            bool audioGone = !File.Exists(audioFilePath);
            lock (m_lock)
            {
              if (m_pending.TryGetValue(audioFilePath, out DateTime waitingSince) && (audioGone || DateTime.UtcNow - waitingSince > PendingTimeout))
              {
                m_pending.Remove(audioFilePath);
                if (!audioGone)
                  Trace.LogError($"Dictation not reported, its properties could not be read: {audioFilePath}", ex);
              }
            }
            continue;
          }

          lock (m_lock)
          {
            if (m_stopped)
              return;
            m_pending.Remove(audioFilePath);
            if (m_reported.ContainsKey(audioFilePath))
              continue;
            m_reported[audioFilePath] = audioFilePath;
          }
          Raise(() => m_owner.m_newDictation(Handle, dictationProperty));
        }
      }

      private static void Raise(Action raise)
      {
        try
        {
          raise();
        }
        catch (Exception ex)
        {
          Trace.LogError(ex);
        }
      }
    }
  }
}
