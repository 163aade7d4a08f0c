/*
 * Plain data holder that groups a finished job's queue item, executor wrapper, mapped rejection
 * code and raw exit code, so StartedJobProcessor can log them in one place.
 */
using Zentevik.GALNENIA.SpeechExec.Recognition.Common;
using SEESpKitSrServerImpl.SRQueue;
using SpeechExec.Recognition.Common.Enums;

namespace SEESpKitSrServerImpl.JobProcessing
{
    public class ReceivingData
    {
        public SRQueueItem SRQueueItem { get; set; }
        public SpKitExecutorProcessWrapper ProcessWrapper { get; set; }
        public RejectionCode MappedRejectionCode { get; set; }
        public int RealExitCode { get; set; }
    }
}
