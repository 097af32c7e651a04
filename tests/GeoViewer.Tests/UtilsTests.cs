/*
 * Checks the histogram's bin merging and the log manager's round trip through a file. The
 * histogram tests feed precomputed bucket counts and read single bins back. The log tests start
 * logging to a temp file, write through Trace and the manager, stop logging and parse the file
 * with ReadLog. Stopping in finally keeps later trace output out of a file that is about to be
 * deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TelveLix.Utils;
using Xunit;

namespace GeoViewer.Tests
{
    public class HistogramTests
    {
        [Fact]
        public void DynamicRangeHistogramTakesTheImageBuckets()
        {
            // As dynamicrangecontrols.xaml.cs builds it for an 8-bit band: limits 0..255, 256 buckets.
            uint[] buckets = new uint[256];
            // Marked buckets at both ends and in the middle show whether counts land in the
            // matching bins one to one.
            buckets[0] = 5; buckets[128] = 7; buckets[255] = 9;
            // The bin count is the smaller of 256 and the number of integers in the limits, here
            // 256, so each source bucket maps to one bin.
            var hist = new Histogram(0, 255, (int)Math.Min(256, 255 - 0 + 1));
            hist.FromBinData(buckets);

            Assert.Equal(256, hist.NumberOfBins);
            Assert.Equal(5, hist.GetBin(0));
            Assert.Equal(7, hist.GetBin(128));
            Assert.Equal(9, hist.GetBin(255));
        }

        [Fact]
        public void FromBinDataSumsSourceBinsAndAddsToExistingCounts()
        {
            var hist = new Histogram(0, 10, 2);
            // Five sources over two bins: bin 0 gets 1 + 2 = 3 and bin 1 gets 3 + 4 = 7.
            hist.FromBinData(new uint[] { 1, 2, 3, 4, 100 });   // ratio 2: the fifth bin is dropped
            Assert.Equal(3, hist.GetBin(0));
            Assert.Equal(7, hist.GetBin(1));
            hist.FromBinData(new uint[] { 1 });                 // fewer sources: only bin 0 gets data
            // Counts add to what is already there: 3 + 1 = 4.
            Assert.Equal(4, hist.GetBin(0));
            Assert.Equal(7, hist.GetBin(1));
        }
    }

    public class LogManagerTests
    {
        [Fact]
        public void WritesALogAndReadsItBack()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
            try
            {
                // Trace output goes to the file from here until StopLogging.
                LogManager.StartLogging(file);
                Trace.TraceInformation("first message");
                // A multi-line message must come back as a single record that carries the report
                // prefix.
                LogManager.TraceException(new InvalidOperationException("line one" + Environment.NewLine + "line two"));
                // The comma inside the message must not split it into another field when the log
                // is read back.
                Trace.TraceWarning("second, with a comma");
                LogManager.StopLogging();
                // Written after stopping, so it must not be in the file.
                Trace.TraceInformation("after stop");

                var records = LogManager.ReadLog(file);
                var messages = records.Select(r => r.Message).ToList();
                Assert.Contains("first message", messages);
                Assert.Contains("second, with a comma", messages);
                Assert.Single(messages, m => m.StartsWith("Exception report: ") && m.Contains("line one") && m.Contains("line two"));
                Assert.DoesNotContain("after stop", messages);
            }
            finally
            {
                // Runs even when an assertion fails, so no later trace output goes to this file.
                LogManager.StopLogging();
                File.Delete(file);
            }
        }

        [Fact]
        public void ReadLogTakesPlainLinesCreatesMissingFilesAndRejectsOtherFieldCounts()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".log");
            try
            {
                // A missing file reads as empty and is created.
                Assert.Empty(LogManager.ReadLog(file));
                Assert.True(File.Exists(file));

                File.WriteAllText(file, "just text" + Environment.NewLine);
                // A line without commas is one record whose Message is the whole line.
                Assert.Equal("just text", LogManager.ReadLog(file).Single().Message);

                File.WriteAllText(file, "a,b,c" + Environment.NewLine);
                // A line that splits into three fields is rejected rather than read.
                Assert.Throws<InvalidOperationException>(() => LogManager.ReadLog(file));

                File.WriteAllText(file, "\"unterminated,b" + Environment.NewLine);
                // A quote that is never closed is rejected as well.
                Assert.Throws<InvalidOperationException>(() => LogManager.ReadLog(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void StartLoggingNeedsAFileName()
        {
            // An empty name throws ArgumentNullException, not a plain ArgumentException.
            Assert.Throws<ArgumentNullException>(() => LogManager.StartLogging(""));
        }
    }
}
