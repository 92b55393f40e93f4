/*
 * Tests ActiveObject through a Worker subclass that starts its thread in the constructor under the
 * name it is given. Tasks run in the order they were queued, on that named thread. Priority tasks
 * overtake tasks that are already waiting. Shutdown completes tasks that are still queued with the
 * default result the caller supplied, and later tasks get that default without running. A restart
 * during a long job leaves one worker, and a task that throws faults only itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calrevel.ThreadWrapper;
using Xunit;

namespace Calrevel.Tests
{
    public class ActiveObjectTests
    {
        /// <summary>Starts and stops the active object the way IgmpListener and SerialPortListener do.</summary>
        class Worker : ActiveObject
        {
            public Worker() { StartupActiveObject("worker"); }
            public void Shutdown() { ShutdownActiveObject(); }
            public void Restart(string name) { StartupActiveObject(name); }
        }

        class Value : ActiveObject.CommandResult
        {
            public string Text;
        }

        /// <summary>
        /// This is the default result given to each RunTask call. A task that never runs completes
        /// with this object, whose Success is false.
        /// </summary>
        static readonly ActiveObject.CommandResult Failed = new ActiveObject.CommandResult { Success = false };

        [Fact]
        public void TasksRunInOrderOnTheWorkerThread()
        {
            var worker = new Worker();
            try
            {
                var tasks = new List<Task<ActiveObject.CommandResult>>();
                for (int i = 0; i < 5; i++)
                {
                    // The loop variable of a for statement is shared across iterations, so each
                    // lambda captures its own copy; without it, every task would see 5.
                    int n = i;
                    tasks.Add(worker.RunTask(() => new Value { Success = true, Text = n + ":" + Thread.CurrentThread.Name }, Failed));
                }
                Task.WaitAll(tasks.ToArray(), 5000);
                for (int i = 0; i < 5; i++)
                    Assert.Equal(i + ":worker", ((Value)tasks[i].Result).Text);
            }
            finally { worker.Shutdown(); }
        }

        [Fact]
        public void PriorityTasksOvertakeWaitingTasksAndShutdownFailsTheRest()
        {
            var worker = new Worker();
            var gate = new ManualResetEventSlim();
            var order = new List<string>();
            // The blocker holds the worker, so normal and priority both wait in the queue.
            // Priority is queued after normal but must run first.
            var blocker = worker.RunTask(() => { gate.Wait(5000); return new ActiveObject.CommandResult { Success = true }; }, Failed);
            var normal = worker.RunTask(() => { order.Add("normal"); return new ActiveObject.CommandResult { Success = true }; }, Failed);
            var priority = worker.RunPriorityTask(() => { order.Add("priority"); return new ActiveObject.CommandResult { Success = true }; }, Failed);
            gate.Set();
            Task.WaitAll(new Task[] { blocker, normal, priority }, 5000);
            Assert.Equal(new[] { "priority", "normal" }, order);

            var stuck = new ManualResetEventSlim();
            worker.RunTask(() => { stuck.Wait(300); return new ActiveObject.CommandResult { Success = true }; }, Failed);
            var pending = worker.RunTask(() => new ActiveObject.CommandResult { Success = true }, Failed);
            // The pause lets the stuck task start, so pending is still queued when Shutdown runs.
            // Shutdown returns with pending already complete and carrying the Failed default.
            Thread.Sleep(100);
            worker.Shutdown();
            Assert.True(pending.IsCompleted);
            Assert.False(pending.Result.Success);

            // After shutdown, both RunTask and RunPriorityTask return the very default object they
            // were given, without running the delegate.
            var mine = new ActiveObject.CommandResult();
            Assert.Same(mine, worker.RunTask(() => new ActiveObject.CommandResult { Success = true }, mine).Result);
            Assert.Same(mine, worker.RunPriorityTask(() => new ActiveObject.CommandResult { Success = true }, mine).Result);
        }

        [Fact]
        public void RestartDuringAJobLongerThanTheShutdownWaitLeavesOneWorker()
        {
            var worker = new Worker();
            var oldJob = new ManualResetEventSlim();
            var newJob = new ManualResetEventSlim();
            try
            {
                // The old job blocks for up to 30 s, so Restart is called while the first thread
                // is still busy.
                worker.RunTask(() => { oldJob.Wait(30000); return new ActiveObject.CommandResult { Success = true }; }, Failed);
                Thread.Sleep(100);
                worker.Restart("second");
                worker.RunTask(() => { newJob.Wait(5000); return new ActiveObject.CommandResult { Success = true }; }, Failed);
                oldJob.Set();
                Thread.Sleep(200);
                // The next task is queued while the new job holds the "second" thread. If the old
                // thread still took work after oldJob was released, this task would report
                // "worker" instead.
                var next = worker.RunTask(() => new Value { Success = true, Text = Thread.CurrentThread.Name }, Failed);
                Thread.Sleep(200);
                newJob.Set();
                Assert.True(next.Wait(5000));
                Assert.Equal("second", ((Value)next.Result).Text);
            }
            finally
            {
                oldJob.Set();
                newJob.Set();
                worker.Shutdown();
            }
        }

        [Fact]
        public void ExceptionInATaskFaultsThatTask()
        {
            NLogCapture.Start();
            var worker = new Worker();
            try
            {
                var task = worker.RunTask(() => { throw new InvalidOperationException("task failed"); }, Failed);
                // Wait rethrows the task's exception wrapped in an AggregateException. The
                // following assert shows that the worker keeps running tasks afterwards.
                var ex = Assert.Throws<AggregateException>(() => task.Wait(5000));
                Assert.Equal("task failed", ex.InnerException.Message);
                Assert.True(worker.RunTask(() => new ActiveObject.CommandResult { Success = true }, Failed).Result.Success);
            }
            finally { worker.Shutdown(); }
        }
    }
}
