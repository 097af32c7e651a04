using System;
using System.Threading;
using System.Threading.Tasks;
using TelveLix.WpfUtils;
using Xunit;

namespace GeoViewer.Tests
{
    public class WpfUtilsTests
    {
        // Starts the worker as LtiBackgroundWorkerDialog does (RunWorkerAsync(Argument)), from a
        // thread without a synchronization context, and waits for it to complete.
        private static void Run(LtiBackgroundWorker bw)
        {
            var done = new ManualResetEventSlim();
            bw.RunWorkerCompleted += (s, e) => done.Set();
            Task.Run(() => bw.RunWorkerAsync(bw.Argument)).Wait();
            Assert.True(done.Wait(10000));
        }

        [Fact]
        public void OpenLayerWorkGetsArgumentAndReportsErrorTextAsResult()
        {
            // As CommandHandlers' open jobs: the argument goes in, a failure comes back as text.
            var bw = new LtiBackgroundWorker { Argument = "a.tif" };
            bw.DoWork += (s, e) => e.Result = "cannot open " + e.Argument;
            Run(bw);
            Assert.Null(bw.Error);
            Assert.False(bw.Cancelled);
            Assert.Equal("cannot open a.tif", bw.Result);
        }

        [Fact]
        public void ExceptionInWorkBecomesError()
        {
            var bw = new LtiBackgroundWorker();
            bw.DoWork += (s, e) => throw new InvalidOperationException("boom");
            Run(bw);
            Assert.IsType<InvalidOperationException>(bw.Error);
            Assert.False(bw.Cancelled);
            Assert.Null(bw.Result);
        }

        [Fact]
        public void CancelInterruptsExportAndCountsAsCancelled()
        {
            // As doExport: the cancel action interrupts the work, which then ends on its own
            // without setting e.Cancel; the worker must still report Cancelled.
            bool interrupted = false;
            var bw = new LtiBackgroundWorker(() => interrupted = true) { WorkerSupportsCancellation = true };
            bw.DoWork += (s, e) => { bw.Cancel(); e.Result = interrupted ? "interrupted" : null; };
            Run(bw);
            Assert.True(interrupted);
            Assert.True(bw.Cancelled);
            Assert.Null(bw.Error);
        }
    }
}
