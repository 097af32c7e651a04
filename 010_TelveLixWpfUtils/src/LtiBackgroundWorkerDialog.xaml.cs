using System.ComponentModel;
using System.Windows;

namespace TelveLix.WpfUtils
{
    /// <summary>
    /// Runs a worker while shown: ShowDialog starts it with its Argument, shows its progress (or a
    /// busy bar when it reports none) and returns when it completes. Cancel is offered only when
    /// the worker supports cancellation.
    /// </summary>
    public partial class LtiBackgroundWorkerDialog : Window
    {
        private readonly LtiBackgroundWorker m_worker;

        public LtiBackgroundWorkerDialog(Window owner, LtiBackgroundWorker worker, string title)
        {
            InitializeComponent();
            Owner = owner;
            Title = title;
            m_worker = worker;
            progressBar.IsIndeterminate = !worker.WorkerReportsProgress;
            buttonCancel.Visibility = worker.WorkerSupportsCancellation ? Visibility.Visible : Visibility.Collapsed;
            worker.ProgressChanged += (s, e) => progressBar.Value = e.ProgressPercentage;
            worker.RunWorkerCompleted += (s, e) => Close();
            Loaded += (s, e) => worker.RunWorkerAsync(worker.Argument);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            buttonCancel.IsEnabled = false;
            m_worker.Cancel();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The window stays until the work completes; closing it asks for a cancel instead.
            e.Cancel = m_worker.IsBusy;
            if (e.Cancel && m_worker.WorkerSupportsCancellation && buttonCancel.IsEnabled)
            {
                buttonCancel_Click(this, null);
            }
            base.OnClosing(e);
        }
    }
}
