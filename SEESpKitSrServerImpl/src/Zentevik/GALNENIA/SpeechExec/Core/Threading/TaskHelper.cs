using System;
using System.Threading.Tasks;

namespace Zentevik.GALNENIA.SpeechExec.Core.Threading
{
    /// <summary>
    /// Creates tasks unstarted so the caller decides when they run; Start queues them on the
    /// thread pool.
    /// </summary>
    public class TaskHelper
    {
        public Task Create(Action action)
        {
            return new Task(action);
        }

        public void Start(Task task)
        {
            task.Start(TaskScheduler.Default);
        }
    }
}
