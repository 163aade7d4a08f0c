/*
 * Holds one executor process together with the queue item, temp folder and job parameters it runs
 * for, and records its UTC start time. StartedJobProcessor reads HasExited, ExitCode, JobJson and
 * ProcessStartTimeUtc from it to decide on timeouts and completion. Start launches the process.
 * SetStarted can succeed only once, because a second call fails its emptiness precondition on the
 * start time.
 */
using System;
using System.Diagnostics;
using Zentevik.GALNENIA.SpeechExec.Core.Extensions.Preconditions;
using static Zentevik.GALNENIA.SpeechExec.Trace;
using SEESpKitSrServerImpl.SRQueue;
using SEESRServerCommon.Server.Data;

namespace SEESpKitSrServerImpl.JobProcessing
{
    public class SpKitExecutorProcessWrapper
    {
        public SRQueueItem QueueItem { get; }

        private Process StartedExecutorProcess { get; set; }

        /// <summary>
        /// Null until SetStarted is called. A null value makes ShouldKillProcess skip the timeout
        /// check.
        /// </summary>
        public DateTime? ProcessStartTimeUtc { get; private set; }

        public string JobTempFolderPath { get; private set; }
        public SpeechKitSRJobParams JobJson { get; private set; }

        public SpKitExecutorProcessWrapper(SRQueueItem queueItem, Process startedProcess, string jobTempFolderPath, SpeechKitSRJobParams jobJson)
        {
            LogEnterC();

            QueueItem = Precondition.RequireNotNull(queueItem);
            StartedExecutorProcess = Precondition.RequireNotNull(startedProcess);
            JobTempFolderPath = Precondition.RequireNotNull(jobTempFolderPath);
            JobJson = Precondition.RequireNotNull(jobJson);
        }

        /// <summary>
        /// Requires that the start time is still unset and that the given value is non-empty and of
        /// UTC kind. RequireUtc returns the checked value, which is then stored.
        /// </summary>
        public void SetStarted(DateTime startedAtTime)
        {
            LogEnterC();
            Precondition.RequireEmpty(ProcessStartTimeUtc, nameof(ProcessStartTimeUtc));
            
            var paramName = nameof(startedAtTime);
            Precondition.RequireNonEmpty(startedAtTime, paramName);
            ProcessStartTimeUtc = Precondition.RequireUtc(startedAtTime, paramName);
            Precondition.RequireNonEmpty(ProcessStartTimeUtc.Value, nameof(ProcessStartTimeUtc));
        }

        public bool HasExited
        {
            get
            {
                LogEnterC();
                return StartedExecutorProcess.HasExited;
            }
        }

        /// <summary>
        /// Process.ExitCode throws while the process is still running, so callers check HasExited
        /// first.
        /// </summary>
        public int ExitCode
        {
            get
            {
                LogEnterC();
                return StartedExecutorProcess.ExitCode;
            }
        }

        internal Process GetWrappedProcess()
        {
            LogEnterC();
            return StartedExecutorProcess;
        }

        internal void Start()
        {
            LogEnterC();
            // Process.Start returns false when no new process resource was started, and that case
            // is turned into an exception here.
            if (StartedExecutorProcess.Start() == false)
            {
                throw new Exception("Couldn't start SEESpKitSRJobExecutor process");
            }
        }


    }
}
