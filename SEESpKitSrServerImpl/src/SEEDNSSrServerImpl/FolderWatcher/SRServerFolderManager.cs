/*
 * Initializes the offline-recognition folder manager's dictation-property control, logging the
 * call and any failure before passing the exception on to the caller.
 */
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition;
using System;

namespace SEEDNSSrServerImpl.FolderWatcher
{
  public class SRServerFolderManager : OfflineRecognitionFolderManager
  {
    public void Initialize(DictationPropertyControl dictPropController)
    {
      Trace.Log("OfflineRecognitionFolderManager.Initialize");

      try
      {
        InitializeDictationPropertyControl(dictPropController);
      }
      catch (Exception exception)
      {
        Trace.LogError(exception);
        // A bare throw keeps the original stack trace.
        throw;
      }
    }
  }
}
