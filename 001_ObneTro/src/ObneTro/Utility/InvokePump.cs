using System;
using System.Collections.Generic;
using System.Threading;

namespace ObneTro.Utility
{
    /// <summary>
    /// Queues actions from any thread and runs them on the thread that created the pump, each
    /// time Update is called there.
    /// </summary>
    public class InvokePump
    {
        private readonly List<Action> queue = new List<Action>();

        public int MainThreadId { get; } = Thread.CurrentThread.ManagedThreadId;

        public void BeginInvoke(Action action)
        {
            lock (queue)
            {
                queue.Add(action);
            }
        }

        /// <summary>
        /// Runs what was queued before this call; actions queued while running wait for the next
        /// Update.
        /// </summary>
        public void Update()
        {
            Action[] actions;
            lock (queue)
            {
                actions = queue.ToArray();
                queue.Clear();
            }
            foreach (Action action in actions)
            {
                action();
            }
        }
    }
}
