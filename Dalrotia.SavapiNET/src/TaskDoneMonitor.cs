/*
 * Counts outstanding tasks under one lock and lets threads block in Join until the count returns
 * to zero.
 */
using System;
using System.Threading;

namespace Dalrotia.SavapiNET
{
    public class TaskDoneMonitor
    {
        private int unfinishedTasks;

        private object lockTasks = new object();

        public void AddTask()
        {
            lock (lockTasks)
            {
                unfinishedTasks++;
            }
        }

        public void TaskDone()
        {
            lock (lockTasks)
            {
                // Throws without changing the count when it would drop below zero: after two
                // AddTask calls, two TaskDone calls reach 0 and wake the waiters, and a third
                // throws.
                int unfinished = unfinishedTasks - 1;

                if (unfinished < 0)
                {
                    throw new Exception("Task's negative count");
                }

                if (unfinished == 0)
                {
                    Monitor.PulseAll(lockTasks);
                }

                unfinishedTasks = unfinished;
            }
        }

        public void Join()
        {
            lock (lockTasks)
            {
                // Rechecked after each wake-up; a Join made when the count is 0 returns at once.
                while (unfinishedTasks > 0)
                {
                    Monitor.Wait(lockTasks);
                }
            }
        }
    }
}
