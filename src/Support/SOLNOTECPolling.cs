using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls onTimedout every interval on a background thread; one poll runs at a time.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        public Action<string> onConsole { get; set; } = null;
        public Action<string, Exception> onException { get; set; } = null;
        public Action onTimedout { get; set; } = null;

        public void Start(int seconds)
        {
            onConsole?.Invoke($"Polling.Start({seconds})");
            TimeSpan period = TimeSpan.FromSeconds(seconds);
            _Timer = new Timer(_ => poll(), null, period, period);
        }

        /// <summary>
        /// Polls at once on a background thread, not the caller's.
        /// </summary>
        public void PollNow()
        {
            ThreadPool.QueueUserWorkItem(_ => poll());
        }

        /// <summary>
        /// The round failed; the next interval tries again.
        /// </summary>
        public void Failed()
        {
            onConsole?.Invoke("Polling.Failed()");
        }

        public void Succeeded()
        {
            onConsole?.Invoke("Polling.Succeeded()");
        }

        public void Dispose()
        {
            _isDisposed = true;
            _Timer?.Dispose();
            _Timer = null;
        }

        private void poll()
        {
            lock (_Lock) {
                if(_isDisposed) {
                    return;
                }
                try {
                    onTimedout?.Invoke();
                } catch (Exception ex) {
                    onException?.Invoke("Polling.poll()", ex);
                }
            }
        }

        //  Data
        private readonly object _Lock = new object();
        private Timer _Timer = null;
        private volatile bool _isDisposed = false;
    }
}
