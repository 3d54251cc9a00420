// Stand-in for the background worker library Awesome.Worker: a timer that runs DoWork at an interval.
using System;
using System.Threading;

namespace Awesome.Worker
{
    public abstract class Worker(TimeSpan interval) : IDisposable
    {
        private Timer? _timer;

        public void Start() => _timer = new Timer(_ => RunOnce(), null, interval, interval);

        /// <summary>
        /// One pass; an exception is caught so that the timer goes on.
        /// </summary>
        public void RunOnce()
        {
            try
            {
                DoWork();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }

        protected abstract void DoWork();

        public void Dispose() => _timer?.Dispose();
    }
}
