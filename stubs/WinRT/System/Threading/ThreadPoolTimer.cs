// Stand-in for Windows.System.Threading.ThreadPoolTimer on System.Threading.Timer: the handler runs
// on a thread-pool thread, once after the delay or at every period until the timer is cancelled.
using System;
using System.Threading;

namespace Windows.System.Threading
{
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

    public sealed class ThreadPoolTimer
    {
        private readonly Timer timer;

        private ThreadPoolTimer(TimerElapsedHandler handler, TimeSpan delay, TimeSpan period)
        {
            timer = new Timer(state => handler(this));
            timer.Change(delay, period);
        }

        public static ThreadPoolTimer CreateTimer(TimerElapsedHandler handler, TimeSpan delay)
        {
            return new ThreadPoolTimer(handler, delay, Timeout.InfiniteTimeSpan);
        }

        public static ThreadPoolTimer CreatePeriodicTimer(TimerElapsedHandler handler, TimeSpan period)
        {
            return new ThreadPoolTimer(handler, period, period);
        }

        public void Cancel()
        {
            timer.Dispose();
        }
    }
}
