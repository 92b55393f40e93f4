using System;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrevel.Logging;

namespace Calrevel.ThreadWrapper
{
    /// <summary>
    /// Encapsulation of the active object pattern to allow safe asynchronous
    /// queueing and execution of tasks.
    /// </summary>
    public class ActiveObject
    {
        /// <summary>
        /// A single lock guards both queues and is the monitor the worker waits on.
        /// </summary>
        private readonly object sync = new object();

        private Queue<CommandObject> jobQueue;
        private Queue<CommandObject> priorityJobQueue;
        private Thread threadWorker;
        private TraceQueue traceQueue;

        /// <summary>
        /// Command Result container.
        /// This allows derived types to pass data and form an inheritance tree
        /// back to the internal thread.  Derived types and Commands are closely
        /// linked so new commands must also construct new command response objects.
        /// </summary>
        public class CommandResult
        {
            /// <summary>
            /// Determines the command was at least attempted to be excuted.
            /// </summary>
            public bool Success { get; set; }
        }

        /// <summary>
        /// Command Object contains a Task Completion Source so that the async/await pattern
        /// in .NET will work with this active object pattern.
        /// </summary>
        public class CommandObject
        {
            public TaskCompletionSource<CommandResult> tcs;
            public Func<CommandResult> func;
            public DateTime executionTime;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is running active object.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is running active object; otherwise, <c>false</c>.
        /// </value>
        protected bool IsRunningActiveObject { get; set; }

        /// <summary>
        /// Starts up the active object.
        /// Inherited classes should call this during their Open call.
        /// </summary>
        /// <param name="workerName">
        /// Workerthread name
        /// </param>
        /// <returns>True</returns>
        protected bool StartupActiveObject(string workerName)
        {
            // Stops any worker left from an earlier start and fails its waiting jobs, so each
            // start begins with one thread and empty queues. On the first call
            // IsRunningActiveObject is still false, so the null job is refused before the queues
            // are touched.
            ShutdownActiveObject();

            IsRunningActiveObject = true;

            traceQueue = new TraceQueue("ActiveObject");

            jobQueue = new Queue<CommandObject>();
            priorityJobQueue = new Queue<CommandObject>();

            // One dedicated thread runs all jobs in turn, so jobs never run alongside each other.
            threadWorker = new Thread(() => Run());
            threadWorker.Name = workerName;
            threadWorker.Start();

            return true;
        }

        /// <summary>
        /// Completes every waiting job with a failed result and then empties the queue. Callers
        /// should only run this once the worker has stopped touching the queue.
        /// </summary>
        private void ClearQueue(Queue<CommandObject> q)
        {
            foreach (var cmd in q)
            {
                // Null entries come from the wakeup job that shutdown queues, and they have
                // nothing to answer.
                if (cmd != null && cmd.tcs != null)
                {
                    cmd.tcs.SetResult(new CommandResult { Success = false });
                }
            }
            q.Clear();
        }

        /// <summary>
        /// Inherited classes need to call this on their closing event.
        /// This will perform all critical clean up.
        /// </summary>
        protected void ShutdownActiveObject()
        {
            // Help auto unlock the queue
            Enqueue(null);

            // Shut down the thread loop
            IsRunningActiveObject = false;

            // Wait for the thread give it time to wind down
            if (threadWorker != null) threadWorker.Join(10000);
            // A worker still busy after the wait sees that it is no longer threadWorker and ends
            // once its job returns.
            threadWorker = null;

            // The worker thread is closed so the queue should be idle
            if (priorityJobQueue != null) ClearQueue(priorityJobQueue);
            // Priority jobs are answered before normal ones. Every job still waiting gets Success
            // = false rather than being left unanswered.
            if (jobQueue != null) ClearQueue(jobQueue);
        }

        /// <summary>
        /// Performs an asyncronous task on this thread.
        /// </summary>
        /// <param name="func">Task to be executed.</param>
        /// <param name="failedResult">Returned response in case of an error.</param>
        /// <returns>
        /// Task with Command Result
        /// </returns>
        public Task<CommandResult> RunTask(Func<CommandResult> func, CommandResult failedResult)
        {
            CommandObject cmd = new CommandObject();
            cmd.func = func;
            cmd.tcs = new TaskCompletionSource<CommandResult>();
            // A refused job never reaches the worker, so the caller's own failedResult is returned
            // instead. This happens when the object was never started or has been shut down.
            if(!Enqueue(cmd))
            {
                cmd.tcs.SetResult(failedResult);
            }
            return cmd.tcs.Task;
        }

