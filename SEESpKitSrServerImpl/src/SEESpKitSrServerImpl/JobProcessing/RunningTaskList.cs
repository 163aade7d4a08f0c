/*
 * Thread-safe list of in-flight items with a fixed capacity. Every operation takes the same lock,
 * and GetList returns a copy, so callers can enumerate it without holding the lock.
 */
using System.Collections.Generic;

namespace SEESpKitSrServerImpl.JobProcessing
{
    /// <summary>
    /// Maintaining list of tasks to make sure C# task scheduler will not take more jobs than MaximumNumberOfTasks
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RunningTaskList<T>
    {
        private readonly object _taskListLock = new object();
        private readonly List<T> _taskList = new List<T>();

        public int MaximumNumberOfTasks { get; }

        public RunningTaskList(int maximumNumberOfTasks)
        {
            MaximumNumberOfTasks = maximumNumberOfTasks;
        }

        /// <summary>
        /// Add does not check capacity, so callers must test IsFull first to stay within
        /// MaximumNumberOfTasks.
        /// </summary>
        public void Add(T task)
        {
            lock (_taskListLock)
            {
                _taskList.Add(task);
            }
        }

        /// <summary>
        /// Removes the first equal element and returns false when there is none, for example when
        /// an item is removed twice.
        /// </summary>
        public bool Remove(T task)
        {
            lock (_taskListLock)
            {
                return _taskList.Remove(task);
            }
        }

        public List<T> GetList()
        {
            lock (_taskListLock)
            {
                return new List<T>(_taskList);
            }
        }

        public bool IsFull()
        {
            lock (_taskListLock)
            {
                // Uses >=, so with a capacity of 3 the list reports full at three items.
                return _taskList.Count >= MaximumNumberOfTasks;
            }
        }

        internal void Clear()
        {
            lock (_taskListLock)
            {
                _taskList.Clear();
            }
        }
    }
}
