/*
 * Watches one dictation folder for ExternalRecognitionListSource and reports each dictation found
 * there through NewDictationArrived. Initialize must run first: it creates the
 * DictationPropertyControl, obtains its directory controller and subscribes to new, deleted and
 * changed-state events. StartWatch does not register the folder itself; it records it in
 * m_polledFolderBeforeWatching and starts a ConnectionStateHandler that polls the path. Only the
 * connected event registers the folder with the directory controller and rescans it. A disconnect
 * reported by the directory controller unregisters the folder and calls StartWatch again with the
 * same folder item, so polling resumes under the same ID.
 */
using Zentevik.GALNENIA.SpeechExec.Common;
using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings.SettingItems;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core.Extensions;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.DictController.DirectoryController.FileSystemMonitor;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition
{
    public class OfflineRecognitionFolderManager : IDictationSource
    {
        /// <summary>
        /// Set through GetDirectoryController in InitializeDictationPropertyControl; used to
        /// register and remove the watched folder by handle.
        /// </summary>
        private IDirectoryController m_dirController = null;
        private DictationPropertyControl m_dictPropController = null;
        /// <summary>
        /// Polling period passed to ConnectionStateHandler, so a missing or disconnected folder is
        /// checked every 3 seconds until it is reachable.
        /// </summary>
        private const long FOLDER_POLLING_INTERVAL_IN_MILISECONDS = 3000;
        /// <summary>
        /// Handle -1 with a null folder means nothing is registered; StartWatch and
        /// removeWatchedFolder test for this state.
        /// </summary>
        private WatchedFolderInfo m_watchedFolderInfo = null;
        /// <summary>
        /// The folder that StartWatch is waiting to register. It is cleared by StopWatch and after
        /// the connected event has handled it, and refilled from the registered folder on a
        /// disconnect.
        /// </summary>
        private FolderItem m_polledFolderBeforeWatching = null;

        #region IDictationSource Member
        public event Action<IDictationProperty> NewDictationArrived;
        #endregion

        #region Construction 
        public OfflineRecognitionFolderManager()
        {
            // Starts in the empty state so the first StartWatch passes its duplicate check.
            m_watchedFolderInfo = new WatchedFolderInfo(-1, null);
        }
        #endregion Construction 


        public void Initialize(string _sPropCfgFile)
        {
            Trace.Log("OfflineRecognitionFolderManager.initialize: " + _sPropCfgFile);
            var dictPropController = new DictationPropertyControl();

            try
            {
                // If this throws, the error is logged and rethrown before any controller is stored
                // or any event is subscribed.
                dictPropController.InitializeWithMasterDataPropertiesInjected(_sPropCfgFile);
                InitializeDictationPropertyControl(dictPropController);
            }
            catch(Exception e)
            {
                Trace.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// Can be called with a controller initialized elsewhere instead of through Initialize; it
        /// stores the controller, fetches the directory controller and subscribes the three
        /// handlers.
        /// </summary>
        protected void InitializeDictationPropertyControl(DictationPropertyControl dictPropController)
        {
            Trace.Log("OfflineRecognitionFolderManager.InitializeDictationPropertyControl");
            m_dictPropController = dictPropController;
            m_dictPropController.GetDirectoryController(ref m_dirController);
            
            m_dictPropController.NewDictationEvent += DictPropController_NewDictationEvent;
            m_dictPropController.DeletedDictationEvent += DictPropController_DeletedDictationEvent;
            m_dictPropController.ChangedStateDirectoryEvent += DictPropController_ChangedStateDirectoryEvent;
        }

        /// <summary>
        /// Stops polling and detaches the three handlers; passing false for
        /// deinitDictPropController leaves the controller itself initialized. A registered folder
        /// is not removed here, and errors are logged, not thrown.
        /// </summary>
        public void Deinitialize(bool deinitDictPropController = true)
        {
            Trace.LogEnter(nameof(OfflineRecognitionFolderManager), nameof(Deinitialize));
            try
            {
                StopConnectionStateHandler();

                var dictPropController = m_dictPropController;
                if (dictPropController != null)
                {
                    dictPropController.NewDictationEvent -= DictPropController_NewDictationEvent;
                    dictPropController.DeletedDictationEvent -= DictPropController_DeletedDictationEvent;
                    dictPropController.ChangedStateDirectoryEvent -= DictPropController_ChangedStateDirectoryEvent;
                    if (deinitDictPropController)
                    {
                        dictPropController.DeInitialize();
                    }
                }
            }
            catch (Exception oEx)
            {
                Trace.LogError(oEx);
            }
        }


        public void StartWatch(string directoryPath, out string directoryId, bool watchSubDirectories = false) 
        {
            Trace.LogEnter(nameof(OfflineRecognitionFolderManager), nameof(StartWatch));

            // Throws while a folder item is registered with the same path or with a valid handle,
            // so StopWatch or the reset on disconnect must come between two calls.
            if (null != m_watchedFolderInfo.Folder)
                if (m_watchedFolderInfo.Folder.Path == directoryPath || -1 != m_watchedFolderInfo.HandleID)
                    throw new Exception("StartWatch was called at 2 times without StopWatch, folderWatcher already exists");

            // When a disconnect is being recovered, m_polledFolderBeforeWatching is still set, so
            // its existing ID is reused. ExternalRecognitionListSource stores that ID for
            // StopWatch. Another path gets a folder item of its own.
            if(null == m_polledFolderBeforeWatching || m_polledFolderBeforeWatching.Path != directoryPath)
            {
                // A fresh GUID becomes the ID that the caller must later pass to StopWatch.
                directoryId = Guid.NewGuid().ToString();
                FolderItem folder = new FolderItem(directoryId, IDs.FolderType.GENERIC_FOLDER, directoryPath, "");
                // The recursion flag is kept on the folder item and later passed to both the scan
                // and AddDirectory.
                folder.ShowSubfolderContents = watchSubDirectories;
                m_polledFolderBeforeWatching = folder;
            }
            else
            {
                directoryId = m_polledFolderBeforeWatching.ID;
            }
            // Only polling starts here; registration happens in
            // ConnectionStateHandler_ConnectionStateEvent once the handler reports the path as
            // connected.
            StartConnectionStateHandler(directoryPath, FOLDER_POLLING_INTERVAL_IN_MILISECONDS);
        }

        public void StopWatch(string directoryId)
        {
            Trace.LogEnter(nameof(OfflineRecognitionFolderManager), nameof(StopWatch));

            // Polling is stopped and its handler detached before the pending folder is cleared and
            // any registered folder removed. removeWatchedFolder throws if directoryId does not
            // match the registered folder.
            StopConnectionStateHandler();
            m_polledFolderBeforeWatching = null;
            removeWatchedFolder(directoryId);
        }

        ConnectionStateHandler m_connectionStateHandler = null;

        void StartConnectionStateHandler(string directoryPath, long timerIntervalInMiliseconds)
        {
            Trace.LogEnter(nameof(OfflineRecognitionFolderManager), nameof(StartConnectionStateHandler));

            // The previous handler is stopped and detached before it is replaced.
            StopConnectionStateHandler();
            m_connectionStateHandler = new ConnectionStateHandler(directoryPath, timerIntervalInMiliseconds);
            m_connectionStateHandler.ConnectionStateEvent += ConnectionStateHandler_ConnectionStateEvent;
            m_connectionStateHandler.Start(false);
        }

        private void StopConnectionStateHandler()
        {
            Trace.LogEnter(nameof(OfflineRecognitionFolderManager), nameof(StopConnectionStateHandler));

            if (m_connectionStateHandler != null)
            {
                m_connectionStateHandler.Stop();
                // The handler is detached as well as stopped, so a stopped or replaced handler
                // cannot call back into this instance.
                m_connectionStateHandler.ConnectionStateEvent -= ConnectionStateHandler_ConnectionStateEvent;
            }
        }

        void ConnectionStateHandler_ConnectionStateEvent(bool IsConnected)
        {
            if (IsConnected)
            {
                try
                {
                    // Polling ends once the folder is reachable; after that, the directory
                    // controller reports changes and disconnects.
                    StopConnectionStateHandler();

                    var sw = Stopwatch.StartNew();
                    Trace.LogC("BEGIN addWatchedFolder", nameof(ConnectionStateHandler_ConnectionStateEvent));
                    // Registers the pending folder and returns the scan made while registering,
                    // which the rescan reuses instead of reading the folder a second time.
                    var folderInfo = addWatchedFolder(m_polledFolderBeforeWatching);
                    Trace.LogC($"END   addWatchedFolder: {sw.Elapsed}", nameof(ConnectionStateHandler_ConnectionStateEvent));
                    //continue to the rest no matter if it is rescan successful or not, because the scan will always be successful after adding the watchedFolderInfo
                    //then the FileSystemWatcher will start Initializing.
                    Trace.LogC($"BEGIN RescanDictationSource", nameof(ConnectionStateHandler_ConnectionStateEvent));
                    RescanDictationSource(folderInfo);
                    Trace.LogC($"END   RescanDictationSource", nameof(ConnectionStateHandler_ConnectionStateEvent));
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }
                finally
                {
                    // The pending folder is cleared even on failure, so the next StartWatch for
                    // this path gets a new ID.
                    m_polledFolderBeforeWatching = null;
                }

                return;
            }

            // Only the connected state is handled; a false value throws to the code that raised
            // the event.
            throw new Exception("IsConnected = false event is not expected. It should be only fired from EventWatcher");
        }

        /// <summary>
        /// When doesFolderExist is given, it replaces the existence check; the only call in this
        /// class leaves it null.
        /// </summary>
        private GetDictationPropertiesOfAllFilesResult addWatchedFolder(FolderItem folderItem, bool? doesFolderExist = null)
        {
            Trace.LogEnter(nameof(OfflineRecognitionFolderManager), nameof(addWatchedFolder));
            if (folderItem == null)
                return null;

            int dirHandle = -1;

            // The path is resolved, trimmed and lower-cased before registration; a blank result
            // registers nothing and returns null.
            string sLowerFolderPath = DirectoryHelper.resolvePath(folderItem.Path).Trim().ToLower();
            if (sLowerFolderPath == "")
                return null;


            GetDictationPropertiesOfAllFilesResult folderInfo = null;
            SimpleFileInfo[] infos = null;

            // For a missing or unreachable folder no scan is made, and AddDirectory still runs
            // with null file infos.
            if (doesFolderExist ?? DirectoryHelper.directoryExistsWithTimeout(sLowerFolderPath))
            {
                // Uses a cached scan that recurses only when the folder item asks for subfolders;
                // its file infos are handed to AddDirectory.
                folderInfo = GetDictationPropertiesOfAllFiles(folderItem.Path, true, folderItem.ShowSubfolderContents);
                infos = folderInfo?.FileInfos;
            }

            // The controller returns the new handle through dirHandle, and that value becomes the
            // registered handle.
            m_dirController.AddDirectory(ref dirHandle, sLowerFolderPath, folderItem.ShowSubfolderContents, infos);

            m_watchedFolderInfo.HandleID = dirHandle;
            m_watchedFolderInfo.Folder = folderItem;

            return folderInfo;
        }

        private void removeWatchedFolder(string sFolderID)
        {
            Trace.LogEnter(nameof(OfflineRecognitionFolderManager), nameof(removeWatchedFolder));

            // When nothing is registered it returns quietly, so a StopWatch before the connected
            // event only stops polling.
            if (-1 == m_watchedFolderInfo.HandleID)
                return;

            // The ID must match the registered folder item; otherwise this throws and the folder
            // stays registered.
            if (m_watchedFolderInfo.Folder.ID == sFolderID) 
            {
                m_dirController.RemoveDirectory(m_watchedFolderInfo.HandleID);
                m_watchedFolderInfo = new WatchedFolderInfo(-1, null);
            }
            else
            {
                throw new Exception("ExternalRecognitionListSource and OfflineRecognitionFolderManager has different watchedFolderID information");
            }
        }


        private void RescanDictationSource(GetDictationPropertiesOfAllFilesResult folderInfo)
        {
            Trace.LogEnter(nameof(OfflineRecognitionFolderManager), nameof(RescanDictationSource));

            IDictationProperty[] propInfos = null;
            try
            {
                Trace.LogC("  BEGIN m_dictPropController.GetDictationPropertiesOfAllFiles", nameof(RescanDictationSource));
                var sw = Stopwatch.StartNew();
                // Falls back to a fresh cached scan of the registered folder when no result was
                // passed, for example when addWatchedFolder found the folder missing.
                var callResult = folderInfo ?? m_dictPropController.GetDictationPropertiesOfAllFiles(
                    m_watchedFolderInfo.Folder.Path,
                    true, m_watchedFolderInfo.Folder.ShowSubfolderContents);
                propInfos = callResult?.DictationProperties;
                Trace.LogC($"  END  m_dictPropController.GetDictationPropertiesOfAllFiles{sw.Elapsed}", nameof(RescanDictationSource));
            }
            catch(Exception ex)
            {
                Trace.LogError(ex);
                return;
            }

            if (propInfos != null)
            {
                // Each dictation is reported even when its name is already listed, so a rescan
                // repeats earlier arrivals. The name is added so that later new-dictation events
                // for it are skipped.
                foreach (var pi in propInfos)
                {
                    if (!m_watchedFolderInfo.DictationsInFolder.Contains(pi.DictationFileName))
                    {
                        m_watchedFolderInfo.DictationsInFolder.Add(pi.DictationFileName);
                    }
                    OnNewDictationArrived(pi);
                }
            }
        }

        private GetDictationPropertiesOfAllFilesResult GetDictationPropertiesOfAllFiles(string sFolderPath, bool bUseCache, bool bRecursive)
        {
            return m_dictPropController.GetDictationPropertiesOfAllFiles(sFolderPath, bUseCache, bRecursive);
        }


        void DictPropController_NewDictationEvent(int iDirectoryHandle, IDictationProperty oProperties)
        {
            if (null == oProperties)
                return;

            Trace.LogDebug("OfflineRecognitionFolderManager.DictPropController_NewDictationEvent : " + oProperties.DictationFileName);

            innerNewDictationEvent(iDirectoryHandle, oProperties);
        }

        private void innerNewDictationEvent(int iDirectoryHandle, IDictationProperty oProperties)
        {
            // Names already reported are skipped, for example a second event for c:\in\a.dss after
            // the rescan listed it. List.Contains compares exactly, so names differing only in
            // case count as different.
            if (m_watchedFolderInfo.DictationsInFolder.Contains(oProperties.DictationFileName))
                return;

            m_watchedFolderInfo.DictationsInFolder.Add(oProperties.DictationFileName);
            OnNewDictationArrived(oProperties);
        }


        void DictPropController_DeletedDictationEvent(int iDirectoryHandle, string sSoundFilePath)
        {
            Trace.LogDebug("OfflineRecognitionFolderManager.DictPropController_DeletedDictationEvent : " + sSoundFilePath);

            // Removing the name lets a later new-dictation event for the same file be reported
            // again; the deleted path must match DictationFileName exactly.
            if (m_watchedFolderInfo.DictationsInFolder.Contains(sSoundFilePath))
                m_watchedFolderInfo.DictationsInFolder.Remove(sSoundFilePath);
        }

        void DictPropController_ChangedStateDirectoryEvent(int iDirectoryHandle, string sDirectoryPath, bool bConnected)
        {
            Trace.LogEnter("FolderDSManager", nameof(DictPropController_ChangedStateDirectoryEvent),
                "{0}, {1}, {2}", iDirectoryHandle, sDirectoryPath, bConnected);

            Trace.Log("DictPropController_ChangedStateDirectoryEvent:" + sDirectoryPath + " Connected:" + bConnected.ToString());

            // Only disconnects are handled here; reconnects come from ConnectionStateHandler, and
            // a true value throws below.
            if (!bConnected)
            {
                try
                {
                    // The names are forgotten so that the rescan after the reconnect rebuilds the
                    // list.
                    m_watchedFolderInfo.DictationsInFolder.Clear();
                    // The registered folder item, with its ID, becomes pending before it is
                    // removed.
                    m_polledFolderBeforeWatching = m_watchedFolderInfo.Folder;
                    removeWatchedFolder(m_watchedFolderInfo.Folder.ID);
                }
                catch (Exception e)
                {
                    Trace.LogError(e);
                }
                finally
                {
                    try
                    {
                        // Reset even when removal failed, because StartWatch throws while a folder
                        // with a valid handle is registered.
                        m_watchedFolderInfo = new WatchedFolderInfo(-1, null);
                        string directoryID;
                        // Restarts polling for the same folder item; the check below confirms that
                        // the ID held by the caller still matches.
                        StartWatch(m_polledFolderBeforeWatching.Path, out directoryID, m_polledFolderBeforeWatching.ShowSubfolderContents);
                        if (directoryID != m_polledFolderBeforeWatching.ID)
                            throw new Exception("Watched folder recieved a new directory ID. ExternalRecognitionListSource now has a different stored ID");
                    }
                    catch (Exception e)
                    {
                        Trace.LogError(e);
                        // Errors from restarting are rethrown to the code that raised the
                        // changed-state event.
                        throw;
                    }
                }
                return;
            }
            throw new Exception("Folder connected event should only occur in ConnectionStateHandler");
        }

        private void OnNewDictationArrived(IDictationProperty dictProp)
        {
            Trace.LogEnter(nameof(OfflineRecognitionFolderManager), nameof(OnNewDictationArrived));

            // Each subscriber is started separately with BeginInvoke, so handlers run on
            // thread-pool threads, do not block this caller and cannot stop one another. Failures
            // to start a handler are swallowed. ExternalRecognitionListCoordinator later marshals
            // onto its form's thread when needed.
            if ((null != NewDictationArrived))
                NewDictationArrived.GetInvocationList().ForEach(
                    d =>
                    {
                        try { ((Action<IDictationProperty>)d).BeginInvoke(dictProp, null, null); }
                        catch { }
                        return;
                    });
        }

        /// <summary>
        /// Holds the state of the single registered folder: the handle from AddDirectory, the
        /// folder item, and the dictation file names already reported from it.
        /// </summary>
        internal class WatchedFolderInfo
        {
            internal WatchedFolderInfo(int folderHandleID, FolderItem folderItem)
            {
                HandleID = folderHandleID;
                Folder = folderItem;
                DictationsInFolder = new List<string>();
            }

            public Int32 HandleID { get; set; }
            public FolderItem Folder { get; set; }
            /// <summary>
            /// A plain list, searched linearly by the event handlers and cleared on a disconnect.
            /// </summary>
            public List<string> DictationsInFolder { get; set; }
        }
    }
}
