using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// Runs queued tasks on the thread pool with at most maxDegreeOfParallelism at once, in queue order.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Per thread, so inlining is allowed only on threads currently inside this scheduler's
        /// ProcessItems loop.
        /// </summary>
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;

        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;
        private int _delegatesQueuedOrRunning;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            }
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

        protected sealed override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                // The counter counts pool work items, not tasks. A new worker starts only while
                // fewer than the limit are running. Otherwise a running worker picks the task up
                // from the list.
                if (_delegatesQueuedOrRunning < _maxDegreeOfParallelism)
                {
                    ++_delegatesQueuedOrRunning;
                    // No execution context flows to the worker loop; each task still runs under
                    // the context it captured when created.
                    ThreadPool.UnsafeQueueUserWorkItem(_ => ProcessItems(), null);
                }
            }
        }

        private void ProcessItems()
        {
            _currentThreadIsProcessingItems = true;
            try
            {
                while (true)
                {
                    Task item;
                    lock (_tasks)
                    {
                        if (_tasks.Count == 0)
                        {
                            // Decremented under the same lock QueueTask checks, so a task queued
                            // right after this always gets a worker.
                            --_delegatesQueuedOrRunning;
                            break;
                        }
                        item = _tasks.First.Value;
                        _tasks.RemoveFirst();
                    }
                    // Runs outside the lock so other threads can queue and dequeue while the task
                    // runs.
                    TryExecuteTask(item);
                }
            }
            finally
            {
                _currentThreadIsProcessingItems = false;
            }
        }

        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!_currentThreadIsProcessingItems)
            {
                return false;
            }
            // A queued task must first be taken out of the list, or a worker could run it a second
            // time.
            if (taskWasPreviouslyQueued && !TryDequeue(task))
            {
                return false;
            }
            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (_tasks)
            {
                return _tasks.Remove(task);
            }
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
            {
                return _tasks.ToArray();
            }
        }
    }
}
