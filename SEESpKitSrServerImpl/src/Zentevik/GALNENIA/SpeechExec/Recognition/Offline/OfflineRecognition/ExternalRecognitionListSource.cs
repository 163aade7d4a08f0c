/*
 * Filters dictation arrivals from an IDictationSource down to those under one configured folder,
 * and re-raises them as NewDictationArrived. SetDictationSourcePath drives the watch: it
 * normalizes the path, returns early when path and depth are unchanged, stops the watch recorded
 * in SourceID, then stores the new values and starts a watch whose returned ID becomes SourceID.
 * While no path is set, arrivals from the underlying source are dropped. Otherwise they are
 * checked against the configured subfolder depth and forwarded on the thread that raised them.
 * Errors on both paths are logged, not thrown.
 */
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Recognition.Offline.Interfaces;
using System;
using System.IO;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Offline.OfflineRecognition
{
    public class ExternalRecognitionListSource : IExternalRecognitionListSource
    {
        /// <summary>
        /// Supplies the arrivals and carries out StartWatch and StopWatch; its event is subscribed
        /// once in the constructor and is not detached in this class.
        /// </summary>
        private IDictationSource _dictationSource;
        private string _sourcePath;
        /// <summary>
        /// None accepts only the source folder itself, One adds folders directly below it, and All
        /// accepts any other folder; the value also decides whether StartWatch recurses.
        /// </summary>
        private FileSystemWatcherSubfolderHierarchyLevelsEnum _watchedSubfolderHierarchyLevels;
        public event Action<IDictationProperty> NewDictationArrived;

        public ExternalRecognitionListSource(IDictationSource dictationSource)
        {
            Trace.LogDebug("ExternalRecognitionListSource");
            this._dictationSource = dictationSource;
            this._dictationSource.NewDictationArrived += OnNewDictationArrived;
            // An empty path means not configured, and OnNewDictationArrived drops every arrival
            // until a path is set.
            this._sourcePath = "";
            this._watchedSubfolderHierarchyLevels = FileSystemWatcherSubfolderHierarchyLevelsEnum.None;
        }

        public void SetDictationSourcePath(string sourcePath, FileSystemWatcherSubfolderHierarchyLevelsEnum watchedSubfolderHierarchyLevels)
        {
            Trace.LogEnter(nameof(ExternalRecognitionListSource), nameof(SetDictationSourcePath));

            try
            {
                Trace.Log("sourcePath = '" + sourcePath + "', watchedSubfolderHierarchyLevels = '" + watchedSubfolderHierarchyLevels.ToString() + "'");
                // The trailing backslash is removed so that "C:\In\" and "C:\In" compare equal in
                // CheckNeedToSetDictationSourcePath; if this step throws, the raw path is used.
                sourcePath = GALNENIA.SpeechExec.Common.Utility.DirectoryHelper.removeExistingBackslashFromEnd(sourcePath);
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }

            if (!CheckNeedToSetDictationSourcePath(sourcePath, watchedSubfolderHierarchyLevels)) return;

            // Stopping first uses the old SourceID and _sourcePath, which StartNewWatcherIfNeeded
            // overwrites next; with the two calls swapped, the new watch would be stopped instead
            // of the old one.
            StopExistingWatcherIfNeeded();

            StartNewWatcherIfNeeded(sourcePath, watchedSubfolderHierarchyLevels);
        }

        private bool CheckNeedToSetDictationSourcePath(string sourcePath, FileSystemWatcherSubfolderHierarchyLevelsEnum watchedSubfolderHierarchyLevels)
        {
            Trace.LogEnter(nameof(ExternalRecognitionListSource), nameof(CheckNeedToSetDictationSourcePath));

            try
            {
                // The comparison ignores case, so a change only in letter case keeps the current
                // watch; an exception during the check counts as a change.
                if (string.Compare(this._sourcePath, sourcePath, true) == 0 && this._watchedSubfolderHierarchyLevels == watchedSubfolderHierarchyLevels)
                {
                    Trace.LogDebug("sourcePath and watchFirstLevelSubFolders are unchanged, skipping SetDictationSourcePath!");
                    Trace.LogDebug("_sourcePath = '" + this._sourcePath + "' sourcePath = '" + sourcePath + "'");
                    Trace.LogDebug($"_watchedSubfolderHierarchyLevels = '{this._watchedSubfolderHierarchyLevels}', watchedSubfolderHierarchyLevels = '{watchedSubfolderHierarchyLevels}'");
                    return false;
                }
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }

            return true;
        }

        private void StopExistingWatcherIfNeeded()
        {
            Trace.LogEnter(nameof(ExternalRecognitionListSource), nameof(StopExistingWatcherIfNeeded));

            try
            {
                // Skipped when no watch was started or the stored path is blank; after a blank
                // path is set, SourceID keeps its old value, but this guard prevents a second
                // StopWatch for it.
                if (!string.IsNullOrEmpty(SourceID) && !string.IsNullOrWhiteSpace(this._sourcePath))
                {
                    this._dictationSource.StopWatch(SourceID);
                }
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }
        }

        private void StartNewWatcherIfNeeded(string sourcePath, FileSystemWatcherSubfolderHierarchyLevelsEnum watchedSubfolderHierarchyLevels)
        {
            Trace.LogEnter(nameof(ExternalRecognitionListSource), nameof(StartNewWatcherIfNeeded));

            try
            {
                // Path and depth are stored before StartWatch is called; if StartWatch throws, the
                // path and ID are cleared, so a later call with the same values starts it again.
                _sourcePath = sourcePath;
                _watchedSubfolderHierarchyLevels = watchedSubfolderHierarchyLevels;

                // A blank path leaves the source unconfigured without starting a watch.
                if (!string.IsNullOrWhiteSpace(sourcePath))
                {
                    // One and All both map to a recursive watch; the single-level limit for One is
                    // enforced later, in IsDictationPathValid.
                    bool watchSubDirectories = watchedSubfolderHierarchyLevels != FileSystemWatcherSubfolderHierarchyLevelsEnum.None; // any level of recursion

                    this._dictationSource.StartWatch(_sourcePath, out string sourceId, watchSubDirectories);
                    SourceID = sourceId;
                }
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                _sourcePath = "";
                SourceID = null;
            }
        }

        private void OnNewDictationArrived(IDictationProperty dictProp)
        {
            Trace.LogDebug("OnNewDictationArrived", dictProp.DictationFileName);

            try
            {
                // If the Source is no set, then ignore this error
                if (SourcePath == null || string.IsNullOrEmpty(SourcePath.Trim()))
                {
                    Trace.LogDebug("ExternalRecognitionListSource.Source property is not set!");
                    return;
                }

                //check for valid folder
                if (!IsDictationPathValid(dictProp)) return;

                // Raised synchronously on the calling thread; an exception thrown by a subscriber
                // is caught and logged below.
                NewDictationArrived?.Invoke(dictProp);
            }
            catch (Exception oEx)
            {
                Trace.LogError(oEx);
            }
        }

        /// <summary>
        /// Check if the dictation arrived from valid hierarchy from source path.
        /// </summary>
        /// <param name="dictProp">The dictation to check.</param>
        /// <returns>True if the dictation lies in a watched folder level below the source path.</returns>
        private bool IsDictationPathValid(IDictationProperty dictProp)
        {
            Trace.LogDebug(nameof(ExternalRecognitionListSource), nameof(IsDictationPathValid));

            try
            {
                // Uses the folder of the sound file, or of the XML file when the dictation has no
                // sound file name. Both sides are lower-cased and the source loses trailing
                // slashes, so a source of "C:\In\" matches a file in "c:\in".
                var sourceFolderDictationIsFrom = Path.GetDirectoryName(string.IsNullOrEmpty(dictProp.DictationFileName) ? dictProp.XMLFileName : dictProp.DictationFileName).ToLower();
                var sourcePathLowerTrim = SourcePath.ToLower().Trim().TrimEnd(new char[] { '/', '\\' });

                if (sourceFolderDictationIsFrom != sourcePathLowerTrim)
                {
                    //ALL hierarchy levels
                    if (FileSystemWatcherSubfolderHierarchyLevelsEnum.All == _watchedSubfolderHierarchyLevels) return true;     // any level of recursion

                    //We do support only 2 levels at the moment.
                    if (FileSystemWatcherSubfolderHierarchyLevelsEnum.One == _watchedSubfolderHierarchyLevels)
                    {
                        // For One with source c:\in, a file in c:\in\sub has parent c:\in and
                        // passes, while one in c:\in\sub\deep has parent c:\in\sub and fails;
                        // DirectoryInfo turns both paths into full form before they are compared.
                        var source = new DirectoryInfo(sourceFolderDictationIsFrom);
                        var destination = new DirectoryInfo(sourcePathLowerTrim);
                        return source.Parent.FullName == destination.FullName;
                    }

                    // None rejects every dictation outside the source folder itself.
                    return false;
                }

                return true;
            }
            catch (Exception oEx)
            {
                Trace.LogError(oEx);
                // Any failure while checking, such as a folder with no parent, rejects the
                // dictation instead of forwarding it.
                return false;
            }
        }
        /// <summary>
        /// Reads and writes the same field as _sourcePath; the setter is not used in this class.
        /// </summary>
        public string SourcePath { get { return _sourcePath; } private set { _sourcePath = value; } }
        /// <summary>
        /// Holds the ID returned by StartWatch, which is passed back to StopWatch; it is set to
        /// null after a failed start.
        /// </summary>
        public string SourceID { get; set; }
    }
}
