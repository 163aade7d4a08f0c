using System;
using System.Diagnostics;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Common
{
    /// <summary>
    /// Kills and releases executor processes.
    /// </summary>
    public class ProcessHelper
    {
        /// <summary>
        /// The process ID as text, or null when there is no process or it was never started.
        /// </summary>
        public static string GetProcessIdAsStringSafe(Process process)
        {
            try
            {
                return process?.Id.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void DisposeProcessReference(Process process)
        {
            process?.Dispose();
        }

        /// <summary>
        /// Kills the process if it is still running and waits up to waitMs for it to exit; throws
        /// when it is still running after that, or when the kill itself fails.
        /// </summary>
        public void KillProcess(Process process, int waitMs)
        {
            if (process == null || process.HasExited)
            {
                return;
            }

            process.Kill();

            if (!process.WaitForExit(waitMs))
            {
                throw new TimeoutException($"Process {GetProcessIdAsStringSafe(process)} did not exit within {waitMs} ms after kill");
            }
        }
    }
}
