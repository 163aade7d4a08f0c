/*
 * Polls the shared list of running executor processes and settles each job that has finished or
 * timed out. ProcessItems walks the list backwards and kills processes that run past a timeout
 * derived from audio length. For exited processes it accepts a zero exit code, and for any other
 * code it rereads the real code from the job's JSON result file. On failure, the queue item is set
 * to waiting or failed depending on whether the error is transient, and the temp folder and
 * process handle are released. On success, finalization runs on a separate task that checks for
 * the result document, marks the item succeeded, cleans up and sends telemetry; both paths remove
 * the item from the shared RunningTaskList.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SpeechExec.Analytics;
using Zentevik.GALNENIA.SpeechExec.Common.Enums;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions;
using Zentevik.GALNENIA.SpeechExec.Core.Threading;
using Zentevik.GALNENIA.SpeechExec.Recognition.Common;
using static Zentevik.GALNENIA.SpeechExec.Trace;
using SEESpKitSrServerImpl.Helpers;
using SEESpKitSrServerImpl.JobProcessing;
using SEESpKitSrServerImpl.SRQueue;
using SEESpKitSrServerImpl.SRQueue.FileQueue;
using SEESRServerCommon.Server.Data;
using SEESRServerCommon.Server.Settings;
using SpeechExec.Recognition.Common.Enums;
using static SpeechExec.Analytics.SEETelemetryConstants;

namespace SEESpKitSrServerImpl.JobProcessing.Text
{
    internal class StartedJobProcessor : ProcessorBase
    {
        /// <summary>
        /// Expected in the job temp folder. If it is missing after a successful exit, the item is
        /// marked as a finalization failure.
        /// </summary>
        public const string ResultDocumentFileName = "RecognitionResult.rtf";
        /// <summary>
        /// Holds RealReturnValue, which is read only when the process exit code is non-zero.
        /// </summary>
        public const string JobExecutionResultsJsonFileName = "JobExecutionResults.json";

        private readonly RunningTaskList<SRQueueItem> m_TaskList;
        /// <summary>
        /// The caller's list, shared with it and mutated in place by ProcessItems.
        /// </summary>
        private List<SpKitExecutorProcessWrapper> m_speechKitExecutorProcesses;
        private readonly SpeechKitSettings m_ServerSettings;
        private readonly ITimeProvider m_TimeProvider;

        public StartedJobProcessor(RunningTaskList<SRQueueItem> taskList, List<SpKitExecutorProcessWrapper> speechKitExecutorProcesses, SpeechKitSettings serverSettings, ITimeProvider timeProvider, ISpeechKitFileRepository speechKitFileRepository) : base(speechKitFileRepository)
        {
            Precondition.RequireNotNull(speechKitExecutorProcesses, nameof(speechKitExecutorProcesses));
            Precondition.RequireNotNull(serverSettings, nameof(serverSettings));
            Precondition.RequireNotNull(timeProvider, nameof(timeProvider));
            Precondition.RequireNotNull(taskList, nameof(taskList));
            
            Precondition.RequireNotNull(speechKitFileRepository, nameof(speechKitFileRepository));

            m_TaskList = taskList;
            m_speechKitExecutorProcesses = speechKitExecutorProcesses;
            Precondition.RequireNotNull(speechKitExecutorProcesses, nameof(m_speechKitExecutorProcesses));
            m_ServerSettings = serverSettings;
            Precondition.RequireNotNull(serverSettings, nameof(m_ServerSettings));
            m_TimeProvider = timeProvider;
            Precondition.RequireNotNull(timeProvider, nameof(m_TimeProvider));
            Precondition.RequireNotNull(taskList, nameof(m_TaskList));

            Precondition.RequireNotNull(speechKitFileRepository, nameof(m_SpeechKitFileRepository));
        }

        /// <summary>
        /// Loops over all started jobs in the list, checks the state of the SEESpKitSRJobExecutor programs, completes jobs that have finished, cleans up struggling processes, etc.
        /// </summary>
        internal List<SpKitExecutorProcessWrapper> ProcessItems()
        {
            Precondition.RequireNotNull(m_speechKitExecutorProcesses, nameof(m_speechKitExecutorProcesses));
            // Enumerating backwards to be able to remove items from the same list during iteration
            for (var ind = m_speechKitExecutorProcesses.Count - 1; ind >= 0; ind--)
            {
                var executorWrapper = m_speechKitExecutorProcesses[ind];

                // Null entries are dropped so that the members of later entries can be read
                // without null checks.
                if (executorWrapper == null)
                {
                    m_speechKitExecutorProcesses.RemoveAt(ind);
                    continue;
                }

                if (this.ShouldKillProcess(executorWrapper))
                {
                    try
                    {
                        var killedProcess = executorWrapper.GetWrappedProcess();
                        // The id is captured before the kill so both log lines can report it.
                        var killedProcessId = killedProcess.Id;

                        $"Attempting to kill job due to timeout - AudioFilePath: {executorWrapper?.QueueItem?.OriginalAudioFilePath ?? "Unknown"}, ProcessID: {killedProcessId}".LogC();

                        KillProcessSafe(killedProcess);
                        // If the kill has not taken effect yet, the wrapper stays in the list, and
                        // the next ProcessItems call tries again because ShouldKillProcess is
                        // still true.
                        if (executorWrapper.HasExited == false)
                        {
                            continue;
                        }

                        $"Job killed due to timeout - AudioFilePath: {executorWrapper?.QueueItem?.OriginalAudioFilePath ?? "Unknown"}, ProcessID: {killedProcessId}".LogC();
                    }
                    catch (Exception ex)
                    {
                        "Failed to kill timed out process!".LogErrorC(ex);
                    }
                }
                else if (executorWrapper.HasExited == false)
                {
                    continue;
                }

                // Process is finished.

                // The process exitCode was wrong in Speech Kit 7, 8 and 9 beta, because the exit code could be overwritten
                // by mshtml.dll or webOC, or later by other Speech Kit binaries. Therefore, the Speech Kit start processes 
                // now write their exitcode to the function's job result file. The server should check if the exit code 
                // returned by the process is wrong, and if it is, get the exit code from the job result file.

                // Need to have a try/catch, since the nested if code could give exceptions.
                try
                {
                    // A zero exit code counts as success without reading the file. For a non-zero
                    // code the file's value decides, so exit code 5 with a file value of 0 still
                    // goes to success handling.
                    if (executorWrapper.ExitCode != 0)
                    {
                        var jobExitCode = this.ReadResultCodeFromFile(executorWrapper);
                        if (jobExitCode != 0)
                        {
                            HandleFailedExecutorProcess(executorWrapper, jobExitCode);
                            
                            // Failure handling has already released the item and the process, so
                            // the wrapper is removed right away and the loop skips the success
                            // path.
                            m_speechKitExecutorProcesses.RemoveAt(ind);
                            continue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    "Unexpected error in failure handling!".LogErrorC(ex);
                }

                // Success handling continues asynchronously, but the wrapper leaves the list now
                // so it is not handled a second time on the next pass.
                HandleSucceededExecutorProcess(executorWrapper, this.ReceiveAndFinalizeSuccessfulSRJob);
                m_speechKitExecutorProcesses.RemoveAt(ind);
            }

            // There are moments when AddProcess is done during the ProcessItems, so it is adviced to return the list again!
            return m_speechKitExecutorProcesses;
        }

        /// <summary>
        /// Returns the job file's RealReturnValue, or ProcessingError as an int when the file is
        /// missing, cannot be read or parsed, or contains a JSON null that deserializes to null.
        /// </summary>
        private int ReadResultCodeFromFile(SpKitExecutorProcessWrapper process)
        {
            LogEnterC();
            
            // Generic 'process' error
            var speechKitExitcode = (int)RejectionCode.ProcessingError;

            // Results are stored in the job execution results json file in the job folder.
            var jsonFileFullPath = Path.Combine(process.JobTempFolderPath, JobExecutionResultsJsonFileName);

            bool jobResultJsonFileExists = DirectoryHelper.CommonFastFileExists(jsonFileFullPath, FileExistsCheckMethod.TryCatch);
            $"Result file exists:{jobResultJsonFileExists} full file spec:{jsonFileFullPath}".LogC();

            if (jobResultJsonFileExists)
            {
                try
                {
                    var fileCotent = System.IO.File.ReadAllText(jsonFileFullPath);
                    var results = Newtonsoft.Json.JsonConvert.DeserializeObject<JobExecutionResultsJson>(fileCotent);
                    speechKitExitcode = results.RealReturnValue;
                }
                catch (Exception ex)
                {
                    $"Error when processing result code from job result file {jsonFileFullPath}".LogErrorC();
                    ex.LogErrorC();
                    // Generic 'process' error
                    speechKitExitcode = (int)RejectionCode.ProcessingError;
                }
            }
            else
            {
                // If for some reason the file is not found, the default process error is 'used'.
                speechKitExitcode = (int)RejectionCode.ProcessingError;
            }

            return speechKitExitcode;
        }

        /// <summary>
        /// Any exception from finalizeJobAction still passes through the finally, so the item
        /// leaves the task list and the process is killed and disposed in either case.
        /// </summary>
        private void HandleSucceededExecutorProcess(SpKitExecutorProcessWrapper executorWrapper, Action<SpKitExecutorProcessWrapper> finalizeJobAction)
        {
            LogEnterC();

            Precondition.RequireNotNull(executorWrapper);
            Precondition.RequireNotNull(finalizeJobAction);

            // Job completion runs in a separate task,
            // this will allow us to avoid any potential bottleneck with other jobs
            var taskHelper = new TaskHelper();
            var task = taskHelper.Create(() =>
            {
                try
                {
                    finalizeJobAction(executorWrapper);
                }
                finally
                {
                    // if finalization fails, then remove from list anyway to avoid timeout -> retry
                    m_TaskList.Remove(executorWrapper.QueueItem);
                    DisposeSuccededProcessReference(executorWrapper?.GetWrappedProcess());
                }
            });
            // The task is started without being awaited, so ProcessItems returns before
            // finalization ends.
            taskHelper.Start(task);
        }

        private void DisposeSuccededProcessReference(Process processToDispose)
        {
            // we use furst kill to make sure process handle is released
            this.KillAndDisposeProcessReference(processToDispose);
        }

        /// <summary>
        /// Any exception ends with the item marked ProcessingErrorCanNotFinalize, including a
        /// missing result document or the rethrow from TrySetQueueItemAsSucceeded.
        /// </summary>
        private void ReceiveAndFinalizeSuccessfulSRJob(SpKitExecutorProcessWrapper executorWrapper)
        {
            LogEnterC();

            var finishedQueueItem = executorWrapper.QueueItem;
            try
            {
                var resultDocumentFilePath = Path.Combine(executorWrapper.JobTempFolderPath, ResultDocumentFileName);
                if (!DirectoryHelper.CommonFastFileExists(resultDocumentFilePath, FileExistsCheckMethod.TryCatch))
                {
                    throw new FileNotFoundException("Recognition result document file not found: " + resultDocumentFilePath);
                }

                // The item is set to succeeded before logging and cleanup, so an error in those
                // later steps cannot undo the success state.
                this.TrySetQueueItemAsSucceeded(finishedQueueItem, m_TimeProvider.GetCurrentTimeUtc(), resultDocumentFilePath);

                var receivingData = new ReceivingData
                {
                    SRQueueItem = finishedQueueItem,
                    ProcessWrapper = executorWrapper,
                    MappedRejectionCode = RejectionCode.Ok,
                    RealExitCode = (int)RejectionCode.Ok,
                };

                this.LogReceivingInfo(receivingData);
                // Not awaited; deletion errors end up in the task's result rather than in this
                // method.
                SafeCleanupAsync(executorWrapper?.JobTempFolderPath);
                TrackTelemetryEventIfActive();
            }
            catch (Exception ex)
            {
                $"Unexpected exception when trying to finalize SR job: {finishedQueueItem?.ToString()}".LogError(ex);
                this.TrySetQueueItemAsFailed(finishedQueueItem, RejectionCode.ProcessingErrorCanNotFinalize);
            }
        }

        /// <summary>
        /// Logs only. Any error while building the message, such as reading ExitCode from a process
        /// that is still running, is swallowed so it cannot change the job outcome.
        /// </summary>
        private void LogReceivingInfo(ReceivingData receivingData)
        {
           LogEnterC();

            try
            {
                var success = receivingData.MappedRejectionCode == RejectionCode.Ok;
                // A success prints "---" banners and a failure prints "!!!", which makes failed
                // jobs easy to spot in the log.
                var banner = success ? "---" : "!!!";
                var successOrFail = success ? "SUCCESS" : "FAILED";
                var proc = receivingData.ProcessWrapper;

                ($"{Environment.NewLine}{banner} {successOrFail} process for {receivingData.SRQueueItem?.OriginalAudioFilePath}{Environment.NewLine}" +
                $"       ProcInfo:{Environment.NewLine}" +
                $"       ProcID:{proc?.GetWrappedProcess()?.Id}{Environment.NewLine}" +
                $"       HasExited:{proc?.GetWrappedProcess()?.HasExited}{Environment.NewLine}" +
                $"       ControlledExitCode:{receivingData.RealExitCode}{Environment.NewLine}" +
                $"       MappedExitCode:{receivingData.MappedRejectionCode}{Environment.NewLine}" +
                $"       ProcessExitCode:{proc?.GetWrappedProcess()?.ExitCode}{Environment.NewLine}" +
                $"       JobTempFolderPath:{proc?.JobTempFolderPath}{Environment.NewLine}" +
                $"{banner} {banner} {banner}").LogC();
            }
            catch(Exception ex)
            {
                ex.LogErrorC();
            }
        }

        /// <summary>
        /// Sends the success event only when telemetry is active, and any telemetry error is only
        /// logged.
        /// </summary>
        private void TrackTelemetryEventIfActive()
        {
            LogEnterC();

            try
            {
                if (SEETelemetry.IsActive)
                {
                    SEETelemetry.TrackEvent(SEETelemetryConstants.SEETelemetryEvent_SRServerJobFinishedSuccessfully,
                        ("SRJobType", "SpeechKit"));
                }
            }
            catch (Exception ex)
            {
                ex.LogError();
            }
        }

        /// <summary>
        /// The steps run in this order: log, set the item waiting or failed, remove it from the
        /// task list, then clean the temp folder, then kill and dispose the process. The nested
        /// finally blocks make the cleanup and the disposal run even if the steps before them
        /// throw.
        /// </summary>
        private void HandleFailedExecutorProcess(SpKitExecutorProcessWrapper executorWrapper, int exitCode)
        {
            LogEnterC();

            Precondition.RequireNotNull(executorWrapper);

            var mappedRejectionCode = exitCode.MapToCorrectRejectionCode();
            $"SpeechKit executor returned failure: {exitCode} , {mappedRejectionCode}".LogError();
            
            try
            {
                var receivingData = new ReceivingData
                {
                    SRQueueItem = executorWrapper?.QueueItem,
                    ProcessWrapper = executorWrapper,
                    MappedRejectionCode = mappedRejectionCode,
                    RealExitCode = exitCode,
                };
                this.LogReceivingInfo(receivingData);

                try
                {
                    // Transient errors leave the item waiting, while every other error marks it
                    // failed.
                    if (IsSRErrorTransient(mappedRejectionCode))
                    {
                        this.TrySetQueueItemAsWaiting(executorWrapper.QueueItem, mappedRejectionCode);
                    }
                    else
                    {
                        this.TrySetQueueItemAsFailed(executorWrapper.QueueItem, mappedRejectionCode);
                    }

                    m_TaskList.Remove(executorWrapper.QueueItem);
                }
                finally
                {
                    SafeCleanupAsync(executorWrapper?.JobTempFolderPath);
                }
            }
            finally
            {
                // we use kill to make sure process handle is released
                this.KillAndDisposeProcessReference(executorWrapper?.GetWrappedProcess());
            }
        }

        /// <summary>
        /// If classifying the code throws, the error is treated as not transient, so the item is
        /// failed instead of being set to waiting.
        /// </summary>
        private bool IsSRErrorTransient(RejectionCode exitCode)
        {
            LogEnterC($"{nameof(exitCode)}: {exitCode}");

            bool isTransient = false;
            try
            {
                isTransient = exitCode.IsSpeechKitErrorTransient();
            }
            catch (Exception ex)
            {
                ex.LogErrorC();
            }
            
            LogDebugCWithReturnValuePrefix(isTransient);

            return isTransient;
        }

        internal bool ShouldKillProcess(SpKitExecutorProcessWrapper executorWrapper)
        {
            LogEnterC($"JobTempFolderPath: {executorWrapper?.JobTempFolderPath}, OriginalAudioFilePath: {executorWrapper?.QueueItem?.OriginalAudioFilePath}");

            // All four conditions must hold, so a wrapper without a start time or job parameters
            // is never killed for a timeout. The null checks must stay ahead of IsTimedOut,
            // because it dereferences both values.
            var shouldKillProcess = !executorWrapper.HasExited
                && executorWrapper.ProcessStartTimeUtc != null
                && executorWrapper.JobJson != null
                && this.IsTimedOut(executorWrapper);

            LogDebugCWithReturnValuePrefix(shouldKillProcess);

            return shouldKillProcess;
        }

        internal bool IsTimedOut(SpKitExecutorProcessWrapper executorWrapper)
        {
            LogEnterC(executorWrapper?.QueueItem?.OriginalAudioFilePath ?? "");

            // AudioLengthInSeconds is based on the duration of the audio file reported by Windows.Media.Properties
            double expectedDurationForJob = executorWrapper.JobJson.AudioLengthInSeconds * (m_ServerSettings.AudioLengthBasedTimeoutFactor / 100d) + m_ServerSettings.ExtraTimeoutInSeconds;
            // Both values are UTC, so the subtraction gives true elapsed seconds since SetStarted.
            double elapsedDurationForJob = ((Precondition.RequireUtc(m_TimeProvider.GetCurrentTimeUtc()) - executorWrapper.ProcessStartTimeUtc.Value).TotalSeconds);

            // Strictly greater than, so a job exactly at the limit is not yet timed out.
            var isTimedOut = elapsedDurationForJob > expectedDurationForJob;
            LogDebugCWithReturnValuePrefix(isTimedOut);

            return isTimedOut;
        }

        /// <summary>
        /// Unlike the TrySet helpers in the base class, this one rethrows after logging.
        /// </summary>
        private void TrySetQueueItemAsSucceeded(SRQueueItem srQueueItem, DateTime finishDate, string resultDocumentFilePath)
        {
            LogEnterC($"{ srQueueItem?.OriginalAudioFilePath}, {finishDate}, { resultDocumentFilePath}");
            try
            {
                m_SpeechKitFileRepository.TrySetQueueItemAsSucceeded(srQueueItem, finishDate, resultDocumentFilePath);
            }
            catch (Exception ex)
            {
                ex.LogErrorC();
                // The caller then fails the item instead of reporting success.
                throw;
            }
        }
    }
}