        /// <summary>
        /// Performs an asyncronous task on this thread.
        /// </summary>
        /// <param name="func">Task to be executed.</param>
        /// <param name="failedResult">Returned response in case of an error.</param>
        /// <returns>
        /// Task with Command Result
        /// </returns>
        public Task<CommandResult> RunPriorityTask(Func<CommandResult> func, CommandResult failedResult)
        {
            CommandObject cmd = new CommandObject();
            cmd.func = func;
            cmd.tcs = new TaskCompletionSource<CommandResult>();
            // Same as RunTask, but the job goes ahead of all queued normal jobs.
            if (!PriorityEnqueue(cmd))
            {
                cmd.tcs.SetResult(failedResult);
            }
            return cmd.tcs.Task;
        }

        /// <summary>
        /// Worker loop, which runs until IsRunningActiveObject becomes false or a restart has put
        /// another worker in its place, so a worker whose job outlasted the shutdown join never
        /// runs beside its successor.
        /// </summary>
        private void Run()
        {
            TaskCompletionSource<CommandResult> currentTcs = null;
            while (IsRunningActiveObject && threadWorker == Thread.CurrentThread)
            {
                try
                {
                    //Wait for work. If the priority or normal queues do not have work
                    // then yield.
                    CommandObject cmd = null;
                    lock (sync)
                    {
                        // Rechecking inside the loop covers wakeups with nothing queued. The 10000
                        // ms timeout makes the thread look at IsRunningActiveObject again even
                        // when no pulse arrives. Priority jobs are always taken before normal
                        // ones, so a steady stream of priority work can hold normal jobs back.
                        while (IsRunningActiveObject && priorityJobQueue.Count == 0 && jobQueue.Count == 0)
                            Monitor.Wait(sync, 10000);
                        // work is available in queues.
                        if (priorityJobQueue.Count > 0)
                            cmd = priorityJobQueue.Dequeue();
                        else if (jobQueue.Count > 0)
                            cmd = jobQueue.Dequeue();
                    }

                    // The null job queued by ShutdownActiveObject ends up here and is dropped. It
                    // serves only to wake the waiting thread.
                    if (cmd != null)
                    {
                        //Pop next action and call it.
                        currentTcs = cmd.tcs;
                        // The func runs outside the lock, so callers can keep queueing while a job
                        // executes. Its return value becomes the caller's awaited result.
                        cmd.tcs.SetResult(cmd.func());
                    }
                }
                catch (Exception ex)
                {
                    traceQueue.Error(ex.ToString());
                    // Hands the exception to the caller whose job was running, besides logging it.
                    currentTcs.SetException(ex);
                }
            }
        }

        /// <summary>
        /// Enqueue the specified cmd.
        /// </summary>
        protected bool Enqueue(CommandObject cmd)
        {
            bool result = false;
            lock (sync)
            {
                // Checked under the lock so that no job can be added once shutdown has cleared
                // IsRunningActiveObject.
                if (!IsRunningActiveObject)
                {
                    return false;
                }

                // Simply add it to the job queue
                jobQueue.Enqueue(cmd);

                // Tell performer thread to do trigger take work
                Monitor.PulseAll(sync);

                result = IsRunningActiveObject;
            }

            return result;
        }

        /// <summary>
        /// Enqueue the specified cmd into priority queue.
        /// </summary>
        protected bool PriorityEnqueue(CommandObject cmd)
        {
            bool result = false;
            lock (sync)
            {
                if (!IsRunningActiveObject)
                {
                    return false;
                }

                // Simply add it to the job queue
                priorityJobQueue.Enqueue(cmd);

                // Tell performer thread to do trigger take work
                Monitor.PulseAll(sync);

                result = IsRunningActiveObject;
            }

            return result;
        }
    }
}
