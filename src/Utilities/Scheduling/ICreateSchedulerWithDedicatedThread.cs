using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;

namespace DeepL.Utilities.Scheduling
{
    public interface ICreateSchedulerWithDedicatedThread
    {
        IScheduler CreateSchedulerWithDedicatedThread(string name, ThreadPriority priority, bool enableTimer);
    }

    /// <summary>
    /// Runs everything on one named background thread. Rx's event loop serves timers as well, so
    /// enableTimer needs no work of its own.
    /// </summary>
    public sealed class DedicatedThreadSchedulerFactory : ICreateSchedulerWithDedicatedThread
    {
        public IScheduler CreateSchedulerWithDedicatedThread(string name, ThreadPriority priority, bool enableTimer) =>
            new EventLoopScheduler(start => new Thread(start) { Name = name, Priority = priority, IsBackground = true });
    }

    public static class SchedulerExtensions
    {
        /// <summary>
        /// Starts the action on the scheduler and returns without waiting for its task. Code after
        /// its first await goes on where the awaited call completes.
        /// </summary>
        public static IDisposable ScheduleAsync(this IScheduler scheduler, Func<Task> action) =>
            scheduler.Schedule(() => action());
    }
}
