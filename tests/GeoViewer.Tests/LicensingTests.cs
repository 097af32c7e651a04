/*
 * Checks the licensing singleton's startup and license-saving paths against the license path it
 * reports, by comparing its run mode with the ordered statuses passed to its callback. Each test
 * first deletes that file, or puts a directory in its place, and then repeats the same
 * initialization, so the outcome depends only on what sits at the path. xUnit builds a fresh class
 * instance per test, so the statuses list starts empty each time while the singleton keeps its own
 * state; the Mode handler is removed in finally so no later test sees it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TelveLix;
using Xunit;

namespace GeoViewer.Tests
{
    // SLMUtils is a process-wide singleton and lservrc lies beside the assembly, so these tests
    // share one class and run one after another.
    public class LicensingTests
    {
        /// <summary>
        /// Every status passed to the callback, in order; tests compare the exact sequence, so an
        /// extra or repeated status fails them.
        /// </summary>
        readonly List<LicenseStatus> statuses = new List<LicenseStatus>();
        /// <summary>
        /// Read once per test instance, before the test deletes, writes or replaces the file.
        /// </summary>
        readonly string licensePath = SLMUtils.Instance.GetLicensePath();

        // As MainWindow_Loaded calls it.
        void InitializeAsMainWindow()
        {
            // The callback drops its second argument and records only the status; a second call in
            // the same test appends to the same list.
            SLMUtils.Instance.Initialize("GeoViewer_No_License", "00", "geoviewerpro", "100", (s, d) => statuses.Add(s), true);
        }

        [Fact]
        public void WithoutLicenseFileModeIsNoLicenseFile()
        {
            // File.Delete does nothing when the file is absent, so this works whether or not an
            // earlier test left one behind.
            File.Delete(licensePath);
            InitializeAsMainWindow();
            Assert.Equal(SLMUtils.RunMode.NoLicenseFile, SLMUtils.Instance.Mode);
            // One initialization without a file must report exactly one status.
            Assert.Equal(new List<LicenseStatus> { LicenseStatus.NO_FILE }, statuses);
        }

        [Fact]
        public void RefusedLicenseFallsBackToTrialAndEndsInvalid()
        {
            // Start from NoLicenseFile so the change to InvalidLicense raises the Mode event.
            File.Delete(licensePath);
            InitializeAsMainWindow();
            var modes = new List<SLMUtils.RunMode>();
            // Only Mode changes are recorded, each with the mode value at that moment.
            System.ComponentModel.PropertyChangedEventHandler onMode = (s, e) => { if (e.PropertyName == "Mode") modes.Add(((SLMUtils)s).Mode); };
            SLMUtils.Instance.PropertyChanged += onMode;
            try
            {
                // The content is arbitrary; the test only needs a file that the licensing library
                // refuses.
                File.WriteAllText(licensePath, "any content");
                InitializeAsMainWindow();
                // A single entry means one change, from NoLicenseFile to InvalidLicense, during
                // the second initialization.
                Assert.Equal(new List<SLMUtils.RunMode> { SLMUtils.RunMode.InvalidLicense }, modes);
                // NO_FILE comes from the first initialization and INVALID_LICENSE from the second.
                Assert.Equal(new List<LicenseStatus> { LicenseStatus.NO_FILE, LicenseStatus.INVALID_LICENSE }, statuses);
                // The error text must quote both the third and the first argument that was given
                // to Initialize.
                Assert.Contains("'geoviewerpro'", SLMUtils.Instance.RainbowErrors);
                Assert.Contains("'GeoViewer_No_License'", SLMUtils.Instance.RainbowErrors);
            }
            finally
            {
                // The singleton outlives this test instance, so the handler must not stay
                // attached.
                SLMUtils.Instance.PropertyChanged -= onMode;
                File.Delete(licensePath);
            }
        }

        /// <summary>
        /// An empty code is expected to write nothing, which leaves NO_FILE from initialization as
        /// the last status.
        /// </summary>
        [Theory]
        [InlineData("ABCD-1234", LicenseStatus.WRITE_SUCCESS)]
        [InlineData("", LicenseStatus.NO_FILE)]
        public void SaveNewLicenseAppendsTheCode(string code, LicenseStatus last)
        {
            File.Delete(licensePath);
            InitializeAsMainWindow();
            try
            {
                SLMUtils.Instance.SaveNewLicense(code);
                Assert.Equal(last, statuses[statuses.Count - 1]);
                // The file exists afterwards only for a non-empty code.
                Assert.Equal(code.Length > 0, File.Exists(licensePath));
                // Even a save into a missing file starts with a line break: for ABCD-1234 the file
                // holds the newline and then ABCD-1234.
                if (code.Length > 0)
                    Assert.Equal(Environment.NewLine + code, File.ReadAllText(licensePath));
            }
            finally
            {
                File.Delete(licensePath);
            }
        }

        [Fact]
        public void SaveNewLicenseReportsWriteError()
        {
            File.Delete(licensePath);
            InitializeAsMainWindow();
            // A directory at the license path makes the file write fail, which should give
            // WRITE_ERROR.
            Directory.CreateDirectory(licensePath);
            try
            {
                SLMUtils.Instance.SaveNewLicense("ABCD-1234");
                Assert.Equal(LicenseStatus.WRITE_ERROR, statuses[statuses.Count - 1]);
            }
            finally
            {
                // A non-recursive delete is enough because the directory stays empty.
                Directory.Delete(licensePath);
            }
        }
    }
}
