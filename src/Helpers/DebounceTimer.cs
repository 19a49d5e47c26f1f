using System;
using System.Windows.Threading;

namespace UValueCalculator.Helpers
{
    /// <summary>
    /// Runs the last requested action once, on the UI thread, after the given quiet period.
    /// </summary>
    public class DebounceTimer
    {
        private readonly DispatcherTimer _timer;
        private Action _pending;
        private bool _running;

        public DebounceTimer(int milliseconds)
        {
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            _timer.Tick += (s, e) => Flush();
        }

        /// <summary>
        /// Keeps the last action and restarts the wait. A call made while the debounced action
        /// itself runs is ignored, since the calculation raises change notifications of its own.
        /// </summary>
        public void Debounce(Action action)
        {
            if (_running) return;
            _pending = action;
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Stops the wait and runs the pending action now, if there is one.
        /// </summary>
        public void Flush()
        {
            _timer.Stop();
            var action = _pending;
            _pending = null;
            if (action == null) return;
            _running = true;
            try { action(); }
            finally { _running = false; }
        }
    }
}
