using System;
using System.ComponentModel;

namespace TelveLix.WpfUtils
{
    /// <summary>
    /// A BackgroundWorker that keeps its argument and, once completed, its outcome. A cancel
    /// requested while the work runs counts as Cancelled even when the work did not set e.Cancel.
    /// </summary>
    public class LtiBackgroundWorker : BackgroundWorker
    {
        private readonly Action m_cancel;

        public LtiBackgroundWorker()
        {
        }

        /// <param name="cancel">Called by Cancel before CancelAsync, to interrupt the work.</param>
        public LtiBackgroundWorker(Action cancel)
        {
            m_cancel = cancel;
        }

        /// <summary>Passed to DoWork as e.Argument.</summary>
        public object Argument { get; set; }

        public Exception Error { get; private set; }

        public bool Cancelled { get; private set; }

        public object Result { get; private set; }

        public void Cancel()
        {
            if (m_cancel != null)
            {
                m_cancel();
            }
            CancelAsync();
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            base.OnDoWork(e);
            Result = e.Result;
            e.Cancel |= CancellationPending;
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            Error = e.Error;
            Cancelled = e.Cancelled;
            base.OnRunWorkerCompleted(e);
        }
    }
}
